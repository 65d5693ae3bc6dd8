namespace Telerik.JustTrace.UI.VisualStudioMetroColors
{
    /// <summary>
    /// A theme of the IDE's modern look, as handed to the views with ThemeChanged.
    /// </summary>
    public interface IMetroTheme
    {
    }
}
