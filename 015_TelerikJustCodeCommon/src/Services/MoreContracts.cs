/*
 * Declares the language-engine, test, build and IDE-host contracts that the extension's parts use,
 * plus a few data types. LessLanguage answers ILanguage with fixed values: the name "LESS", the
 * CSS family, case-insensitive, no code markers, and null for each analyzer, renderer and
 * type-system getter. StrongNameParser splits an assembly display name into its name, version and
 * public key token. ProjectReferenceInfo starts with empty lists that builders of reference data
 * fill in. SourceInfo describes a source either by file and data or by a data stream, depending on
 * which constructor made it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;

namespace Telerik.JustCode.Common
{
    public enum Language
    {
        CSharp,
        VisualBasic
    }
}

namespace Telerik.JustCode.Settings
{
    /// <summary>Names the assembly of the quick-fix settings for the composition catalog.</summary>
    public class QuickFixesSettings
    {
    }

    /// <summary>Names the assembly of the code-analysis settings for the composition catalog.</summary>
    public class AnalysisSettings
    {
    }

    /// <summary>Names the assembly of the saved application state for the composition catalog.</summary>
    public class ApplicationState
    {
    }
}

namespace Telerik.JustCode.CodeTemplates.Options
{
    /// <summary>Names the assembly of the code-template settings for the composition catalog.</summary>
    public class TemplateSettings
    {
    }
}

namespace Telerik.JustCode.TestRunner.Core
{
    /// <summary>Finds the unit tests of a file for the test frameworks of some languages.</summary>
    public interface IUnitTestAnalyzer
    {
        IEnumerable<string> SupportedLanguageNames { get; }

        bool IsActiveTestFramework();

        IEnumerable<TestMethodData> GetTestMethods(FileEntry file);
    }

    /// <summary>A test method found in a file.</summary>
    public class TestMethodData
    {
        public string ClassName { get; set; }

        public string MethodName { get; set; }

        public CodeSpan CodeSpan { get; set; }
    }
}

namespace Telerik.JustCode.CommonLanguageModel
{
    public enum LanguageFamily
    {
        Unknown,
        CSharp,
        VisualBasic,
        JavaScript,
        Html,
        Css,
        Xml
    }

    /// <summary>The syntax of a language: its tokens and their kinds.</summary>
    public interface ISyntax
    {
    }
}

namespace Telerik.JustCode.CommonLanguageModel.Core
{
    /// <summary>The engine's data of a source: its owner, file or data stream, and id.</summary>
    public class SourceInfo
    {
        /// <summary>
        /// File-backed form: Stream stays null.
        /// </summary>
        public SourceInfo(object owner, FileEntry file, object data, int id)
        {
            this.Owner = owner;
            this.File = file;
            this.Data = data;
            this.Id = id;
        }

        /// <summary>
        /// Stream-backed form: File and Data stay null, so readers need to check which of the two
        /// was set.
        /// </summary>
        public SourceInfo(object owner, int id, EngineDataStream stream)
        {
            this.Owner = owner;
            this.Id = id;
            this.Stream = stream;
        }

        public object Owner { get; private set; }

        public FileEntry File { get; private set; }

        public object Data { get; private set; }

        public int Id { get; private set; }

        public EngineDataStream Stream { get; private set; }
    }

    /// <summary>Data the engine reads a source from.</summary>
    public class EngineDataStream
    {
    }
}

namespace Telerik.JustCode.CommonLanguageModel.Util
{
    public interface ICodeAnalysisUtility
    {
    }

    public interface ICodeAnalyzer
    {
    }

    public interface ICodeRenderer
    {
    }

    public interface ISignatureAnalyzer
    {
    }

    public interface ITypeSystem
    {
    }

    public interface IConfigAnalyzer
    {
    }

    public interface IMatchesAnalyzer
    {
    }
}

namespace Telerik.JustCode.LanguageFrontend.Less
{
    using Telerik.JustCode.CommonLanguageModel.Util;

    /// <summary>The LESS language: case-insensitive, of the CSS family, with no analyzers of its own.</summary>
    public class LessLanguage : ILanguage
    {
        /// <summary>
        /// Both values are stored as given, with no null checks.
        /// </summary>
        public LessLanguage(Model model, CommonLanguageModel.Engine.IFileLanguage fileLanguage)
        {
            this.Model = model;
            this.FileLanguage = fileLanguage;
        }

        public Model Model { get; private set; }

        public CommonLanguageModel.Engine.IFileLanguage FileLanguage { get; private set; }

        public string GetNameString()
        {
            return "LESS";
        }

        public LanguageFamily GetFamily()
        {
            // Grouped under the CSS family rather than a family of its own, since LanguageFamily
            // has no LESS member.
            return LanguageFamily.Css;
        }

        public bool IsCaseSensitive()
        {
            // LESS reports itself as case-insensitive, unlike the languages that return true here.
            return false;
        }

        public ICodeMarkerGroupDefinition GetCodeMarkerGroupDefinition()
        {
            // Returns a new empty definition on each call instead of null, so callers can
            // enumerate its groups directly.
            return new NoCodeMarkers();
        }

        /// <summary>
        /// This getter and the next five return null rather than a stub object, so callers must
        /// check the result before use.
        /// </summary>
        public ICodeAnalysisUtility GetCodeAnalysisUtility()
        {
            return null;
        }

        public ICodeAnalyzer GetCodeAnalyzer()
        {
            return null;
        }

        public ICodeRenderer GetRenderer()
        {
            return null;
        }

        public ISignatureAnalyzer GetSignatureAnalyzer()
        {
            return null;
        }

        public ITypeSystem GetTypeSystem()
        {
            return null;
        }

        public IConfigAnalyzer GetConfigAnalyzer()
        {
            return null;
        }

        public IEnumerable<IMatchesAnalyzer> GetMatchesAnalyzers()
        {
            // Returns an empty sequence, not null, so a foreach over the analyzers simply runs
            // zero times.
            return Enumerable.Empty<IMatchesAnalyzer>();
        }

        /// <summary>Frees what the language keeps of parsed files; it keeps none.</summary>
        public void Shrink()
        {
        }

        /// <summary>
        /// Has no state; its only member yields an empty group list.
        /// </summary>
        private class NoCodeMarkers : ICodeMarkerGroupDefinition
        {
            public IEnumerable<CodeMarkerGroup> CodeMarkerGroups
            {
                get { return Enumerable.Empty<CodeMarkerGroup>(); }
            }
        }
    }

    public class LessSyntax : ISyntax
    {
    }
}

namespace Telerik.JustCode.BuildTaskManager
{
    /// <summary>Reads and builds the solution's projects through MSBuild.</summary>
    public interface IMsBuildSupport
    {
        string GetPropertyValue(string projectFullName, string property);

        Task BuildProjectsAsync(List<string> projectsToBuild, CancellationToken token);

        void InvalidateBuildCache();

        /// <summary>
        /// All three values come back through out parameters rather than a result object.
        /// </summary>
        void GetTargetFrameworkInfo(string projectFullName, out string targetFrameworkIdentifier, out string targetFrameworkVersion, out string targetFrameworkProfile);

        ProjectReferenceInfo GetProjectReferenceInfo(string projectFullName);
    }

    public class ProjectReferenceInfo
    {
        /// <summary>
        /// The lists start empty, so callers can Add without null checks. The setters are private,
        /// so the list objects cannot be replaced, but their contents can change.
        /// </summary>
        public ProjectReferenceInfo()
        {
            this.DllReferences = new List<SolutionDLLReference>();
            this.ProjectReferences = new List<SolutionProjectReference>();
            this.MsTestShadowReferences = new List<string>();
        }

        public List<SolutionDLLReference> DllReferences { get; private set; }

        public List<SolutionProjectReference> ProjectReferences { get; private set; }

        public List<string> MsTestShadowReferences { get; private set; }
    }

    /// <summary>An assembly a project references.</summary>
    public class SolutionDLLReference
    {
        public SolutionDLLReference(string name, string version, string publicKeyToken, string path, string alias, bool embedInteropTypes, bool copyLocal, bool isFrameworkReference, bool isMscorlib, bool isShadow)
        {
            this.Name = name;
            this.Version = version;
            this.PublicKeyToken = publicKeyToken;
            this.Path = path;
            this.Alias = alias;
            this.EmbedInteropTypes = embedInteropTypes;
            this.CopyLocal = copyLocal;
            this.IsFrameworkReference = isFrameworkReference;
            this.IsMscorlib = isMscorlib;
            this.IsShadow = isShadow;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public string PublicKeyToken { get; private set; }

        public string Path { get; private set; }

        public string Alias { get; private set; }

        public bool EmbedInteropTypes { get; private set; }

        public bool CopyLocal { get; private set; }

        public bool IsFrameworkReference { get; private set; }

        public bool IsMscorlib { get; private set; }

        public bool IsShadow { get; private set; }
    }

    /// <summary>A project another project references.</summary>
    public class SolutionProjectReference
    {
        public SolutionProjectReference(string path, string alias, bool isShadow, bool copyLocal)
        {
            this.Path = path;
            this.Alias = alias;
            this.IsShadow = isShadow;
            this.CopyLocal = copyLocal;
        }

        public string Path { get; private set; }

        public string Alias { get; private set; }

        public bool IsShadow { get; private set; }

        public bool CopyLocal { get; private set; }
    }

    public static class StrongNameParser
    {
        /// <summary>Splits "Name, Version=…, Culture=…, PublicKeyToken=…"; a missing part is null.</summary>
        public static void ParseStrongName(string fusionName, out string name, out string version, out string publicKeyToken)
        {
            // The outputs are set to null first so that both the early return and any key that is
            // not found leave them null.
            name = null;
            version = null;
            publicKeyToken = null;
            // A null or empty name yields three nulls.
            if (string.IsNullOrEmpty(fusionName))
            {
                return;
            }

            var parts = fusionName.Split(',');
            name = parts[0].Trim();
            foreach (var part in parts.Skip(1))
            {
                // A limit of 2 keeps a value that contains '=' whole: "Key=a=b" gives the key
                // "Key" and the value "a=b".
                var pair = part.Split(new[] { '=' }, 2);
                // A part with no '=' at all is skipped rather than treated as an error.
                if (pair.Length != 2)
                {
                    continue;
                }

                var key = pair[0].Trim();
                var value = pair[1].Trim();
                // Keys match regardless of case. If a key appears twice, the later value
                // overwrites the earlier one.
                if (key.Equals("Version", StringComparison.OrdinalIgnoreCase))
                {
                    version = value;
                }
                else if (key.Equals("PublicKeyToken", StringComparison.OrdinalIgnoreCase))
                {
                    // The literal "null", in any case, marks an unsigned assembly and is stored as
                    // null, the same as a missing token.
                    publicKeyToken = value.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : value;
                }
            }
        }
    }
}

namespace Telerik.JustCode.Services
{
    /// <summary>Documents the IDE opened but has not loaded yet.</summary>
    public interface IPendingInitializationFileManager
    {
        /// <summary>
        /// Two ways to ask about a document: by its IDE document cookie or by its path.
        /// </summary>
        bool IsFilePendingInitialization(uint docCookie);

        bool IsFilePendingInitialization(string filePath);

        bool InitializeFile(string filePath);
    }

    /// <summary>What the IDE's component model hosts: its component assemblies and catalog cache.</summary>
    public class ComponentModelHost
    {
        /// <summary>
        /// Both values are stored as given; the assembly sequence is kept as a reference, so a lazy
        /// sequence is evaluated again on each enumeration.
        /// </summary>
        public ComponentModelHost(IEnumerable<string> componentAssemblies, string catalogCacheFolder)
        {
            this.ComponentAssemblies = componentAssemblies;
            this.CatalogCacheFolder = catalogCacheFolder;
        }

        public IEnumerable<string> ComponentAssemblies { get; private set; }

        public string CatalogCacheFolder { get; private set; }
    }

    public interface ICatalogProvider
    {
        bool UpdateCache();

        ComposablePartCatalog GetCatalog(string catalogName);
    }

    public interface ICatalogProviderFactory
    {
        ICatalogProvider Create(ComponentModelHost host);
    }

    /// <summary>The extensions installed in the IDE, by their folders.</summary>
    public abstract class VsExtensionManager
    {
        /// <summary>
        /// The public methods forward to the protected abstract ones, so a subclass supplies only
        /// the two GetExtensions overloads.
        /// </summary>
        public IEnumerable<string> GetExtensionPaths()
        {
            return this.GetExtensions();
        }

        /// <summary>
        /// Forwards contentTypeName to the overload that narrows the folders to that content type.
        /// </summary>
        public IEnumerable<string> GetExtensionPaths(string contentTypeName)
        {
            return this.GetExtensions(contentTypeName);
        }

        protected abstract IEnumerable<string> GetExtensions();

        protected abstract IEnumerable<string> GetExtensions(string contentTypeName);
    }

    /// <summary>Opens files in the IDE's preview tab.</summary>
    public interface IPreviewFileHelper
    {
        bool CanOpenInPreviewTab(string filePath);
    }

    /// <summary>A span underlined in the editor.</summary>
    public class EditorUnderlining
    {
        /// <summary>
        /// Holds only the span; the underlining carries no style of its own.
        /// </summary>
        public EditorUnderlining(CodeSpan codeSpan)
        {
            this.CodeSpan = codeSpan;
        }

        public CodeSpan CodeSpan { get; private set; }
    }
}

namespace Telerik.JustCode.Services.Decompilation
{
    /// <summary>Makes the source of a type of a compiled assembly.</summary>
    public interface IDecompilationService
    {
        string Decompile(string assemblyPath, string typeName);
    }
}

namespace Telerik.JustCode.UserInterface.Goto
{
    using Telerik.JustCode.Services;

    public interface IGotoManager
    {
        /// <summary>
        /// The four overloads take either an underlining or a plain span, each with or without the
        /// preview-tab flag.
        /// </summary>
        void Goto(FilePath filePath, EditorUnderlining underlining);

        void Goto(FilePath filePath, EditorUnderlining underlining, bool usePreviewTabIfAvailable);

        void Goto(FilePath filePath, CodeSpan codeSpan);

        void Goto(FilePath filePath, CodeSpan codeSpan, bool usePreviewTabIfAvailable);
    }
}

namespace Telerik.JustCode.CommonLanguageModel.UI.Editor.Tagging.Colorization
{
    /// <summary>A tag of an editor span, kept in step with edits by its tracking mode.</summary>
    public interface IJustCodeTag
    {
        /// <summary>
        /// The span has a setter so that the tag can be moved onto a new snapshot, while its
        /// tracking mode is read-only.
        /// </summary>
        SnapshotSpan Span { get; set; }

        SpanTrackingMode SpanTrackingMode { get; }
    }
}

namespace Telerik.JustCode.Services.Obfusaction
{
    /// <summary>Keeps the names of the marked type as written, for the IDE that finds it by name.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}
