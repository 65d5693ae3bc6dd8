/*
 * Exported as the find-usages provider, it resolves the symbol at the caret with Roslyn and starts
 * a reference search whose callbacks drive the results window. ShowUsages gets a per-process
 * progress object, hands it the Roslyn service, and passes it to SymbolFinder. The progress object
 * then opens the window on the first reference and adds every later one. On completion it either
 * finishes the list or reports that nothing was found. CanFindUsages and ShowUsages share the same
 * symbol lookup, so the command is offered only where a search can actually begin.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Compontents;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    [Export(typeof(IFindUsagesComponent))]
    internal class RoslynFindUsagesComponent : IFindUsagesComponent
    {
        private class FindReferencesProgress : IFindReferencesProgress, IUIProcessComponent
        {
            private UIProcess uiProcess;
            private RoslynFindResultsWindow findResultWindow;
            /// <summary>
            /// Cleared by OnStarted and set on the first reference of a search, this flag decides
            /// whether the window title is written and whether completion shows the list or an
            /// error.
            /// </summary>
            private bool referenceFound = false;

            public void Init(UIProcess uiProcess)
            {
                this.uiProcess = uiProcess;
                this.findResultWindow = uiProcess.Get<RoslynFindResultsWindow>();
            }

            public void RegisterRoslynService(IRoslynService roslynService)
            {
                this.findResultWindow.RoslynService = roslynService;
            }

            public void OnStarted()
            {
                this.referenceFound = false;
                this.findResultWindow.ShowProgressPopup();
            }

            public void OnCompleted()
            {
                if (referenceFound)
                {
                    findResultWindow.FinishSearch();
                }
                else
                {
                    uiProcess.ShowError("No usages found");
                }
                findResultWindow.HideProgressPopup();
            }

            public void OnFindInDocumentStarted(Microsoft.CodeAnalysis.Document document)
            {
            }

            public void OnFindInDocumentCompleted(Microsoft.CodeAnalysis.Document document)
            {
            }

            public void OnDefinitionFound(ISymbol symbol)
            {
            }

            /// <summary>
            /// The window is started lazily on the first hit and titled with the searched symbol's
            /// display string, so a search with no hits never opens it.
            /// </summary>
            public void OnReferenceFound(ISymbol symbol, ReferenceLocation location)
            {
                if (!this.referenceFound)
                {
                    this.referenceFound = true;
                    
                    this.findResultWindow.StartSearch(string.Format("Usages of {0}:", symbol.ToDisplayString()), false);
                }
                findResultWindow.AddResult(location);
            }

            public void ReportProgress(int current, int maximum)
            {
            }
        }

        [Import(typeof(IRoslynService))]
        public IRoslynService RoslynService { get; set; }

        public bool CanFindUsages(FileModel fileModel, int position)
        {
            Microsoft.CodeAnalysis.Document roslynDocument;
            ISymbol symbol;
            return IsOnIdentifierSymbol(fileModel, position, out roslynDocument, out symbol);
        }

        public void ShowUsages(FileModel fileModel, int position, bool onlyInFile)
        {
            Microsoft.CodeAnalysis.Document roslynDocument;
            ISymbol symbol;
            bool isOnIdentifierSymbol = IsOnIdentifierSymbol(fileModel, position, out roslynDocument, out symbol);

            if (isOnIdentifierSymbol)
            {
                var progress = fileModel.UIProcess.Get<FindReferencesProgress>();
                progress.RegisterRoslynService(RoslynService);
                // OriginalDefinition makes a constructed generic, such as List<int>.Add, search
                // for usages of its declaration. With onlyInFile the search covers this document only.
                var documents = onlyInFile ? System.Collections.Immutable.ImmutableHashSet.Create(roslynDocument) : null;
                // The returned task is not awaited, so ShowUsages returns while the search runs,
                // and results arrive through the progress callbacks.
                SymbolFinder.FindReferencesAsync(symbol.OriginalDefinition, roslynDocument.Project.Solution, progress, documents);
            }
        }

        private bool IsOnIdentifierSymbol(FileModel fileModel, int position, out Microsoft.CodeAnalysis.Document roslynDocument, out ISymbol symbol)
        {
            symbol = null;
            roslynDocument = RoslynService.GetDocument(fileModel.File());
            if (roslynDocument == null)
            {
                return false;
            }
            // Blocks on the asynchronous lookup; a position that is not on a symbol gives null,
            // and so false.
            symbol = SymbolFinder.FindSymbolAtPositionAsync(roslynDocument, position).Result;
            return symbol != null;
        }
    }
}
