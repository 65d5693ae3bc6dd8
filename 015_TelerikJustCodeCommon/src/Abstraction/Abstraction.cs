/*
 * Declares the language model's views of the compiler platform, along with the pieces that show
 * search results. UIProcess creates one component per requested type on first request, caches it,
 * and initializes it with itself when it implements IUIProcessComponent. It resolves the host's
 * user interface anew on each access. FindResultsWindow is such a component: StartSearch resets
 * it, AddResult collects entities, and FinishSearch hands the title and a copy of the results to
 * the host. LineContentSourceEntity carries one found line with its location, highlighting and
 * enclosing entities.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel.Compontents;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.CommonLanguageModel.Abstraction
{
    /// <summary>The compiler platform's view of the solution's files.</summary>
    public interface IRoslynService
    {
        T GetSyntaxTree<T>(FileEntry file) where T : class;

        Microsoft.CodeAnalysis.SyntaxTree GetSyntaxTree(FileModel fileModel);

        SemanticModel GetSemanticModel(FileEntry file);

        Document GetDocument(FileEntry file);

        T GetService<T>(string languageName) where T : class;

        IRoslynEntityService EntityService();

        IEnumerable<INamedTypeSymbol> GetDeclaredClassesSymbols(Document document);

        IEnumerable<ISymbol> GetSymbols(SemanticModel semanticModel, SyntaxToken token, bool includeCandidates, CancellationToken cancellationToken);
    }

    /// <summary>Builds the engine's entities for compiler-platform symbols.</summary>
    public interface IRoslynEntityService
    {
        Entity CreateMember(FileEntry file, SyntaxNode node, ISymbol symbol);

        Entity CreateClassType(FileEntry file, SyntaxNode node, ITypeSymbol symbol);
    }

    /// <summary>The find results window: collects the results of one search and shows them when it finishes.</summary>
    public class FindResultsWindow : IUIProcessComponent
    {
        /// <summary>
        /// Reused across searches; each StartSearch clears it.
        /// </summary>
        private readonly List<SourceEntity> results = new List<SourceEntity>();
        private UIProcess uiProcess;
        private string title;

        public void Init(UIProcess uiProcess)
        {
            this.uiProcess = uiProcess;
        }

        public void StartSearch(string title, bool onlyInFile)
        {
            this.title = title;
            this.results.Clear();
        }

        public void AddResult(SourceEntity entity)
        {
            this.results.Add(entity);
        }

        /// <summary>
        /// Passes a copy, so a later StartSearch clearing this list leaves the shown results
        /// intact. Without Init or a host nothing is shown, but the results stay collected.
        /// </summary>
        public virtual void FinishSearch()
        {
            var ui = this.uiProcess != null ? this.uiProcess.Host : null;
            if (ui != null)
            {
                ui.ShowFindResults(this.title, new List<SourceEntity>(this.results));
            }
        }

        public void ShowProgressPopup()
        {
            this.ShowProgress(true);
        }

        public void HideProgressPopup()
        {
            this.ShowProgress(false);
        }

        /// <summary>
        /// Does nothing both before Init has run and when the host delegate returns null.
        /// </summary>
        private void ShowProgress(bool visible)
        {
            var ui = this.uiProcess != null ? this.uiProcess.Host : null;
            if (ui != null)
            {
                ui.ShowProgress(visible);
            }
        }
    }

    public enum HighlightingKind
    {
        None,
        Reference
    }

    public class HighlightingCodeSpan
    {
        public CodeSpan CodeSpan { get; set; }

        public HighlightingKind HighlightingKind { get; set; }
    }

    /// <summary>
    /// Flags, so a line that both reads and writes is Read | Write, value 3.
    /// </summary>
    [Flags]
    public enum LineContentAccessType
    {
        NotSpecified = 0,
        Read = 1,
        Write = 2
    }

    /// <summary>A found line: its text, where it is, and the elements that enclose it.</summary>
    public class LineContentSourceEntity : SourceEntity
    {
        /// <summary>
        /// The line's text becomes Name and its extent the IdentifierSpan, with Unknown as the
        /// kind.
        /// </summary>
        public LineContentSourceEntity(string lineContent, FilePath filePath, CodeSpan extent)
        {
            this.Name = lineContent;
            this.Filepath = filePath;
            this.IdentifierSpan = extent;
            this.Kind = SourceEntityKind.Unknown;
        }

        public string Project { get; set; }

        public List<HighlightingCodeSpan> Highlighting { get; set; }

        public LineContentAccessType AccessType { get; set; }

        public SourceEntity MemberEntity { get; set; }

        public SourceEntity ClassTypeEntity { get; set; }
    }
}

namespace Telerik.JustCode.CommonLanguageModel
{
    using System;
    using System.Collections.Generic;
    using Telerik.JustCode.CommonLanguageModel.Compontents;
    using Telerik.JustCode.Services;

    /// <summary>
    /// The UI of one solution: keeps one component of each type, and hands what it shows to the
    /// host's user interface.
    /// </summary>
    public class UIProcess
    {
        /// <summary>
        /// Keyed by the type requested in Get&lt;T&gt;, so each type has at most one instance per
        /// UIProcess.
        /// </summary>
        private readonly Dictionary<Type, object> components = new Dictionary<Type, object>();
        /// <summary>
        /// A delegate rather than a stored host, so Host reflects the host current at each call and
        /// may return null.
        /// </summary>
        private readonly Func<IUserInterfaceHost> host;

        public UIProcess(Func<IUserInterfaceHost> host)
        {
            this.host = host;
        }

        public IUserInterfaceHost Host
        {
            get { return this.host(); }
        }

        /// <summary>
        /// Creation, storing and Init all happen under the lock, and the true argument permits a
        /// non-public parameterless constructor. The entry is stored before Init, so a component
        /// whose Init calls Get for its own type on the same thread gets the same instance back. If
        /// creation throws, nothing is stored.
        /// </summary>
        public T Get<T>()
        {
            lock (this.components)
            {
                object component;
                if (!this.components.TryGetValue(typeof(T), out component))
                {
                    component = Activator.CreateInstance(typeof(T), true);
                    this.components.Add(typeof(T), component);
                    var processComponent = component as IUIProcessComponent;
                    if (processComponent != null)
                    {
                        processComponent.Init(this);
                    }
                }

                return (T)component;
            }
        }

        /// <summary>
        /// The message is dropped when no host is available.
        /// </summary>
        public void ShowError(string message)
        {
            var ui = this.Host;
            if (ui != null)
            {
                ui.ShowError(message);
            }
        }
    }

}

namespace Telerik.JustCode.CommonLanguageModel.Compontents
{

    public interface IUIProcessComponent
    {
        /// <summary>
        /// Called once by UIProcess.Get, right after the component is created and cached.
        /// </summary>
        void Init(UIProcess uiProcess);
    }

    public interface IFindUsagesComponent
    {
        bool CanFindUsages(FileModel fileModel, int position);

        void ShowUsages(FileModel fileModel, int position, bool onlyInFile);
    }
}
