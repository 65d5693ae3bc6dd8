/*
 * Connects commands and code-marker providers to the solution. SolutionModel hands out one
 * FileModel per path, created on first request under a lock, and turns the host's SelectionContext
 * into a file model and span. FileModel reads its declarations through the Roslyn semantic model
 * and wraps each one in a Declaration. It also keeps the code marker list that
 * Declaration.AddCodeMarker appends to. The Core types define what the engine composes: command
 * and marker-provider base classes whose virtual members return inert defaults, plus the
 * declaration and command contracts they rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CommonLanguageModel
{
    /// <summary>The solution as commands see it: its files, its UI and the host's selection.</summary>
    public class SolutionModel
    {
        /// <summary>
        /// Keyed by FilePath, whose equality ignores case, so paths that differ only in casing
        /// share one FileModel.
        /// </summary>
        private readonly Dictionary<FilePath, FileModel> files = new Dictionary<FilePath, FileModel>();

        public SolutionModel(Model model, UIProcess uiProcess)
        {
            this.Model = model;
            this.UIProcess = uiProcess;
        }

        public Model Model { get; private set; }

        public UIProcess UIProcess { get; private set; }

        public FileModel GetFileModel(FilePath filePath)
        {
            // The lock makes the look-up and the add one step, so two callers asking for the same
            // new path at once still get the same instance.
            lock (this.files)
            {
                FileModel file;
                if (!this.files.TryGetValue(filePath, out file))
                {
                    // Created on first request and kept; nothing here ever removes an entry.
                    file = new FileModel(this, new FileEntry(filePath));
                    this.files.Add(filePath, file);
                }

                return file;
            }
        }

        public bool IsEditorSelection(SelectionContext context, out FileModel fileModel, out CodeSpan selection)
        {
            int offset;
            int length;
            // Discards the caret offset and length that the fuller overload gives.
            return this.IsEditorSelection(context, out fileModel, out selection, out offset, out length);
        }

        /// <summary>True when the selection is in an editor; gives its file, span, caret offset and length.</summary>
        public bool IsEditorSelection(SelectionContext context, out FileModel fileModel, out CodeSpan selection, out int offset, out int length)
        {
            FilePath filePath;
            fileModel = null;
            // A null context is treated like a selection outside an editor.
            if (context == null || !context.IsEditorSelection(out filePath, out selection, out offset, out length))
            {
                // On failure the outputs are reset: callers see CodeSpan.None, offset -1 and
                // length 0 rather than whatever the context left in them, and fileModel stays
                // null.
                selection = CodeSpan.None;
                offset = -1;
                length = 0;
                return false;
            }

            // Reached only when the context reported an editor selection; the file model comes
            // from the shared cache.
            fileModel = this.GetFileModel(filePath);
            return true;
        }
    }

    /// <summary>One file of the solution: its language, declarations and code markers.</summary>
    public class FileModel
    {
        private readonly FileEntry file;
        /// <summary>
        /// Exposed directly through CodeMarkers and appended to by Declaration.AddCodeMarker; no
        /// lock guards it here.
        /// </summary>
        private readonly List<CodeMarker> codeMarkers = new List<CodeMarker>();

        public FileModel(SolutionModel solutionModel, FileEntry file)
        {
            this.SolutionModel = solutionModel;
            this.file = file;
        }

        public SolutionModel SolutionModel { get; private set; }

        public UIProcess UIProcess
        {
            get { return this.SolutionModel.UIProcess; }
        }

        public FilePath FilePath
        {
            get { return this.file.Path; }
        }

        public string FileLanguageName
        {
            // Recomputed from the extension on each read through GetLanguageName.
            get { return GetLanguageName(this.file.Path); }
        }

        public IList<CodeMarker> CodeMarkers
        {
            get { return this.codeMarkers; }
        }

        public FileEntry File()
        {
            return this.file;
        }

        /// <summary>Selects the span in the host's editor.</summary>
        public void Select(CodeSpan span)
        {
            var host = this.UIProcess.Host;
            // Does nothing when there is no host or the span is CodeSpan.None.
            if (host != null && span.Exists)
            {
                host.Select(this.file.Path, span);
            }
        }

        /// <summary>The type and member declarations of the file, outer ones first.</summary>
        public IEnumerable<Declaration> AllDeclarations()
        {
            // An iterator: nothing runs until the result is enumerated, and each enumeration asks
            // the service for the semantic model again.
            var roslynService = this.SolutionModel.Model.RoslynService;
            var semanticModel = roslynService.GetSemanticModel(this.file);
            if (semanticModel == null)
            {
                // Without a semantic model the sequence is empty rather than null.
                yield break;
            }

            var entityService = roslynService.EntityService();
            // DescendantNodes walks in pre-order, so a type comes before its members and its
            // nested types.
            foreach (var node in semanticModel.SyntaxTree.GetRoot().DescendantNodes())
            {
                var type = node as BaseTypeDeclarationSyntax;
                if (type != null)
                {
                    // A type whose declared symbol is not an INamedTypeSymbol yields nothing.
                    var symbol = semanticModel.GetDeclaredSymbol(type) as Microsoft.CodeAnalysis.INamedTypeSymbol;
                    if (symbol != null)
                    {
                        yield return new Declaration(this, new RoslynTypeDeclaration((RoslynClassType)entityService.CreateClassType(this.file, type, symbol), type.Identifier));
                    }

                    // BaseTypeDeclarationSyntax is itself a MemberDeclarationSyntax, so without
                    // this continue each type would also be yielded again as a member below.
                    continue;
                }

                var member = node as MemberDeclarationSyntax;
                // Namespaces and field or event-field declarations are left out. Every other
                // member declaration, such as a method, property or constructor, is passed to
                // GetDeclaredSymbol, and only a non-null symbol yields a result.
                if (member != null && !(member is NamespaceDeclarationSyntax) && !(member is BaseFieldDeclarationSyntax))
                {
                    var symbol = semanticModel.GetDeclaredSymbol(member);
                    if (symbol != null)
                    {
                        yield return new Declaration(this, new RoslynMemberDeclarationBase((RoslynMemberBase)entityService.CreateMember(this.file, member, symbol)));
                    }
                }
            }
        }

        public static string GetLanguageName(FilePath filePath)
        {
            // Lower-casing makes the match ignore case. A null path is read as empty, which has no
            // extension and gives "Text"; "Site.Master" gives ".master" and so "ASP.NET".
            switch (Path.GetExtension(filePath.Path ?? string.Empty).ToLowerInvariant())
            {
                case ".cs":
                    return "C#";
                case ".vb":
                    return "VB.NET";
                case ".js":
                    return "JavaScript";
                case ".css":
                    return "CSS";
                case ".less":
                    return "LESS";
                case ".html":
                case ".htm":
                    return "HTML";
                case ".cshtml":
                case ".vbhtml":
                    return "Razor";
                case ".aspx":
                case ".ascx":
                case ".master":
                    return "ASP.NET";
                case ".xaml":
                    return "XAML";
                case ".config":
                case ".xml":
                case ".resx":
                    return "XML";
                default:
                    return "Text";
            }
        }
    }

    /// <summary>A marker a provider put on a span of a file.</summary>
    public class CodeMarker
    {
        public CodeMarker(string id, object provider, CodeSpan span)
        {
            this.Id = id;
            this.Provider = provider;
            this.CodeSpan = span;
        }

        public string Id { get; private set; }

        public object Provider { get; private set; }

        public CodeSpan CodeSpan { get; private set; }
    }
}

namespace Telerik.JustCode.CommonLanguageModel.Core
{
    using Telerik.JustCode.CommonLanguageModel.KeyBindings;

    /// <summary>A declaration of a file, seen as what its language front end made of it.</summary>
    public class Declaration
    {
        private readonly FileModel fileModel;
        private readonly IDeclaration inner;

        public Declaration(FileModel fileModel, IDeclaration inner)
        {
            this.fileModel = fileModel;
            this.inner = inner;
        }

        /// <summary>
        /// Tests the wrapped front-end declaration, not this wrapper, so
        /// Is&lt;IClassDeclaration&gt;() asks what the language front end produced.
        /// </summary>
        public bool Is<T>() where T : class
        {
            return this.inner is T;
        }

        public T As<T>() where T : class
        {
            // Returns null when the wrapped declaration is not a T.
            return this.inner as T;
        }

        public CodeSpan IdentifierCodeSpan()
        {
            return this.inner.IdentifierCodeSpan();
        }

        public void AddCodeMarker(string id, object provider, CodeSpan span)
        {
            // Markers go to the file's list, not to the declaration, so they remain visible
            // through FileModel.CodeMarkers after this wrapper is gone.
            this.fileModel.CodeMarkers.Add(new CodeMarker(id, provider, span));
        }
    }

    public interface IDeclaration
    {
        bool IsNone { get; }

        CodeSpan IdentifierCodeSpan();
    }

    [Flags]
    public enum Modifiers
    {
        /// <summary>
        /// Values combine as flags, e.g. Abstract | Static is 6.
        /// </summary>
        None = 0,
        Final = 1,
        Abstract = 2,
        Static = 4,
        Virtual = 8,
        Override = 16
    }

    public class ModifierSet
    {
        public ModifierSet(Modifiers modifiers)
        {
            this.Modifiers = modifiers;
        }

        public Modifiers Modifiers { get; private set; }
    }

    public interface ITypeDeclaration : IDeclaration
    {
        ModifierSet Modifiers { get; }

        Entity Classtype();
    }

    public interface IClassDeclaration : ITypeDeclaration
    {
    }

    public interface IMemberDeclaration : IDeclaration
    {
        Entity Member();
    }

    /// <summary>An engine module: a command, a code-marker provider or another part the engine composes.</summary>
    public interface IEngineModule
    {
    }

    public interface IEngineModuleCollection
    {
        IEnumerable<IEngineModule> Modules { get; }
    }

    public enum CommandKeyMappingWindowSection
    {
        TextEditor,
        Navigate,
        CodeNavigation
    }

    /// <summary>Where a command shows in the menus: the menu, its group and the order in the group.</summary>
    public class CommandMenuLocation
    {
        public CommandMenuLocation(string menu, int group, int priority)
        {
            this.Menu = menu;
            this.Group = group;
            this.Priority = priority;
        }

        public string Menu { get; private set; }

        public int Group { get; private set; }

        public int Priority { get; private set; }
    }

    public interface ICommandDefinition
    {
        string CommandIdentifier { get; }

        string Text { get; }

        string Tooltip { get; }

        string IconName { get; }

        int VSCommandId { get; }

        CommandKeyMappingWindowSection KeyMappingWindowSection { get; }

        IEnumerable<CommandMenuLocation> MenuLocations { get; }

        IEnumerable<KeyBinding> GetKeyBindings(KeyBindingProfile profile);

        bool CanExecute(SolutionModel solutionModel, SelectionContext context);

        void Execute(SolutionModel solutionModel, SelectionContext context);

        bool ShouldShowVisualAidTag(SolutionModel solutionModel, SelectionContext context);
    }

    /// <summary>A command the engine runs on the host's selection; disabled and without keys unless overridden.</summary>
    public abstract class CommandModuleBase : IEngineModule, ICommandDefinition
    {
        public virtual string CommandIdentifier
        {
            // Defaults to the runtime type's simple name, so a subclass named X has the identifier
            // "X" unless it overrides this.
            get { return this.GetType().Name; }
        }

        public virtual string Text
        {
            // Text falls back to the identifier and Tooltip falls back to Text. Overriding one of
            // them therefore changes the defaults that follow it in that chain.
            get { return this.CommandIdentifier; }
        }

        public virtual string Tooltip
        {
            get { return this.Text; }
        }

        public virtual string IconName
        {
            get { return null; }
        }

        public virtual int VSCommandId
        {
            get { return 0; }
        }

        public virtual CommandKeyMappingWindowSection KeyMappingWindowSection
        {
            get { return CommandKeyMappingWindowSection.TextEditor; }
        }

        public virtual IEnumerable<CommandMenuLocation> MenuLocations
        {
            get { return Enumerable.Empty<CommandMenuLocation>(); }
        }

        public virtual IEnumerable<KeyBinding> GetKeyBindings(KeyBindingProfile profile)
        {
            return Enumerable.Empty<KeyBinding>();
        }

        public virtual bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            // Every command stays disabled until a subclass overrides this.
            return false;
        }

        public virtual void Execute(SolutionModel solutionModel, SelectionContext context)
        {
        }

        public virtual bool ShouldShowVisualAidTag(SolutionModel solutionModel, SelectionContext context)
        {
            return false;
        }

        /// <summary>
        /// Yields the same group and priority for the main Code menu and the editor's context Code
        /// menu. It is lazy, so each enumeration creates new location objects.
        /// </summary>
        protected IEnumerable<CommandMenuLocation> PlaceInCodeMenus(int group, int priority)
        {
            yield return new CommandMenuLocation("Code", group, priority);
            yield return new CommandMenuLocation("EditorContext.Code", group, priority);
        }

        protected IEnumerable<CommandMenuLocation> PlaceInNavigateMenus(int group, int priority)
        {
            // Same pattern for the Navigate menus.
            yield return new CommandMenuLocation("Navigate", group, priority);
            yield return new CommandMenuLocation("EditorContext.Navigate", group, priority);
        }
    }

    /// <summary>A module that puts code markers on the declarations of a file.</summary>
    public abstract class CodeMarkerProviderModuleBase : IEngineModule, ICodeMarkerGroupDefinition
    {
        public virtual IEnumerable<CodeMarkerGroup> CodeMarkerGroups
        {
            get { return Enumerable.Empty<CodeMarkerGroup>(); }
        }

        public virtual bool IsIncrementalAnalyzer
        {
            // True unless a provider overrides it.
            get { return true; }
        }

        /// <summary>Runs the provider over the file.</summary>
        public void Analyze(FileModel fileModel)
        {
            // The public entry point only forwards to the protected hook, whose default adds no
            // markers.
            this.AddCodeMarkers(fileModel);
        }

        protected virtual void AddCodeMarkers(FileModel fileModel)
        {
        }
    }
}
