/*
 * Hosts the extension inside the IDE by wrapping the IDE's automation object, shell services and
 * component model in one DteServices instance that answers every service role the extension asks
 * for. Initialize passes that instance, the assembly folder, a per-IDE-version cache folder and
 * the IDE's major version to JustCodeStartup.Start. It then registers commands and adds a typing
 * filter each time a file window is activated. Solution opening is forwarded to the startup before
 * solution commands are registered, and disposal detaches that handler and stops the startup.
 * DteServices reads and edits open documents through zero-based spans converted to the automation
 * model's one-based points, and writes results to the output window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Telerik.JustCode.Application.Services;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Callback;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.ModuleFactory;
using Telerik.JustCode.Services;
using DocumentId = Microsoft.CodeAnalysis.DocumentId;
using Workspace = Microsoft.CodeAnalysis.Workspace;

namespace Telerik.JustCode
{
    /// <summary>
    /// The extension's package: the IDE loads it once a solution exists, and it starts the
    /// extension with the IDE's services, tells it when a solution opens and stops it on unload.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid(JustCodePackage.PackageGuidString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed partial class JustCodePackage : Package
    {
        /// <summary>
        /// Referenced by the Guid attribute on the class, so the registered identity and this
        /// constant are the same value.
        /// </summary>
        public const string PackageGuidString = "6c2bd5c4-7f2c-4a39-9b5e-0d4f1d7e5a31";

        /// <summary>
        /// Created with the package, so Dispose can reach it even when Initialize has not run.
        /// </summary>
        private readonly JustCodeStartup startup = new JustCodeStartup();
        /// <summary>
        /// Holds the DteServices instance for the package's lifetime; that instance in turn holds
        /// the event objects whose handlers feed FileActivated and FileClosed.
        /// </summary>
        private DteServices ide;
        /// <summary>
        /// Kept in a field, as DteServices keeps its events, so the automation event object and its
        /// Opened handler stay alive; Dispose also needs it to detach the handler.
        /// </summary>
        private SolutionEvents solutionEvents;

        protected override void Initialize()
        {
            base.Initialize();
            var dte = (_DTE)this.GetService(typeof(DTE));
            var ide = this.ide = new DteServices(dte, this);
            // The folder of this assembly, handed to the extension as its home directory.
            string home = Path.GetDirectoryName(typeof(JustCodePackage).Assembly.Location);
            // The same DteServices object fills every role. The major version is the text before
            // the first dot, so a version of "15.0" gives 15; the cache folder sits under local
            // application data and is separate for each IDE version.
            this.startup.Start(new IdeServices
            {
                EditorService = ide,
                SelectionContextService = ide,
                CommandService = ide,
                ApplicationService = ide,
                FormatterOptionsHelper = ide,
                UserInterfaceHost = ide,
                VisualStudioComponents = ide,
                PreviewFileHelper = ide,
                RoslynWorkspace = ide.Workspace,
                HomeDirectory = home,
                MefCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JustCode", "MefCache", dte.Version),
                VisualStudioMajorVersion = int.Parse(dte.Version.Split('.')[0]),
                IsEnabled = true,
            });

            // Registered at load time, before any solution is known; solution commands follow in
            // OnSolutionOpened.
            this.RegisterEngineCommands();
            // Runs on every activation of a file window, including repeated activations of the
            // same file.
            ide.FileActivated += (sender, e) => this.AddTypingFilter(e.FilePath);
            this.solutionEvents = dte.Events.SolutionEvents;
            // The handler is attached first, and a solution that is already open is then handled
            // directly. Because the package auto-loads once a solution exists, the direct call
            // covers a solution that opened before this code ran.
            this.solutionEvents.Opened += this.OnSolutionOpened;
            if (dte.Solution != null && dte.Solution.IsOpen)
            {
                this.OnSolutionOpened();
            }
        }

        /// <summary>
        /// The startup learns of the solution before the solution commands are registered.
        /// </summary>
        private void OnSolutionOpened()
        {
            this.startup.OnSolutionOpened();
            this.RegisterSolutionCommands();
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true: the Opened handler is detached and the
        /// startup stopped before the base package disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.solutionEvents != null)
                {
                    this.solutionEvents.Opened -= this.OnSolutionOpened;
                }

                this.startup.Stop();
            }

            base.Dispose(disposing);
        }

        /// <summary>The IDE's services to the extension, through the IDE's automation model, its shell services and its component model.</summary>
        private sealed class DteServices : IEditorService, ISelectionContextService, ICommandService, IApplicationService, IVsFormatterOptionsHelper, IUserInterfaceHost, IVisualStudioCompontentsService, IPreviewFileHelper
        {
            /// <summary>The contract the IDE exports its compiler-platform workspace under.</summary>
            private const string WorkspaceContract = "Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace";

            /// <summary>
            /// The automation root used for documents, selections, commands, editor properties, the
            /// status bar and file opening.
            /// </summary>
            private readonly _DTE dte;
            private readonly IServiceProvider serviceProvider;
            /// <summary>
            /// The component model supplies the editor adapters, the compiler-platform workspace
            /// and the exports returned by GetExportedValue and GetExports.
            /// </summary>
            private readonly IComponentModel componentModel;
            private readonly IVsEditorAdaptersFactoryService adapters;
            private readonly WindowEvents windowEvents;
            private readonly DocumentEvents documentEvents;

            public DteServices(_DTE dte, IServiceProvider serviceProvider)
            {
                this.dte = dte;
                this.serviceProvider = serviceProvider;
                this.componentModel = (IComponentModel)serviceProvider.GetService(typeof(SComponentModel));
                this.adapters = this.componentModel.GetService<IVsEditorAdaptersFactoryService>();
                // With ZeroOrMore cardinality, GetExports returns an empty list instead of
                // throwing when nothing is exported under the contract. Workspace is then null,
                // which GetOpenTextView checks for.
                var workspaceImport = new ContractBasedImportDefinition(WorkspaceContract, WorkspaceContract, null, ImportCardinality.ZeroOrMore, false, false, CreationPolicy.Any);
                this.Workspace = this.componentModel.DefaultExportProvider.GetExports(workspaceImport).Select(e => e.Value).OfType<Workspace>().FirstOrDefault();

                // The events stay referenced here, or the IDE's automation drops their handlers.
                this.windowEvents = dte.Events.get_WindowEvents(null);
                // The window that gains focus may have no document, as with tool windows; Raise
                // then raises nothing.
                this.windowEvents.WindowActivated += (gotFocus, lostFocus) => Raise(this.FileActivated, gotFocus.Document);
                this.documentEvents = dte.Events.get_DocumentEvents(null);
                this.documentEvents.DocumentClosing += document => Raise(this.FileClosed, document);
            }

            public event EventHandler<FilePathEventArgs> FileActivated;

            public event EventHandler<FilePathEventArgs> FileClosed;

            public _DTE ApplicationObject
            {
                get { return this.dte; }
            }

            /// <summary>
            /// Returns FilePath.None when no document is active.
            /// </summary>
            public FilePath GetCurrentFile()
            {
                var document = this.dte.ActiveDocument;
                return document == null ? FilePath.None : new FilePath(document.FullName);
            }

            /// <summary>
            /// A file that is not open in the IDE is read whole from disk, and the span is ignored.
            /// For an open file, an existing span gives the text between its two converted points;
            /// otherwise the whole buffer from start to end is returned, including unsaved edits.
            /// </summary>
            public string GetEditorFileContent(FilePath filePath, CodeSpan span)
            {
                var text = this.GetTextDocument(filePath);
                if (text == null)
                {
                    return File.ReadAllText(filePath.Path);
                }

                var start = span.Exists ? At(text, span.StartLine, span.StartColumn) : text.StartPoint.CreateEditPoint();
                return span.Exists ? start.GetText(At(text, span.EndLine, span.EndColumn)) : start.GetText(text.EndPoint);
            }

            /// <summary>
            /// Expects the file to be open, since GetTextDocument returns null for a closed file.
            /// Both ends go through At, and the flags value 0 asks for no extra replace options.
            /// </summary>
            public void ReplaceTextRegion(FilePath filePath, CodeSpan span, string text)
            {
                var document = this.GetTextDocument(filePath);
                At(document, span.StartLine, span.StartColumn).ReplaceText(At(document, span.EndLine, span.EndColumn), text, 0);
            }

            /// <summary>The IDE's compiler-platform workspace of the open solution.</summary>
            public Workspace Workspace { get; private set; }

            /// <summary>The view of the open file; its buffer carries the workspace and the document's id, as the compiler platform's editor bridge reads them.</summary>
            public ITextView GetOpenTextView(FilePath filePath)
            {
                // The buffer properties are set only when a view exists, the workspace was found
                // and the solution has a document with this path; the first such document id is
                // used. The view is returned even when no id was found.
                var vsView = this.GetVsTextView(filePath);
                var view = vsView == null ? null : this.adapters.GetWpfTextView(vsView);
                var id = view == null || this.Workspace == null ? null : this.Workspace.CurrentSolution.GetDocumentIdsWithFilePath(filePath.Path).FirstOrDefault();
                if (id != null)
                {
                    view.TextBuffer.Properties[typeof(Workspace)] = this.Workspace;
                    view.TextBuffer.Properties[typeof(DocumentId)] = id;
                }

                return view;
            }

            /// <summary>
            /// Guid.Empty as the logical view matches the document in any view; null is returned
            /// when the file is not open.
            /// </summary>
            public IVsTextView GetVsTextView(FilePath filePath)
            {
                IVsUIHierarchy hierarchy;
                uint itemId;
                IVsWindowFrame frame;
                return VsShellUtilities.IsDocumentOpen(this.serviceProvider, filePath.Path, Guid.Empty, out hierarchy, out itemId, out frame) ? VsShellUtilities.GetTextView(frame) : null;
            }

            public void FormatRegion(FilePath filePath, CodeSpan span, VsFormatterLanguage language)
            {
                var document = this.GetTextDocument(filePath);
                // Smart-formats the text between the two converted points, so like
                // ReplaceTextRegion it expects the file to be open.
                At(document, span.StartLine, span.StartColumn).SmartFormat(At(document, span.EndLine, span.EndColumn));
            }

            public SelectionContext GetCurrentSelection()
            {
                var document = this.dte.ActiveDocument;
                var selection = document == null ? null : document.Selection as TextSelection;
                if (selection == null)
                {
                    return new SelectionContext();
                }

                var top = selection.TopPoint;
                var bottom = selection.BottomPoint;
                var span = new CodeSpan(top.Line - 1, top.LineCharOffset - 1, bottom.Line - 1, bottom.LineCharOffset - 1);
                return new SelectionContext(new FilePath(document.FullName), span, top.AbsoluteCharOffset - 1, bottom.AbsoluteCharOffset - top.AbsoluteCharOffset);
            }

            public void ExecuteCommand(Guid commandGroup, int commandId)
            {
                object customIn = null;
                object customOut = null;
                // The "B" format passes the group as a braced GUID string; no custom input or
                // output is sent.
                this.dte.Commands.Raise(commandGroup.ToString("B"), commandId, ref customIn, ref customOut);
            }

            /// <summary>
            /// Reads the tab and indent settings of the C# and Basic text editors. InsertTabs is
            /// cast straight to bool, and the sizes are converted to int.
            /// </summary>
            public VSFormatterOptions GetFormatterOptions()
            {
                var csharp = this.dte.get_Properties("TextEditor", "CSharp");
                var basic = this.dte.get_Properties("TextEditor", "Basic");
                return new VSFormatterOptions
                {
                    CSharpKeepTabs = (bool)csharp.Item("InsertTabs").Value,
                    CSharpTabSize = Convert.ToInt32(csharp.Item("TabSize").Value),
                    CSharpIndentSize = Convert.ToInt32(csharp.Item("IndentSize").Value),
                    VisualBasicKeepTabs = (bool)basic.Item("InsertTabs").Value,
                    VisualBasicTabSize = Convert.ToInt32(basic.Item("TabSize").Value),
                    VisualBasicIndentSize = Convert.ToInt32(basic.Item("IndentSize").Value),
                };
            }

            public T GetExportedValue<T>()
            {
                return this.componentModel.DefaultExportProvider.GetExportedValue<T>();
            }

            public IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>()
            {
                return this.componentModel.DefaultExportProvider.GetExports<T, TMetadata>();
            }

            /// <summary>A file on disk opens in the IDE's preview tab.</summary>
            public bool CanOpenInPreviewTab(string filePath)
            {
                return File.Exists(filePath);
            }

            // IUserInterfaceHost: results as navigable lines of the output window's general pane,
            // errors in a message box, progress on the status bar, selections in the editor.

            public void ShowPopup(string title, FilePath file, CodeSpan anchor, SourceEntity root, IList<SourceEntity> items)
            {
                // Writes to the output pane: the title, then the root at depth 0, then each item
                // indented one level beneath the root, or at depth 0 when there is no root. A null
                // item list counts as empty.
                var pane = this.ShowPane(title);
                if (root != null)
                {
                    Write(pane, root, 0);
                }

                foreach (var item in items ?? new List<SourceEntity>())
                {
                    Write(pane, item, root != null ? 1 : 0);
                }
            }

            public void ShowFindResults(string title, IList<SourceEntity> entities)
            {
                var pane = this.ShowPane(title);
                foreach (var entity in entities)
                {
                    Write(pane, entity, 0);
                }
            }

            public void ShowError(string message)
            {
                VsShellUtilities.ShowMessageBox(this.serviceProvider, message, null, OLEMSGICON.OLEMSGICON_CRITICAL, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            }

            public void ShowProgress(bool visible)
            {
                // Starts or stops the status bar's find animation.
                this.dte.StatusBar.Animate(visible, vsStatusAnimation.vsStatusAnimationFind);
            }

            /// <summary>
            /// Opens the file, or brings it forward if already open, and converts the zero-based
            /// span to one-based points. The second move passes true, which extends the selection
            /// from the start point instead of moving the caret.
            /// </summary>
            public void Select(FilePath file, CodeSpan span)
            {
                var window = this.dte.ItemOperations.OpenFile(file.Path);
                var selection = (TextSelection)window.Document.Selection;
                selection.MoveToLineAndOffset(span.StartLine + 1, span.StartColumn + 1);
                selection.MoveToLineAndOffset(span.EndLine + 1, span.EndColumn + 1, true);
            }

            /// <summary>
            /// Each call activates the shared general pane and appends the title line; earlier
            /// output is not cleared.
            /// </summary>
            private IVsOutputWindowPane ShowPane(string title)
            {
                var pane = (IVsOutputWindowPane)this.serviceProvider.GetService(typeof(SVsGeneralOutputWindowPane));
                pane.Activate();
                pane.OutputString(title + Environment.NewLine);
                return pane;
            }

            /// <summary>
            /// A span starting at zero-based (9, 4) in "a.cs" gives the prefix "a.cs(10,5): ", then
            /// two spaces per depth, the trimmed name and the kind in parentheses. Entities without
            /// a file get no prefix, and children are written one level deeper, recursively.
            /// </summary>
            private static void Write(IVsOutputWindowPane pane, SourceEntity entity, int depth)
            {
                var place = entity.Filepath == null || entity.Filepath.IsNone ? string.Empty : string.Format("{0}({1},{2}): ", entity.Filepath.Path, entity.IdentifierSpan.StartLine + 1, entity.IdentifierSpan.StartColumn + 1);
                pane.OutputString(string.Format("{0}{1}{2} ({3}){4}", place, new string(' ', depth * 2), (entity.Name ?? string.Empty).Trim(), entity.Kind, Environment.NewLine));
                foreach (var child in entity.Children ?? new List<SourceEntity>())
                {
                    Write(pane, child, depth + 1);
                }
            }

            /// <summary>
            /// Raises nothing when there is no subscriber or the window or closing item has no
            /// document.
            /// </summary>
            private void Raise(EventHandler<FilePathEventArgs> handler, Document document)
            {
                if (handler != null && document != null)
                {
                    handler(this, new FilePathEventArgs(new FilePath(document.FullName)));
                }
            }

            /// <summary>
            /// Scans the IDE's open documents in order and compares their paths as FilePath values.
            /// Returns null when the file is not open, and callers rely on that null to mean not
            /// open.
            /// </summary>
            private TextDocument GetTextDocument(FilePath filePath)
            {
                foreach (Document document in this.dte.Documents)
                {
                    if (new FilePath(document.FullName) == filePath)
                    {
                        return (TextDocument)document.Object("TextDocument");
                    }
                }

                return null;
            }

            /// <summary>
            /// Converts a zero-based line and column to the automation model's one-based position.
            /// Each call creates a fresh edit point from the document start.
            /// </summary>
            private static EditPoint At(TextDocument document, int line, int column)
            {
                var point = document.StartPoint.CreateEditPoint();
                point.MoveToLineAndOffset(line + 1, column + 1);
                return point;
            }
        }
    }
}
