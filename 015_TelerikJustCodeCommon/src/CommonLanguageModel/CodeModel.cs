/*
 * Shared value types and callback contracts for the language model. CodeSpan holds 0-based
 * positions and uses an all -1 sentinel for no span. FilePath compares paths without case and uses
 * a null path as its sentinel. Both types define their own equality, so they work with == and as
 * dictionary keys. The remaining types hold data or build it through static factories: marker
 * appearances and groups, naming policies, a line splitter, and the host callbacks that supply
 * user settings and editor formatting options.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.JustCode.CommonLanguageModel
{
    /// <summary>A text range by 0-based lines and columns; an inverted span ends before it starts.</summary>
    public struct CodeSpan : IEquatable<CodeSpan>
    {
        /// <summary>
        /// All four coordinates are -1, which no real 0-based position takes. Exists compares
        /// against this value, so any span built from these four values counts as absent.
        /// </summary>
        public static readonly CodeSpan None = new CodeSpan(-1, -1, -1, -1);

        public CodeSpan(int startLine, int startColumn, int endLine, int endColumn)
            : this()
        {
            this.StartLine = startLine;
            this.StartColumn = startColumn;
            this.EndLine = endLine;
            this.EndColumn = endColumn;
        }

        public int StartLine { get; private set; }

        public int StartColumn { get; private set; }

        public int EndLine { get; private set; }

        public int EndColumn { get; private set; }

        public CodeSpan StartLocation
        {
            // Collapses the span to an empty one at its start: (2,4)-(5,1) gives (2,4)-(2,4).
            get { return new CodeSpan(this.StartLine, this.StartColumn, this.StartLine, this.StartColumn); }
        }

        public bool IsInverted
        {
            // Compares lines first and columns only on a shared line. So (3,5)-(3,2) is inverted,
            // (3,5)-(4,0) is not, and an empty span such as (3,5)-(3,5) is not inverted either.
            get { return this.EndLine < this.StartLine || (this.EndLine == this.StartLine && this.EndColumn < this.StartColumn); }
        }

        public bool Exists
        {
            // Exact equality with None, so a span with only some coordinates at -1 still exists.
            get { return this != None; }
        }

        public CodeSpan Invert()
        {
            // Swaps start and end, so (1,2)-(3,4) gives (3,4)-(1,2), which IsInverted reports as
            // true; inverting twice restores the original.
            return new CodeSpan(this.EndLine, this.EndColumn, this.StartLine, this.StartColumn);
        }

        public bool Equals(CodeSpan other)
        {
            return this.StartLine == other.StartLine && this.StartColumn == other.StartColumn
                && this.EndLine == other.EndLine && this.EndColumn == other.EndColumn;
        }

        public override bool Equals(object obj)
        {
            return obj is CodeSpan && this.Equals((CodeSpan)obj);
        }

        public override int GetHashCode()
        {
            // Folds the four coordinates with the multiplier 397, so spans that differ in one
            // coordinate tend to hash apart. Equal spans always hash equally, as Equals requires.
            return ((this.StartLine * 397 ^ this.StartColumn) * 397 ^ this.EndLine) * 397 ^ this.EndColumn;
        }

        public static bool operator ==(CodeSpan left, CodeSpan right)
        {
            // A struct is never null, so the operators only compare the four values.
            return left.Equals(right);
        }

        public static bool operator !=(CodeSpan left, CodeSpan right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return string.Format("({0},{1})-({2},{3})", this.StartLine, this.StartColumn, this.EndLine, this.EndColumn);
        }
    }

    /// <summary>A file path compared without regard to case; <see cref="None"/> stands for no file.</summary>
    public sealed class FilePath : IEquatable<FilePath>
    {
        /// <summary>
        /// Wraps a null path. IsNone and Equals treat null and empty alike, so new FilePath("")
        /// also equals None and reports IsNone.
        /// </summary>
        public static readonly FilePath None = new FilePath(null);

        public FilePath(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        public bool IsNone
        {
            get { return string.IsNullOrEmpty(this.Path); }
        }

        public bool Equals(FilePath other)
        {
            // Null paths compare as empty and casing is ignored, so C:\A.cs equals c:\a.cs; a null
            // other is never equal.
            return !ReferenceEquals(other, null) && string.Equals(this.Path ?? string.Empty, other.Path ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FilePath);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer and the same null-to-empty step as Equals,
            // so equal paths always hash equally, as dictionary keys need.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Path ?? string.Empty);
        }

        public static bool operator ==(FilePath left, FilePath right)
        {
            // Checks for null by reference first, so two null references compare equal without
            // calling Equals on null.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(FilePath left, FilePath right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // Gives null for None.
            return this.Path;
        }
    }

    public class FilePathEventArgs : EventArgs
    {
        public FilePathEventArgs(FilePath filePath)
        {
            this.FilePath = filePath;
        }

        public FilePath FilePath { get; private set; }
    }

    public enum CodeMarkerAppearance
    {
        UpArrow,
        DownArrow,
        Warning,
        Error,
        Hint
    }

    public static class CodeMarkerAppearanceExtensions
    {
        public static bool IsHint(this CodeMarkerAppearance appearance)
        {
            return appearance == CodeMarkerAppearance.Hint;
        }

        public static bool IsError(this CodeMarkerAppearance appearance)
        {
            return appearance == CodeMarkerAppearance.Error;
        }

        public static bool IsErrorOrWarning(this CodeMarkerAppearance appearance)
        {
            // UpArrow, DownArrow and Hint all give false.
            return appearance == CodeMarkerAppearance.Error || appearance == CodeMarkerAppearance.Warning;
        }
    }

    /// <summary>
    /// A kind of code marker of one language: its id, look and text, and the command it runs or
    /// the message it shows.
    /// </summary>
    public class CodeMarkerGroup
    {
        /// <summary>
        /// The private constructor leaves the two Define overloads as the only way to build a
        /// group.
        /// </summary>
        private CodeMarkerGroup()
        {
        }

        public string Language { get; private set; }

        public string Id { get; private set; }

        public CodeMarkerAppearance Appearance { get; private set; }

        public string Description { get; private set; }

        public string CommandId { get; private set; }

        public bool VisibleByDefault { get; private set; }

        public string MessageFormat { get; private set; }

        /// <summary>The key of the marker's display setting: language + "." + id.</summary>
        public string DisplaySettingKey
        {
            get { return this.Language + "." + this.Id; }
        }

        public static CodeMarkerGroup Define(string language, string id, CodeMarkerAppearance appearance, string description, string commandId)
        {
            // Command-bound groups are always visible by default and have no message format.
            return new CodeMarkerGroup { Language = language, Id = id, Appearance = appearance, Description = description, CommandId = commandId, VisibleByDefault = true };
        }

        public static CodeMarkerGroup Define(string language, string id, CodeMarkerAppearance appearance, string description, bool visibleByDefault, string messageFormat)
        {
            // Message-bound groups set their own default visibility and leave CommandId null.
            return new CodeMarkerGroup { Language = language, Id = id, Appearance = appearance, Description = description, VisibleByDefault = visibleByDefault, MessageFormat = messageFormat };
        }
    }

    public interface ICodeMarkerGroupDefinition
    {
        IEnumerable<CodeMarkerGroup> CodeMarkerGroups { get; }
    }

    /// <summary>A naming rule: a casing rule by name, with an optional prefix and suffix.</summary>
    public class NamingPolicy
    {
        public string RuleIdentifier { get; set; }

        public bool IsPrimary { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public bool Exists
        {
            // A policy whose rule identifier is null or empty counts as absent, whatever its
            // prefix or suffix.
            get { return !string.IsNullOrEmpty(this.RuleIdentifier); }
        }
    }

    public static class StringExtensions
    {
        /// <summary>Splits a text at "\r\n", "\n" or "\r".</summary>
        public static string[] SplitInLines(this string text)
        {
            // "\r\n" is listed first so a Windows break splits once and leaves no empty line. For
            // example, "a\r\nb\rc" gives a, b and c, while a trailing break yields a final empty
            // string.
            return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }
    }
}

namespace Telerik.JustCode.CommonLanguageModel.Callback
{
    public interface IUserSettingsObjectProvider
    {
        T Get<T>();
    }

    /// <summary>The IDE's editor formatting preferences.</summary>
    public class VSFormatterOptions
    {
        public bool CSharpKeepTabs { get; set; }

        public int CSharpTabSize { get; set; }

        public int CSharpIndentSize { get; set; }

        public bool VisualBasicKeepTabs { get; set; }

        public int VisualBasicTabSize { get; set; }

        public int VisualBasicIndentSize { get; set; }
    }

    /// <summary>Gives the IDE's editor formatting preferences.</summary>
    public abstract class VSOptionsCallback
    {
        public abstract VSFormatterOptions GetVSFormatterOptions();
    }
}
