/*
 * Builds identifier-colorization tags for one text buffer. Work runs through the base class's
 * RefreshTags, which is triggered by construction, low-priority buffer edits and changes to the
 * ColorIdentifiers setting, and which schedules RefreshTagsCoreAsync. That method takes the Roslyn
 * document for the current snapshot and asks the colorization service for colorized spans. It maps
 * each span's kind to a registered classification type and builds a new collection, then swaps
 * that collection in under syncLock and raises TagsChanged. GetTags reads whichever collection was
 * last published. CleanResources unsubscribes from the buffer and drops the tags.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text;
using Telerik.JustCode.VS10Integration.Editor.Tagging;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Common;
using Telerik.JustCode.CommonSettings;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel.Data;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    /// <summary>
    /// One tagger per view and buffer. Colorized spans are built off the UI thread and published as a
    /// whole new collection, which GetTags reads.
    /// </summary>
    internal sealed class ColorizationTagger : TaggerBase, ITagger<ClassificationTag>
    {
        private readonly ITextBuffer buffer;
        private readonly IClassificationTypeRegistryService classificationRegistryService;
        private readonly IBufferTagAggregatorFactoryService aggregatorFactory;
        private readonly IDocumentColorizationService colorizationService;

        /// <summary>
        /// Filled in lazily by the RoslynService property.
        /// </summary>
        private IRoslynService roslynService;
        /// <summary>
        /// Mirrors the ColorIdentifiers setting; the base class reads it through IsEnabled to
        /// decide between rebuilding tags and cleaning them.
        /// </summary>
        private bool colorizationEnabled;

        private readonly object syncLock = new object();
        /// <summary>
        /// Replaced by assigning a new collection rather than edited in place, so a reader that has
        /// copied the reference keeps a stable set.
        /// </summary>
        private TagSpanCollection<JcClassificationTag> tagSpans;

        public ColorizationTagger(
            ITextView textView,
            ITextBuffer buffer,
            IClassificationTypeRegistryService classificationRegistryService,
             IDocumentColorizationService colorizationService,
            IBufferTagAggregatorFactoryService aggregatorFactory)
            : base(textView)
        {
            this.buffer = buffer;
            this.classificationRegistryService = classificationRegistryService;
            this.colorizationService = colorizationService;
            this.aggregatorFactory = aggregatorFactory;

            // Only queues work; tags are computed only once the application has started, the
            // settings service exists and colorization is enabled.
            this.RefreshTags();
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<ITagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            TagSpanCollection<JcClassificationTag> tagSpans;

            // Copying the reference under the lock lets the loop below run on one collection even
            // if a refresh publishes a new one mid-enumeration; as this is an iterator, the copy
            // happens when enumeration begins.
            lock (this.syncLock)
            {
                tagSpans = this.tagSpans;
            }

            // No requested spans, or no tags yet, yields an empty sequence.
            if (spans.Count == 0 || tagSpans == null || tagSpans.Count == 0)
            {
                yield break;
            }

            // Each JcClassificationTag item is yielded directly as an ITagSpan<ClassificationTag>.
            foreach (var item in tagSpans.IntersectWith(spans))
            {
                yield return item;
            }
        }

        private IRoslynService RoslynService
        {
            get
            {
                // Resolved from the application service container on first use, then cached for
                // the tagger's lifetime.
                if (this.roslynService == null)
                {
                    this.roslynService = JustCodeApplication.Instance.ServiceContainer.GetService<IRoslynService>();
                }

                return this.roslynService;
            }
        }

        protected override bool IsEnabled
        {
            get
            {
                return this.colorizationEnabled;
            }
        }


        protected override void Initialize()
        {
            // Runs once per initialization, before the first background refresh; after that each
            // buffer edit restarts a refresh.
            this.buffer.ChangedLowPriority += this.OnBufferChanged;
        }

        protected override void CleanResources(bool textViewClosed)
        {
            this.buffer.ChangedLowPriority -= this.OnBufferChanged;
            // With no collection, GetTags yields nothing until a new refresh publishes one.
            this.tagSpans = null;

            // If the view is still open, for example because colorization was switched off,
            // TagsChanged is raised over the whole snapshot so the editor re-queries and removes
            // the old colors.
            if (!textViewClosed)
            {
                this.RaiseTagsChanged(
                    new SnapshotSpan(
                        this.buffer.CurrentSnapshot,
                        new Span(0, this.buffer.CurrentSnapshot.Length)),
                    CancellationToken.None);
            }
        }

        protected override void OnSettingsChanged()
        {
            var newSetting = this.settingsService.Get<VisualAnalyzerSettings>().ColorIdentifiers;

            // Only an actual change of the setting refreshes; RefreshTags then rebuilds or cleans
            // depending on the new value.
            if (newSetting != this.colorizationEnabled)
            {
                this.colorizationEnabled = newSetting;
                this.RefreshTags();
            }
        }

        protected override void OnSettingsServiceInitialized()
        {
            base.OnSettingsServiceInitialized();

            // Takes the initial value when the settings service is first obtained, without
            // starting a refresh.
            this.colorizationEnabled = this.settingsService.Get<VisualAnalyzerSettings>().ColorIdentifiers;
        }

        protected override async Task RefreshTagsCoreAsync(CancellationToken cancellationToken)
        {
            // A newer refresh may have cancelled this one before it started.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The snapshot is captured once, so the tags and the TagsChanged span use the same
            // version even if the buffer changes during the await.
            var snapshot = this.buffer.CurrentSnapshot;
            var document = snapshot.GetOpenDocumentInCurrentContextWithChanges();

            // A missing document or one without a file path returns early and leaves the
            // previously published tags in place; the same holds for null spans below.
            if (document == null || string.IsNullOrEmpty(document.FilePath))
            {
                return;
            }

            var spans = await this.colorizationService.GetColorizedSpans(this.RoslynService, document, cancellationToken);

            if (spans == null)
            {
                return;
            }

            var tagSpans = new TagSpanCollection<JcClassificationTag>();
            Span span;

            // Starting at int.MaxValue and 0 lets the first kept span set both bounds; kept spans
            // [10,15) and [40,52) give Span.FromBounds(10, 52).
            var globalStart = int.MaxValue;
            var globalEnd = 0;

            foreach (var item in spans)
            {
                // Spans whose kind has no mapping, or whose classification type is not registered,
                // are skipped and do not widen the changed range.
                var tag = this.GetClassificationTag(item, snapshot);
                if (tag == null)
                {
                    continue;
                }

                globalStart = Math.Min(globalStart, item.Span.Start);
                globalEnd = Math.Max(globalEnd, item.Span.End);

                tagSpans.Add(tag);
            }

            // With no tags kept, the whole snapshot is reported so stale colors anywhere are
            // cleared.
            if (tagSpans.Count == 0)
            {
                span = new Span(0, snapshot.Length);
            }
            else
            {
                span = Span.FromBounds(globalStart, globalEnd);
            }

            // The new collection is published in a single assignment that GetTags reads under the
            // same lock.
            lock (this.syncLock)
            {
                this.tagSpans = tagSpans;
            }

            // If cancellation arrives after the swap, the tags are published but no TagsChanged is
            // raised.
            this.RaiseTagsChanged(new SnapshotSpan(
                    snapshot,
                    span),
                    cancellationToken);
        }

        private void OnBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            this.RefreshTags();
        }

        private void RaiseTagsChanged(SnapshotSpan span, CancellationToken cancellationToken)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var tagsChanged = this.TagsChanged;

            if (tagsChanged != null && !cancellationToken.IsCancellationRequested)
            {
                tagsChanged(this, new SnapshotSpanEventArgs(span));
            }
        }

        private JcClassificationTag GetClassificationTag(ColorizedSpan span, ITextSnapshot snapshot)
        {
            IClassificationType type;
            // Each supported kind maps to a classification type by name; any other kind gets no
            // tag.
            switch (span.Kind)
            {
                case SyntaxColorKind.Constant:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Constant Identifier");
                    break;
                case SyntaxColorKind.ExtensionMethod:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Extension Method Identifier");
                    break;
                case SyntaxColorKind.Method:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Method Identifier");
                    break;
                case SyntaxColorKind.Parameter:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Parameter Identifier");
                    break;
                case SyntaxColorKind.LocalVariable:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Local Variable Identifier");
                    break;
                case SyntaxColorKind.Field:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Field Identifier");
                    break;
                case SyntaxColorKind.Event:
                    type = this.classificationRegistryService.GetClassificationType("JustCode Event Identifier");
                    break;
                default:
                    return null;
            }

            // GetClassificationType returns null when no type is registered under that name, and
            // no tag is made.
            if (type != null)
            {
                // The document came from this snapshot, so the Roslyn offsets are used as snapshot
                // positions.
                return new JcClassificationTag(type, new SnapshotSpan(snapshot, Span.FromBounds(span.Span.Start, span.Span.End)));
            }

            return null;
        }
    }
}
