/*
 * Gathers suggested actions for one line of an editor view and supports the objects that keep such
 * sessions current. A session turns its line into a tracking span, asks each of its sources, in
 * list order, about that span in the buffer's current snapshot, and accepts caret moves only while
 * the caret stays on that span. The sources come from a per-view cache keyed by buffer. The
 * listener passes on the sources' change events and the buffer's edits until it is disposed. The
 * foreground helper checks for the UI thread and queues work on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.Common;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    /// <summary>
    /// The suggested actions of one line of a view: every source is asked for the line, and the
    /// session follows the caret while it stays on that line.
    /// </summary>
    internal class SuggestedActionsSession : ISuggestedActionsSession
    {
        private readonly ITextView textView;
        private readonly ITrackingSpan line;
        private readonly ISuggestedActionCategorySet categories;
        private readonly List<ISuggestedActionsSource> sources;
        private ITrackingPoint caret;
        private bool isDisposed;

        public SuggestedActionsSession(ITextView textView, ITrackingPoint caret, SnapshotSpan line, ISuggestedActionCategorySet categories, IEnumerable<ISuggestedActionsSource> sources)
        {
            this.textView = textView;
            this.caret = caret;
            // EdgeInclusive makes text typed at either edge of the line join the span, so typing
            // at the end of the line keeps the caret inside it.
            this.line = line.Snapshot.CreateTrackingSpan(line, SpanTrackingMode.EdgeInclusive);
            this.categories = categories;
            // ToList enumerates the given sequence once, so every later query asks the same
            // sources in the same order.
            this.sources = sources.ToList();
        }

        public event EventHandler Disposed;

        private SnapshotSpan CurrentLine
        {
            // Maps the tracked line to the newest snapshot, so each query covers the line as it
            // reads after any edits.
            get { return this.line.GetSpan(this.line.TextBuffer.CurrentSnapshot); }
        }

        public SuggestedActionSet[] GetSuggestedActionSets(CancellationToken cancellationToken)
        {
            var range = this.CurrentLine;
            // A source that returns null counts as having no sets, and null sets are dropped, so
            // the result may be empty but never holds a null.
            return this.sources.SelectMany(source => source.GetSuggestedActions(this.categories, range, cancellationToken) ?? Enumerable.Empty<SuggestedActionSet>())
                .Where(set => set != null).ToArray();
        }

        public async Task<bool> HasSuggestedActionsAsync(CancellationToken cancellationToken)
        {
            var range = this.CurrentLine;
            foreach (var source in this.sources)
            {
                // The sources are awaited one at a time, and the first true skips the rest;
                // ConfigureAwait(true) resumes on the captured context before the next source is
                // asked.
                if (await source.HasSuggestedActionsAsync(this.categories, range, cancellationToken).ConfigureAwait(true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>True, and the caret kept, when the new position is on the session's line.</summary>
        public bool RepositionCaret(CaretPosition caretPosition)
        {
            var point = caretPosition.BufferPosition;
            // With Negative tracking, text inserted exactly at the caret ends up after the tracked
            // point.
            return this.RepositionCaret(point.Snapshot.CreateTrackingPoint(point, PointTrackingMode.Negative));
        }

        public bool RepositionCaret(ITrackingPoint caretPoint)
        {
            // After Dispose, and for a point in another buffer, no caret is accepted, so the
            // caller has to make a new session.
            if (this.isDisposed || caretPoint.TextBuffer != this.line.TextBuffer)
            {
                return false;
            }

            var lineSpan = this.CurrentLine;
            var position = caretPoint.GetPosition(lineSpan.Snapshot);
            // Both ends are inclusive: for a line span of 10 to 20, a caret at 20 (after the last
            // character) is kept and one at 21 is refused.
            if (position < lineSpan.Start.Position || position > lineSpan.End.Position)
            {
                return false;
            }

            this.caret = caretPoint;
            return true;
        }

        public void Dispose()
        {
            // A second Dispose does nothing, so Disposed is raised at most once.
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = this.Disposed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>The suggested-action sources of each buffer of a view, kept in the view's properties.</summary>
    internal static class SuggestedActionsSourcesCache
    {
        public static IEnumerable<ISuggestedActionsSource> GetOrCreateSources(ITextView textView, ITextBuffer buffer, Func<ITextBuffer, IEnumerable<ISuggestedActionsSource>> factory)
        {
            // One dictionary per view is stored in the view's property bag under this class's
            // type, and the lock makes each lookup and insert atomic, so the factory runs once per
            // buffer when two calls race.
            var cache = textView.Properties.GetOrCreateSingletonProperty(typeof(SuggestedActionsSourcesCache), () => new Dictionary<ITextBuffer, List<ISuggestedActionsSource>>());
            lock (cache)
            {
                List<ISuggestedActionsSource> sources;
                if (!cache.TryGetValue(buffer, out sources))
                {
                    // A null from the factory is stored as an empty list, so that buffer is never
                    // passed to the factory again.
                    sources = (factory(buffer) ?? Enumerable.Empty<ISuggestedActionsSource>()).ToList();
                    cache[buffer] = sources;
                }

                return sources;
            }
        }
    }

    /// <summary>Hears when any source of a view's buffer has new actions, and when the buffer changes.</summary>
    internal class SuggestedActionsChangedListener : IDisposable
    {
        private readonly ITextView textView;
        private readonly List<ISuggestedActionsSource> sources;

        public SuggestedActionsChangedListener(ITextView textView, Func<ITextView, ITextBuffer, IEnumerable<ISuggestedActionsSource>> getSources)
        {
            this.textView = textView;
            // Only the sources of the view's top buffer are asked for and subscribed to.
            this.sources = (getSources(textView, textView.TextBuffer) ?? Enumerable.Empty<ISuggestedActionsSource>()).ToList();
            foreach (var source in this.sources)
            {
                source.SuggestedActionsChanged += this.OnSuggestedActionsChanged;
            }

            // The sources and the buffer keep this listener alive through these handlers until
            // Dispose removes them.
            this.textView.TextBuffer.Changed += this.OnTextBufferChanged;
        }

        public event EventHandler SuggestedActionsChanged;

        public event EventHandler TextBufferChanged;

        public void Dispose()
        {
            foreach (var source in this.sources)
            {
                source.SuggestedActionsChanged -= this.OnSuggestedActionsChanged;
            }

            this.textView.TextBuffer.Changed -= this.OnTextBufferChanged;
        }

        private void OnSuggestedActionsChanged(object sender, EventArgs e)
        {
            var handler = this.SuggestedActionsChanged;
            if (handler != null)
            {
                // The sender is the source that raised the event, not this listener.
                handler(sender, e);
            }
        }

        private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            var handler = this.TextBufferChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }

    /// <summary>An object that works on the UI thread only.</summary>
    internal class ForegroundThreadAffinitizedObject
    {
        public ForegroundThreadAffinitizedObject(bool assertIsForeground)
        {
            if (assertIsForeground)
            {
                this.AssertIsForeground();
            }
        }

        public void AssertIsForeground()
        {
            // UIThreadHelper.CheckAccess decides whether the caller is on the UI thread; any other
            // thread gets the exception.
            if (!UIThreadHelper.CheckAccess())
            {
                throw new InvalidOperationException("This call must be made on the UI thread.");
            }
        }

        /// <summary>Runs the action on the UI thread after the input that is waiting.</summary>
        public Task InvokeBelowInputPriority(Action action, CancellationToken cancellationToken)
        {
            // If the token is cancelled before the scheduler starts the task, the action does not
            // run and the task ends cancelled.
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, UIThreadScheduler.Instance);
        }
    }
}
