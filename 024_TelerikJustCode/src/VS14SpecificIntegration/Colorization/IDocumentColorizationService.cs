/*
 * Contract for computing colorized spans of a Roslyn Document asynchronously, given the roslyn
 * service and a cancellation token.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.JustCode.CommonLanguageModel.Abstraction;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    internal interface IDocumentColorizationService
    {
        Task<IEnumerable<ColorizedSpan>> GetColorizedSpans(IRoslynService roslynService, Document document, System.Threading.CancellationToken cancellationToken);
    }
}
