/*
 * Formats the code around an editor selection with Roslyn's formatter and writes the result back
 * into the workspace. Execute first checks that the current selection matches the requested one.
 * FormatAsync then widens the span to neighbouring tokens through GetFormattingSpan, FindStart and
 * FindEnd, and formats it using the workspace options overlaid with the stored C# code style
 * settings and Visual Studio's tab settings, returning the resulting text changes. Execute applies
 * those changes as a new solution and reselects the original range, mapped onto the new snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.QuickFixesUI;
using Telerik.JustCode.Services;
using Telerik.JustCode.UserInterface;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;

using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.Roslyn;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    [ExportUIActionService("Format")]
    public class RoslynFormatterUI : IUIActionService, IUIModule
    {
        [Import]
        public IEditorService EditorService { get; set; }
        [Import]
        public ISelectionContextService SelectionContextService { get; set; }
        [Import]
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// Reads the global Visual Studio formatter options. It is built once, in the constructor,
        /// from the imported helper.
        /// </summary>
        private readonly GlobalVSOptionsContext vsOptionsProvider;

        [ImportingConstructor]
        public RoslynFormatterUI(IVsFormatterOptionsHelper vsFormatterOptionsHelper)
        {
            this.vsOptionsProvider = new GlobalVSOptionsContext(vsFormatterOptionsHelper);
        }

        public void Initialize()
        {
        }

        public void Execute(CommonLanguageModel.EditorSelection editorSelection)
        {
            var currentSelection = this.SelectionContextService.GetCurrentSelection();
            FilePath filePath;
            CodeSpan queriedSpan;
            int position, length;
            if (!currentSelection.IsEditorSelection(out filePath, out queriedSpan, out position, out length))
            {
                return;
            }
            if (filePath != editorSelection.FilePath || position != editorSelection.Offset || length != editorSelection.Length)
            {
                return;
            }
            var view = this.EditorService.GetOpenTextView(filePath);
            if (view == null)
            {
                return;
            }
            var textSnapshot = view.TextSnapshot;
            var currentDocument = textSnapshot.GetOpenDocumentInCurrentContextWithChanges();
            if (currentDocument == null)
            {
                return;
            }
            // Blocks the calling thread until formatting finishes. An empty change list means the
            // code already fits the options, so nothing is applied.
            var textChanges = this.FormatAsync(currentDocument, position, length).Result;
            if (textChanges == null || !textChanges.Any())
            {
                return;
            }
            var solution = currentDocument.Project.Solution;
            var newText = currentDocument.GetTextAsync().Result.WithChanges(textChanges);
            var newSolution = solution.WithDocumentText(currentDocument.Id, newText);
            // If the workspace rejects the new solution, the selection is left unchanged.
            if(!solution.Workspace.TryApplyChanges(newSolution))
            {
                return;
            }
            // after the formatting is done, select the queried code location
            SnapshotSpan initialSpan = new SnapshotSpan(textSnapshot, new Span(position, length));
            // The span belongs to the snapshot captured before the edit. Translating it with
            // EdgeExclusive tracking covers the same code in the new snapshot, so text inserted
            // right at either edge is not selected.
            SnapshotSpan newSpan = initialSpan.TranslateTo(view.TextSnapshot, SpanTrackingMode.EdgeExclusive);

            view.Selection.Select(newSpan, false);            
        }

        private async Task<IEnumerable<TextChange>> FormatAsync(Document currentDocument, int position, int length)
        {
            var syntaxRoot = await currentDocument.GetSyntaxRootAsync().ConfigureAwait(false);
            var formattedSpan = GetFormattingSpan(syntaxRoot, position, length);
            var formattingOptions = GetCSharpFormattingOptions(currentDocument.Project.Solution.Workspace);
            var formattedRoot = Formatter.Format(syntaxRoot, formattedSpan, currentDocument.Project.Solution.Workspace, formattingOptions);
            var newDocument = currentDocument.WithSyntaxRoot(formattedRoot);

            return await newDocument.GetTextChangesAsync(currentDocument).ConfigureAwait(false);
        }

        private TextSpan GetFormattingSpan(SyntaxNode root, int position, int length)
        {
            // A zero-length selection formats the whole document. For a 100-character file the
            // span becomes 0..100 before it is widened.
            var span = length == 0 ? TextSpan.FromBounds(0, root.FullSpan.End) : new TextSpan(position, length);
            return TextSpan.FromBounds(FindStart(root, span.Start), FindEnd(root, span.End));
        }

        private int FindStart(SyntaxNode root, int pos)
        {
            // Starts at the token before the one that holds pos, so the whitespace between the two
            // is formatted too. For example, with pos inside `b` in `a = b`, the start is the `=`
            // token.
            var token = root.FindToken(pos);
            return token.GetPreviousToken().SpanStart;
        }

        private int FindEnd(SyntaxNode root, int pos)
        {
            SyntaxToken currentToken = root.FindToken(pos);
            var prevToken = currentToken.GetPreviousToken(includeZeroWidth: true);
            // When pos sits exactly between two adjacent tokens, the earlier token becomes the
            // anchor. The span then ends after the token following the anchor, or at the end of
            // the root when there is none (RawKind 0).
            var targetToken = currentToken.SpanStart == pos && prevToken.RawKind != 0 &&
                              prevToken.Span.End == pos ? prevToken : currentToken;
            var nextToken = targetToken.GetNextToken(includeZeroWidth: true);

            return nextToken.RawKind != 0 ? nextToken.Span.End : root.Span.End;
        }
        
        private OptionSet GetCSharpFormattingOptions(Workspace workspace)
        {
            var currentSettings = vsOptionsProvider.GetVSFormatterOptions();

            // Tab use and tab size come from Visual Studio's C# settings and override any values
            // the stored code style settings give for them.
            OptionSet result = workspace.Options.WithJustCodeSettings<CSharpCodeStyleSettings>(this.SettingsService)
                .WithChangedOption(FormattingOptions.UseTabs, LanguageNames.CSharp, currentSettings.CSharpKeepTabs)
                .WithChangedOption(FormattingOptions.TabSize, LanguageNames.CSharp, currentSettings.CSharpTabSize);
            return result;
        }
    }
}
