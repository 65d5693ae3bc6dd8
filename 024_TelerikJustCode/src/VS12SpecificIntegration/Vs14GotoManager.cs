/*
 * Navigates to a location in a file in the shell and decides whether a newly opened document goes
 * into the provisional preview tab or a permanent tab. The four Goto overloads all end in the
 * FilePath/CodeSpan/bool overload: the underlining overloads pass on their CodeSpan, and the
 * overloads without a flag use the inherited OpenInPreviewTab. That overload picks the document
 * state, opens the document under a NewDocumentStateScope, and then calls the base Goto. The class
 * is exported through MEF as the IGotoManager and holds a shell service provider built from the
 * application object.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Engine;
using Telerik.JustCode.Services;
using Telerik.JustCode.Services.Decompilation;
using Telerik.JustCode.Settings;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = System.IServiceProvider;

namespace Telerik.JustCode.VS12SpecificIntegration
{
    [Export(typeof(Telerik.JustCode.UserInterface.Goto.IGotoManager))]
    [PartMetadata("VisualStudioTargetVersion", 8)]
    [PartMetadata("JustCodeCreationTimeMetadata", (int)JustCodeCreationTime.OnInitialization)]
    public class Vs14GotoManager : UserInterface.Goto.GotoManager
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IPreviewFileHelper previewFileHelper;

        [ImportingConstructor]
        public Vs14GotoManager(
            IApplicationService applicationService,
            IPreviewFileHelper previewFileHelper,
            IEngine engine, IEditorService editorService,
            Engine.IEngineServicesFactory engineServicesFactory,
            ISettingsService settingsService,
            [Import(AllowDefault = true)] IDecompilationService decompilationService)
            : base(engine, editorService, engineServicesFactory, settingsService, decompilationService)
        {
            // The application object must implement the OLE IServiceProvider, otherwise this cast
            // throws InvalidCastException and the part is not created.
            var oleServiceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)applicationService.ApplicationObject;
            // Wrapped in the managed ServiceProvider so that VsShellUtilities can resolve shell
            // services from it.
            serviceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(oleServiceProvider);
            this.previewFileHelper = previewFileHelper;
        }

        public override void Goto(FilePath filePath, EditorUnderlining underlining, bool usePreviewTabIfAvailable)
        {
            Goto(filePath, underlining.CodeSpan, usePreviewTabIfAvailable);
        }

        public override void Goto(FilePath filePath, EditorUnderlining underlining)
        {
            // Call chain: this overload, then the underlining/bool overload, then the
            // CodeSpan/bool overload, with OpenInPreviewTab as the flag.
            Goto(filePath, underlining, OpenInPreviewTab);
        }

        public override void Goto(FilePath filePath, CodeSpan codeSpan, bool usePreviewTabIfAvailable)
        {
            // A permanent tab is the default; only the condition below changes it to provisional.
            var newDocState = __VSNEWDOCUMENTSTATE.NDS_Permanent;
            IVsUIHierarchy hier;
            uint itemid;
            IVsWindowFrame frame;
            // Checked before opening, so the state decision rests on whether the document was
            // already open before this call.
            var isAlreadyOpen = VsShellUtilities.IsDocumentOpen(serviceProvider, filePath.Path, VSConstants.LOGVIEWID.Any_guid, out hier, out itemid, out frame);
            // All three must hold. For example, a file already open in a permanent tab stays
            // permanent even when preview is requested and the helper accepts the path.
            if (usePreviewTabIfAvailable && previewFileHelper.CanOpenInPreviewTab(filePath.Path) && !isAlreadyOpen)
                newDocState = __VSNEWDOCUMENTSTATE.NDS_Provisional;
            // The state applies only to documents opened inside this scope. OpenDocument opens the
            // document if it is not open and shows its frame either way; the base then selects in its view.
            using (var scope = new NewDocumentStateScope(newDocState, VSConstants.NewDocumentStateReason.Navigation))
            {
                VsShellUtilities.OpenDocument(serviceProvider, filePath.Path);
                // Runs while the scope is still active, so any document the base opens also gets
                // the chosen state.
                base.Goto(filePath, codeSpan,usePreviewTabIfAvailable);
            }
        }

        public override void Goto(FilePath filePath, CodeSpan codeSpan)
        {
            Goto(filePath, codeSpan, OpenInPreviewTab);
        }
    }
}
