/*
 * Plain records and contracts shared with navigation and formatting: entity kinds, an entity
 * record with parameters and nested entities, the interface through which a language front end
 * lists its code marker groups, and the service that formats preview text with given tab and
 * indent settings.
 */
using System.Collections.Generic;

namespace Telerik.JustCode.CommonLanguageModel.Data
{
    public enum SourceEntityKind
    {
        None,
        Empty,
        Unknown,
        Namespace,
        Type,
        Class,
        Interface,
        Enum,
        Alias,
        Method,
        Constructor,
        Property,
        Event,
        Field,
        Parameter,
        Variable,
        Label
    }

    public class SourceEntityParameter
    {
        public string Name { get; set; }

        public string TypeName { get; set; }
    }

    /// <summary>A declared code element as the navigation UI shows it, with the elements beneath it.</summary>
    public class SourceEntity
    {
        public string Name { get; set; }

        public SourceEntityKind Kind { get; set; }

        /// <summary>
        /// Compared through FilePath's own equality, which ignores case.
        /// </summary>
        public FilePath Filepath { get; set; }

        public CodeSpan IdentifierSpan { get; set; }

        public string ContainerName { get; set; }

        public SourceEntityKind ContainerKind { get; set; }

        public bool IsPublic { get; set; }

        public bool IsInternal { get; set; }

        public bool IsProtected { get; set; }

        public bool IsPrivate { get; set; }

        /// <summary>
        /// Parameters and Children have no initializer, so both stay null until a caller assigns a
        /// list.
        /// </summary>
        public List<SourceEntityParameter> Parameters { get; set; }

        public List<SourceEntity> Children { get; set; }
    }

    public interface IEngineLanguageSupport
    {
        IEnumerable<CodeMarkerGroup> FrontendCodeMarkerGroups { get; }
    }

    /// <summary>The tab and indent data a preview is formatted with.</summary>
    public class FormatterSettingsData
    {
        public bool UseTabs { get; set; }

        public int TabSize { get; set; }

        public int IndentSize { get; set; }
    }

    public interface IFormattingService
    {
        string PreviewFormat(string text, string languageName, FormatterSettingsData settings);
    }
}
