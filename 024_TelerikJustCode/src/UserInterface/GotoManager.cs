using Microsoft.VisualStudio.Text;
using Telerik.JustCode.Common;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Engine;
using Telerik.JustCode.Services;
using Telerik.JustCode.Services.Decompilation;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.UserInterface.Goto
{
    /// <summary>
    /// Navigates to a span of a file: the span is selected in the file's open view; the IDE's
    /// manager opens the file first. Whether a preview tab is used by default is the navigation setting's.
    /// </summary>
    public class GotoManager : IGotoManager
    {
        private readonly IEditorService editorService;
        private readonly ISettingsService settingsService;

        public GotoManager(IEngine engine, IEditorService editorService, IEngineServicesFactory engineServicesFactory, ISettingsService settingsService, IDecompilationService decompilationService)
        {
            this.Engine = engine;
            this.editorService = editorService;
            this.EngineServicesFactory = engineServicesFactory;
            this.settingsService = settingsService;
            this.DecompilationService = decompilationService;
        }

        protected IEngine Engine { get; private set; }

        protected IEngineServicesFactory EngineServicesFactory { get; private set; }

        protected IDecompilationService DecompilationService { get; private set; }

        protected bool OpenInPreviewTab
        {
            get { return this.settingsService.Get<NavigationSettings>().NavigateInPreviewTab; }
        }

        public virtual void Goto(FilePath filePath, EditorUnderlining underlining)
        {
            this.Goto(filePath, underlining.CodeSpan);
        }

        public virtual void Goto(FilePath filePath, EditorUnderlining underlining, bool usePreviewTabIfAvailable)
        {
            this.Goto(filePath, underlining.CodeSpan, usePreviewTabIfAvailable);
        }

        public virtual void Goto(FilePath filePath, CodeSpan codeSpan)
        {
            this.Goto(filePath, codeSpan, this.OpenInPreviewTab);
        }

        /// <summary>The base selects in a view already open; a host opens the file, in the preview tab when chosen, before this call.</summary>
        public virtual void Goto(FilePath filePath, CodeSpan codeSpan, bool usePreviewTabIfAvailable)
        {
            var view = this.editorService.GetOpenTextView(filePath);
            if (view == null)
            {
                Logger.LogSilently("Cannot open " + filePath.Path + " in the editor");
                return;
            }

            if (!codeSpan.Exists)
            {
                return;
            }

            var snapshot = view.TextSnapshot;
            var start = snapshot.GetLineFromLineNumber(codeSpan.StartLine).Start.Position + codeSpan.StartColumn;
            var end = snapshot.GetLineFromLineNumber(codeSpan.EndLine).Start.Position + codeSpan.EndColumn;
            view.Selection.Select(new SnapshotSpan(snapshot, Span.FromBounds(start, end)), false);
        }
    }
}
