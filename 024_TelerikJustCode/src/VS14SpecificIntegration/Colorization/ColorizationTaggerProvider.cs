/*
 * MEF-exported view tagger provider for C# content that supplies classification taggers.
 * CreateTagger returns the single ColorizationTagger shared for a given view and buffer, built
 * with the imported registry, colorization and aggregator services. It returns null when T is not
 * satisfied by that tagger or when creation throws, in which case the exception is logged.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Telerik.JustCode.Common;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.VS10Integration;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("CSharp")]
    [TagType(typeof(ClassificationTag))]
    internal class ColorizationTaggerProvider : IViewTaggerProvider
    {
        /// <summary>
        /// MEF sets these imports before the editor calls CreateTagger.
        /// </summary>
        [Import]
        public IClassificationTypeRegistryService ClassificationRegistryService { get; set; }

        [Import]
        public IBufferTagAggregatorFactoryService AggregatorFactory { get; set; }

        [Import]
        public IDocumentColorizationService ColorizationSevice { get; set; }

        public ITagger<T> CreateTagger<T>(Microsoft.VisualStudio.Text.Editor.ITextView textView, ITextBuffer buffer) where T : ITag
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            try
            {
                // The tagger is stored in the view's property bag, keyed by buffer, so each view
                // of a buffer has its own tagger.
                var tagger = textView.Properties
                    .GetOrCreateSingletonProperty(
                    Tuple.Create(typeof(ColorizationTagger), buffer),
                    () => new ColorizationTagger(
                        textView,
                        buffer,
                        this.ClassificationRegistryService,
                        this.ColorizationSevice,
                        this.AggregatorFactory));

                // The as cast yields null when ITagger<T> is not satisfied by the tagger, for any
                // T other than ClassificationTag or a base of it.
                return tagger as ITagger<T>;
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, so the view opens without colorization
                // instead of failing.
                Logger.LogException(ex, "Exception occur on retrieving colorization tagger");
            }
            return null;
        }
    }
}
