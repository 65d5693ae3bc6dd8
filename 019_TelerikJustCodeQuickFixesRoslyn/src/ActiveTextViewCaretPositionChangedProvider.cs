/*
 * Forwards caret movements from editor text views through one event whose sender is this provider.
 * Files are tracked in a concurrent dictionary: on activation, or on Initialize for the current
 * file, the file's open text view is recorded, the event is raised once with the current caret
 * position, and the caret's PositionChanged is hooked. Closing a file removes its entry and
 * unhooks the handler.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    [Export(typeof(IActiveTextViewCaretPositionChangedProvider))]
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    internal class ActiveTextViewCaretPositionChangedProvider : IActiveTextViewCaretPositionChangedProvider
    {
        private readonly IEditorService editorService;
        /// <summary>
        /// Raised when the caret position changes in the active text view
        /// </summary>
        public event EventHandler<CaretPositionChangedEventArgs> ActiveTextViewCaretPositionChanged;
        /// <summary>
        /// An entry means that view's caret handler is attached; the key check before adding keeps
        /// a re-activated file from getting a second handler.
        /// </summary>
        private readonly ConcurrentDictionary<FilePath, ITextView> openedTextViews = new ConcurrentDictionary<FilePath, ITextView>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveTextViewCaretPositionChangedProvider"/> class.
        /// </summary>
        [ImportingConstructor]
        public ActiveTextViewCaretPositionChangedProvider(IEditorService editorService)
        {
            this.editorService = editorService;
            // Hooked at construction, so activations and closes that happen before Initialize are
            // still tracked.
            this.editorService.FileActivated += OnFileActivated;
            this.editorService.FileClosed += OnFileClosed;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            var currentFile = editorService.GetCurrentFile();
            SubscribeToCaretPositionChanged(currentFile);
        }

        private void OnFileActivated(object sender, FilePathEventArgs e)
        {
            SubscribeToCaretPositionChanged(e.FilePath);
        }

        private void SubscribeToCaretPositionChanged(FilePath file)
        {
            // Files that are IsNone or already tracked are skipped, so activating the same file
            // twice raises the initial event only once.
            if (!file.IsNone && !openedTextViews.ContainsKey(file))
            {
                var textView = GetTextViewForFile(file);
                if (textView != null)
                {
                    openedTextViews.TryAdd(file, textView);
                    // Old and new positions are both the current caret, letting listeners learn
                    // where the caret sits without it moving.
                    OnCaretPositionChanged(textView, new CaretPositionChangedEventArgs(textView, textView.Caret.Position, textView.Caret.Position));
                    SubscribeToCaretPositionChanged(textView);
                }
            }
        }

        private ITextView GetTextViewForFile(FilePath path)
        {
            ITextView textView;
            // A file missing from the dictionary is looked up in the editor service; a null view
            // leaves the file untracked, so a later activation tries again.
            if (!openedTextViews.TryGetValue(path, out textView))
            {
                return this.editorService.GetOpenTextView(path);
            }

            return textView;
        }

        private void OnFileClosed(object sender, FilePathEventArgs e)
        {
            ITextView textView;
            // TryRemove returns false for files never tracked, so closing them does nothing.
            if (openedTextViews.TryRemove(e.FilePath, out textView))
            {
                this.UnsubscribeFromCaretPositionChanged(textView);
            }
        }
        
        private void SubscribeToCaretPositionChanged(ITextView textView)
        {
            if (textView != null)
            {
                textView.Caret.PositionChanged += OnCaretPositionChanged;
            }
        }

        private void UnsubscribeFromCaretPositionChanged(ITextView textView)
        {
            if (textView != null)
            {
                textView.Caret.PositionChanged -= OnCaretPositionChanged;
            }
        }

        private void OnCaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            // The text view itself is still available through e.TextView.
            this.ActiveTextViewCaretPositionChanged?.Invoke(this, e);
        }
    }
}
