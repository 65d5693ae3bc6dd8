/*
 * Keeps a suggested-actions session in step with the editor view that has the caret, and hands out
 * that session's action sets on request. A caret move connects the controller to the active view
 * and attaches a listener to it. That listener's action-change and buffer-change events trigger
 * refreshes, and so does a caret move the session cannot absorb. Each refresh cancels the previous
 * one through a shared token source and starts an asynchronous session creation, whose task is
 * kept in currentRunningTask until it completes. Stopping the application detaches the view and
 * the listener, so GetSuggestedActionSets returns null until a later caret move connects a view
 * again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Common;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Exported through MEF as the ISuggestedActionsService, with part metadata marking it for late
    /// creation in JustCode's creation-time scheme.
    /// </summary>
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    [Export(typeof(ISuggestedActionsService))]
    internal class SuggestedActionsController : ForegroundThreadAffinitizedObject, ISuggestedActionsService
    {
        private readonly ISuggestedActionsSourceService suggestedActionsSourceService;

        private readonly ISettingsService settingsService;

        private readonly IActiveTextViewCaretPositionChangedProvider activeTextViewCaretPositionChangedListener;

        private readonly ISuggestedActionsSessionSerivce suggestedActionsSessionService;
        
        /// <summary>
        /// Set by Refresh and reset to null by RefreshSessionAsync when it finishes;
        /// OnSuggestedActionsChanged treats a non-null value as a refresh in progress and skips its
        /// own.
        /// </summary>
        private Task currentRunningTask = null;

        private ITextView currentTextView;

        /// <summary>
        /// Replaced after every cancellation, so each refresh gets its own token and only the
        /// newest refresh is left uncancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private SuggestedActionsChangedListener suggestedActionsChangedListener;

        /// <summary>
        /// Passing assertIsForeground false lets the container build the controller on any thread;
        /// the foreground check is made later, in RefreshSessionAsync.
        /// </summary>
        [ImportingConstructor]
        public SuggestedActionsController(
            ISuggestedActionsSessionSerivce suggestedActionsSessionService,
            ISuggestedActionsSourceService suggestedActionsSourceService,
            IActiveTextViewCaretPositionChangedProvider activeTextViewCaretPositionChangedProvider,
            ISettingsService settingsService)
            : base(assertIsForeground: false)
        {
            this.suggestedActionsSessionService = suggestedActionsSessionService;
            this.suggestedActionsSourceService = suggestedActionsSourceService;

            this.activeTextViewCaretPositionChangedListener = activeTextViewCaretPositionChangedProvider;
            this.activeTextViewCaretPositionChangedListener.ActiveTextViewCaretPositionChanged += this.OnActiveTextViewCaretPositionChanged;
            this.activeTextViewCaretPositionChangedListener.Initialize();

            this.settingsService = settingsService;
            JustCodeApplication.Instance.ApplicationStoped += this.OnApplicationStopped;
        }

        public SuggestedActionSet[] GetSuggestedActionSets(CancellationToken cancellationToken)
        {
            ISuggestedActionsSession session = this.GetCurrentSession();
            // Null when no view is connected or the session service has no session for the view.
            return session != null ? session.GetSuggestedActionSets(cancellationToken) : null;
        }

        private void OnTextBufferChanged(object sender, EventArgs e)
        {
            this.Refresh(true);
        }

        private void OnActiveTextViewCaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            // Connecting first matters: GetCurrentSession looks up the session of currentTextView,
            // which must already be the view that raised the event.
            this.ConnectToTextView(e.TextView);

            var session = this.GetCurrentSession();
            // If the existing session can follow the caret to its new position, nothing else is
            // done; otherwise a refresh builds a new session and releases the current one.
            if (session == null || !session.RepositionCaret(e.NewPosition))
            {
                this.Refresh(true);
            }
        }

        private void OnSuggestedActionsChanged(object sender, EventArgs e)
        {
            // Deferred below input priority so user input is handled first; if a refresh is still
            // running when the callback fires, it returns without refreshing, and otherwise the
            // current session is kept rather than released.
            this.InvokeBelowInputPriority(() =>
            {
                if (this.currentRunningTask != null)
                {
                    return;
                }

                this.Refresh(false);
            }, CancellationToken.None);
        }

        private void Refresh(bool releaseCurrentSession)
        {
            this.CancelCurrentOperation();

            // The task is stored so that later change notifications can see a refresh is in
            // progress.
            OperationCancelledExceptionHandler.Handle(() => this.currentRunningTask = this.RefreshSessionAsync(releaseCurrentSession, this.cancellationTokenSource.Token), null);
        }

        private async Task RefreshSessionAsync(bool releaseCurrentSession, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.AssertIsForeground();

            // ConfigureAwait(true) resumes on the captured foreground context, so the fields below
            // are touched on the thread asserted above; a session created after its token was
            // cancelled is disposed at once, because a newer refresh has superseded it.
            if (await this.suggestedActionsSessionService.TryCreateSession(this.currentTextView, releaseCurrentSession, cancellationToken).ConfigureAwait(true) && cancellationToken.IsCancellationRequested)
            {
                this.DisposeCurrentSession();
            }

            this.currentRunningTask = null;
        }

        private void CancelCurrentOperation()
        {
            // Cancel first, then swap, so the running refresh observes cancellation while the next
            // one starts with an uncancelled token.
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        private void ConnectToTextView(ITextView textView)
        {
            // Caret events before the application has started leave the controller disconnected.
            if (!JustCodeApplication.Instance.IsApplicationStarted)
            {
                return;
            }

            if (this.currentTextView == textView)
            {
                return;
            }

            this.currentTextView = textView;
            // The old view's listener is dropped before a new one is attached, so only one view
            // raises change events at a time.
            this.DismissCurrentSuggestedActionsChangedListener();

            if (textView != null)
            {
                // The listener receives GetSources as a callback for finding the action sources of
                // a buffer in the view.
                this.suggestedActionsChangedListener = new SuggestedActionsChangedListener(textView, this.GetSources);
                this.suggestedActionsChangedListener.SuggestedActionsChanged += this.OnSuggestedActionsChanged;
                this.suggestedActionsChangedListener.TextBufferChanged += this.OnTextBufferChanged;
            }
        }

        private void DisposeCurrentSession()
        {
            var session = this.GetCurrentSession();
            if (session != null)
            {
                session.Dispose();
            }
        }

        private void OnApplicationStopped(object sender, EventArgs e)
        {
            this.currentTextView = null;
            this.DismissCurrentSuggestedActionsChangedListener();
        }

        private void DismissCurrentSuggestedActionsChangedListener()
        {
            if (this.suggestedActionsChangedListener != null)
            {
                this.suggestedActionsChangedListener.SuggestedActionsChanged -= this.OnSuggestedActionsChanged;
                this.suggestedActionsChangedListener.Dispose();
                this.suggestedActionsChangedListener = null;
            }
        }


        private ISuggestedActionsSession GetCurrentSession()
        {
            // No view is connected before the first caret move or after the stop.
            return this.currentTextView == null ? null : this.suggestedActionsSessionService.GetSession(this.currentTextView);
        }

        private IEnumerable<ISuggestedActionsSource> GetSources(ITextView textView, ITextBuffer buffer)
        {
            // The lambda, which asks the source service for the sources of a given buffer, is what
            // the cache uses to create an entry for this view and buffer.
            return SuggestedActionsSourcesCache.GetOrCreateSources(textView, buffer, tb => this.suggestedActionsSourceService.GetSuggestedActionsSources(textView, tb));
        }
    }
}
