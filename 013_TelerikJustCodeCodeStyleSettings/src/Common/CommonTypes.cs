using System;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Common
{
    public enum BracePosition
    {
        EndOfLine,
        SameLine = EndOfLine,
        NextLine,
        NewLine = NextLine,
        NewLineIndented,
        LeftMostColumn
    }

    [Flags]
    public enum WrapStyle
    {
        None = 0,
        Wrap = 1,
        All = 2,
        WhenNeeded = 4,
        WrapAllWhenNeeded = Wrap | All | WhenNeeded,
        Indent = 8,
        IndentAtColumn = 16,
        FirstIncluded = 32
    }

    public enum XmlElementFormatting
    {
        PreserveManual,
        OneLine,
        MultipleLines,
        MemberAware
    }

    public enum XmlAttributeFormatting
    {
        PreserveManual,
        OneLine,
        MultipleLines,
        MemberAware
    }

    /// <summary>
    /// Base of the XML-family language settings (XAML): reflection-based option access, shared
    /// through the solution.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class XmlBasedLanguagesCodeStyleSettings : CodeStyleSettingsBase, ISharedSettingObject
    {
        protected XmlBasedLanguagesCodeStyleSettings()
        {
        }
    }
}

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    public enum CssRulesetDeclarationFormatting
    {
        PreserveManual,
        OneLine,
        OneLinePerDeclaration,
        OneLinePerProperty
    }

    /// <summary>CSS spacing options; none is defined yet.</summary>
    [DataContract(Namespace = "")]
    public class CssFormatterSpacesSettings : IStandardDiffMergeStrategy
    {
    }
}

namespace Telerik.JustCode.CodeStyleSettings.Less
{
    /// <summary>LESS spacing options; none is defined yet.</summary>
    [DataContract(Namespace = "")]
    public class LessFormatterSpacesSettings : IStandardDiffMergeStrategy
    {
    }
}

namespace Telerik.JustCode.CodeStyleSettings.Xaml
{
    /// <summary>XAML indentation options; none is defined yet.</summary>
    [DataContract(Namespace = "")]
    public class XamlFormatterIndentationSettings : IStandardDiffMergeStrategy
    {
    }
}

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    /// <summary>JavaScript blank-line options; none is defined yet.</summary>
    [DataContract(Namespace = "")]
    public class JavaScriptFormatterBlankLineSettings : IStandardDiffMergeStrategy
    {
    }
}

namespace Telerik.JustCode.CodeStyleSettings.Roslyn
{
    /// <summary>Marks a settings group whose fields map onto compiler-platform formatting options.</summary>
    public interface IRoslynSurrogateSettingObject
    {
    }
}

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{

    /// <summary>Where labels are indented; the values follow the compiler platform's label positions.</summary>
    public enum LabelIndentOption
    {
        Stick = 0,
        SlightlyLess = 1,
        NoIndent = 2,
        Middle = NoIndent
    }

    /// <summary>Spacing around binary operators; the values follow the compiler platform's.</summary>
    public enum BinaryOperatorSpacingOptions
    {
        Single = 0,
        Ignore = 1,
        Remove = 2
    }
}
