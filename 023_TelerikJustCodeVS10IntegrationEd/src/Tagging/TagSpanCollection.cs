using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Telerik.JustCode.CommonLanguageModel.UI.Editor.Tagging.Colorization;

namespace Telerik.JustCode.VS10Integration.Editor.Tagging
{
    /// <summary>
    /// Tags that carry their own editor span. A query on a later snapshot translates each span
    /// with the tag's tracking mode first, so tags follow the edits made since they were built.
    /// </summary>
    public class TagSpanCollection<T> where T : ITag, ITagSpan<T>, IJustCodeTag
    {
        private readonly List<T> tags = new List<T>();

        public int Count
        {
            get { return this.tags.Count; }
        }

        public void Add(T tag)
        {
            this.tags.Add(tag);
        }

        /// <summary>The tags whose span, on the snapshot of the query, meets one of the query spans.</summary>
        public IEnumerable<T> IntersectWith(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }

            var snapshot = spans[0].Snapshot;
            foreach (var tag in this.tags)
            {
                var justCodeTag = (IJustCodeTag)tag;
                var span = justCodeTag.Span;
                if (span.Snapshot != snapshot)
                {
                    span = span.TranslateTo(snapshot, justCodeTag.SpanTrackingMode);
                    justCodeTag.Span = span;
                }

                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(span)))
                {
                    yield return tag;
                }
            }
        }
    }
}
