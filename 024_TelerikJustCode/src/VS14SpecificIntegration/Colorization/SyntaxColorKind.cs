namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    /// <summary>The colour of an identifier, by what it names; Unknown gets none.</summary>
    public enum SyntaxColorKind
    {
        Unknown,
        Constant,
        Event,
        ExtensionMethod,
        Field,
        LocalVariable,
        Method,
        Parameter
    }
}
