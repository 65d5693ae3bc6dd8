/*
 * Finds the Visual Studio suggested-action source providers registered as Roslyn code fixes and
 * creates their sources for a text buffer. At construction it asks the component service for the
 * provider exports and puts them in order. It keeps only those named Roslyn Code Fix that declare
 * a Roslyn, C# or Visual Basic content type, and records for each one the editor content types it
 * serves. GetSuggestedActionsSources then creates a source from every kept provider whose recorded
 * types include the buffer's content type, in that order.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Telerik.JustCode.Application.Services;

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Utilities;
using Microsoft.VisualStudio.Utilities;
using System;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    [Export(typeof(ISuggestedActionsSourceService))]
    internal class SuggestedActionsSourceService : ISuggestedActionsSourceService
    {
        private const string RoslynContentType = "Roslyn Languages";

        private const string CSharpContentType = "CSharp";

        private const string VisualBasicContentType = "Basic";

        private const string TargetedName = "Roslyn Code Fix";

        /// <summary>
        /// A provider is targeted only if it declares at least one of these content types.
        /// </summary>
        private readonly HashSet<string> targetedContentTypes = new HashSet<string>()
                                                       {
                                                           RoslynContentType, CSharpContentType, VisualBasicContentType
                                                       };

        /// <summary>
        /// Maps a provider's declared content type to the buffer content types it covers: the
        /// general Roslyn type expands to both C# and Visual Basic, and the other two map to
        /// themselves.
        /// </summary>
        private readonly IDictionary<string, string[]> sourceToVsContentTypeMaps = new Dictionary<string, string[]>()
                                                       {
                                                           {
                                                               RoslynContentType,
                                                               new[] {CSharpContentType, VisualBasicContentType}
                                                           },
                                                           {
                                                               CSharpContentType,
                                                               new[] {CSharpContentType}
                                                           },
                                                           {
                                                               VisualBasicContentType,
                                                               new[] {VisualBasicContentType}
                                                           }
                                                       }; 

        /// <summary>
        /// Each entry defers to the original export's Value, so a provider is created only when
        /// sources are first requested from it; the metadata is the set of buffer content types it
        /// serves.
        /// </summary>
        private IList<System.Lazy<ISuggestedActionsSourceProvider, HashSet<string>>> suggestedActionsSourceProviders;

        public ISuggestedActionCategoryRegistryService SuggestedActionCategoryRegistryService
        {
            get;
            private set;
        }

        [ImportingConstructor]
        public SuggestedActionsSourceService(IVisualStudioCompontentsService visualStudioComponentService)
        {
            this.SuggestedActionCategoryRegistryService = visualStudioComponentService.GetExportedValue<ISuggestedActionCategoryRegistryService>();
            this.InitializeSuggestedActionsSourceProviders(visualStudioComponentService);
        }

        public IEnumerable<ISuggestedActionsSource> GetSuggestedActionsSources(ITextView textView, ITextBuffer textBuffer)
        {
            List<ISuggestedActionsSource> suggestedActionsSources = new List<ISuggestedActionsSource>();
            ISuggestedActionsSource suggestedActionsSource;
            // Matching is by exact type name: a buffer of type CSharp picks up providers declared
            // for Roslyn Languages or CSharp, but not one declared only for Basic; providers that
            // return null are skipped.
            foreach (var item in this.suggestedActionsSourceProviders.Where(pr => pr.Metadata.Contains(textBuffer.ContentType.TypeName)))
            {
                suggestedActionsSource = item.Value.CreateSuggestedActionsSource(textView, textBuffer);

                if (suggestedActionsSource != null)
                {
                    suggestedActionsSources.Add(suggestedActionsSource);
                }
            }

            return suggestedActionsSources;
        }

        private void InitializeSuggestedActionsSourceProviders(IVisualStudioCompontentsService visualStudioComponentService)
        {
            var providers = visualStudioComponentService.GetExports<ISuggestedActionsSourceProvider, IOrderableContentTypeMetadata>();
            if (providers != null)
            {
                // The exports are sorted by their ordering metadata before filtering, so the kept
                // list preserves that order; the list is assigned only when the service returns
                // exports.
                this.suggestedActionsSourceProviders = Orderer.Order(providers)
                                                         .Where(this.IsTargetedProvider)
                                                         .Select(
                                                             item =>
                                                             new Lazy<ISuggestedActionsSourceProvider, HashSet<string>>(
                                                                 () => item.Value, 
                                                                 new HashSet<string>(
                                                                 this.ConvertToVsContentTypes(item.Metadata.ContentTypes))))
                                                         .ToList();
            }
        }

        private bool IsTargetedProvider(Lazy<ISuggestedActionsSourceProvider, IOrderableContentTypeMetadata> item)
        {
            // The name is compared ordinally, so its case must match exactly.
            return TargetedName.Equals(item.Metadata.Name, StringComparison.Ordinal) 
                && item.Metadata.ContentTypes.Any(ct => this.targetedContentTypes.Contains(ct));
        }

        private IEnumerable<string> ConvertToVsContentTypes(IEnumerable<string> sourceContentTypes)
        {
            // Declared types without a mapping are dropped, so declared types Roslyn Languages and
            // text become CSharp and Basic.
            return sourceContentTypes.Where(this.sourceToVsContentTypeMaps.ContainsKey).SelectMany(sourceContentType => this.sourceToVsContentTypeMaps[sourceContentType]);
        }
    }
}
