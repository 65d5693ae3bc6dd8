/*
 * Classification tag that is also its own tag span, so a tagger can hand instances back directly
 * as ITagSpan results carrying their snapshot span.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Telerik.JustCode.CommonLanguageModel.UI.Editor.Tagging.Colorization;
using Telerik.JustCode.VS10Integration.Editor.Tagging;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    class JcClassificationTag : ClassificationTag, IJustCodeTag, ITagSpan<JcClassificationTag>
    {
        public JcClassificationTag(IClassificationType type, SnapshotSpan span)
            : base(type)
        {
            this.Span = span;
        }

        #region IJustCodeTag

        public SnapshotSpan Span { get; set; }
        /// <summary>
        /// EdgeExclusive: text typed at either edge stays outside the span when it is translated to
        /// a later snapshot.
        /// </summary>
        public SpanTrackingMode SpanTrackingMode { get { return SpanTrackingMode.EdgeExclusive; } }

        public JcClassificationTag Tag
        {
            get
            {
                return this;
            }
        }

        #endregion
    }
}
