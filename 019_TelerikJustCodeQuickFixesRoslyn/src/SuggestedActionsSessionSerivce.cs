/*
 * Creates and keeps at most one suggested-actions session per text view, stored in the view's
 * property bag under the ISuggestedActionsSession type key. TryCreateSession can release the
 * existing session, then waits half a second, reuses or builds a session at the caret, and keeps
 * it only if it reports suggested actions. Disposing a session removes it from the property bag
 * through the Disposed handler attached in CreateSuggestedActionsSession.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Telerik.JustCode.Common.Roslyn;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    [Export(typeof(ISuggestedActionsSessionSerivce))]
    internal class SuggestedActionsSessionSerivce : ForegroundThreadAffinitizedObject, ISuggestedActionsSessionSerivce
    {
        [Import]
        public ISuggestedActionsSourceService SuggestedActionsSourceService { get; set; }

        private ISuggestedActionCategorySet AllCodeFixesAndRefactorings
        {
            get
            {
                return this.SuggestedActionsSourceService.SuggestedActionCategoryRegistryService.Any;
            }
        }

        public async Task<bool> TryCreateSession(
            ITextView textView, 
            bool releaseCurrentSession,
            CancellationToken cancellationToken)
        {
            if (releaseCurrentSession)
            {
                ReleaseSession(textView);
            }

            // Waits 500 ms before querying; a cancellation during the wait throws
            // OperationCanceledException. ConfigureAwait(true) resumes on the captured context
            // before the view is used again.
            await Task.Delay(500, cancellationToken).ConfigureAwait(true);
            if (textView.IsClosed)
            {
                return false;
            }

            bool isValid = false;

            var currentSession = GetSession(textView);
            if (currentSession == null)
            {
                currentSession = CreateSuggestedActionsSession(textView);
            }

            if (currentSession == null)
            {
                return false;
            }

            isValid = await currentSession.HasSuggestedActionsAsync(cancellationToken).ConfigureAwait(true);
            // the session is kept alive only if suggested actions were fetched successfully
            if (!isValid)
            {
                // Disposal also removes the session from the view's properties through the
                // Disposed handler, so the next call builds a fresh one.
                currentSession.Dispose();
            }

            return isValid;
        }

        public ISuggestedActionsSession GetSession(ITextView textView)
        {
            ISuggestedActionsSession result;
            if (textView.Properties.TryGetProperty(typeof(ISuggestedActionsSession), out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public void ReleaseSession(ITextView textView)
        {
            var session = this.GetSession(textView);
            if (session != null)
            {
                session.Dispose();
            }
        }

        private ISuggestedActionsSession CreateSuggestedActionsSession(ITextView textView)
        {
            var result = GetSession(textView);
            var caretPoint = GetCaretTrackingPoint(textView);
            if (result != null)
            {
                // An existing session is reused when it can move to the new caret point. Otherwise
                // it is disposed, which removes the property so that AddProperty below does not
                // meet an existing key.
                if (result.RepositionCaret(caretPoint))
                {
                    return result;
                }
                else
                {
                    result.Dispose();
                }
            }

            // Sources come from a cache keyed by view and buffer, with the lambda asking the
            // source service for them. With no sources, no session is created.
            var suggestedActionsSources = SuggestedActionsSourcesCache.GetOrCreateSources(textView, caretPoint.TextBuffer,
                (tb) => this.SuggestedActionsSourceService.GetSuggestedActionsSources(textView, tb));
            if (suggestedActionsSources == null || !suggestedActionsSources.Any())
            {
                return null;
            }
            // The session also records the extent of the view line that holds the caret, resolved
            // in the buffer's current snapshot.
            var lineExtent = textView.GetTextViewLineContainingBufferPosition(caretPoint.GetPoint(caretPoint.TextBuffer.CurrentSnapshot)).Extent;
            result = new SuggestedActionsSession(textView, caretPoint, lineExtent, this.AllCodeFixesAndRefactorings, suggestedActionsSources);

            textView.Properties.AddProperty(typeof(ISuggestedActionsSession), result);
            result.Disposed += (sender, e) =>
                {
                    textView.Properties.RemoveProperty(typeof(ISuggestedActionsSession));
                };
            return result;
        }

        private ITrackingPoint GetCaretTrackingPoint(ITextView textView)
        {
            var position = textView.Caret.Position.BufferPosition;
            // Negative tracking keeps the point before any text inserted exactly at the caret
            // position.
            return position.Snapshot.CreateTrackingPoint(position, PointTrackingMode.Negative);
        }

        public SuggestedActionsSessionSerivce()
            : base(false)
        {
        }
    }
}
