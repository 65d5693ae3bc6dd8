/*
 * Produces the colorized spans for one Roslyn document by combining two passes. A pooled syntax
 * walker collects declaration-site spans whose kind follows from syntax. The identifiers it queues
 * at use sites are then resolved through the Roslyn service against the document's semantic model
 * and mapped to a color kind. Identifiers with no symbol, or whose symbol maps to Unknown, get no
 * span.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.UI.Editor.Tagging.Colorization;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    /// <summary>
    /// Exported through MEF so consumers import it by its interface.
    /// </summary>
    [Export(typeof(IDocumentColorizationService))]
    class DocumentColorizationService : IDocumentColorizationService
    {
        #region IDocumentColorizationService

        public Task<IEnumerable<ColorizedSpan>> GetColorizedSpans(IRoslynService roslynService, Document document, CancellationToken cancellationToken)
        {
            return this.GetCollorizedSpans(roslynService, document, cancellationToken);
        }

        #endregion

        /// <summary>
        /// Both walker results are copied inside the using block because disposing the walker
        /// clears its lists for reuse. DefaultVisit walks the root's children without passing the
        /// root itself through the walker's Visit override.
        /// </summary>
        private async Task<IEnumerable<ColorizedSpan>> GetCollorizedSpans(IRoslynService roslynService, Document document, CancellationToken cancellationToken)
        {
            var semanticModel = await document.GetSemanticModelAsync().ConfigureAwait(false);
            var syntaxtRoot = await document.GetSyntaxRootAsync().ConfigureAwait(false);

            var colorizedSpans = new List<ColorizedSpan>();
            using (var walker = CSharpColorizationWalker.Acquire(cancellationToken))
            {
                walker.DefaultVisit(syntaxtRoot);
                colorizedSpans.AddRange(walker.ColorizedSpans);
                colorizedSpans.AddRange(this.GetEvaluatedColorizedSpans(roslynService, semanticModel, walker.IdentifiersToEvaluate, cancellationToken));
            }

            return colorizedSpans;
        }

        /// <summary>
        /// Only the first symbol returned for an identifier decides its color, and the stored span
        /// is the token's Span, which excludes trivia.
        /// </summary>
        private IEnumerable<ColorizedSpan> GetEvaluatedColorizedSpans(IRoslynService rolsynService, SemanticModel semanticModel, IEnumerable<SyntaxToken> identifiers, CancellationToken cancellationToken)
        {
            var colorizedSpans = new List<ColorizedSpan>();
            if (identifiers == null)
            {
                return colorizedSpans;
            }

            foreach (var identifier in identifiers)
            {
                // Checked once per identifier, so resolving a large file can be abandoned partway.
                cancellationToken.ThrowIfCancellationRequested();

                var symbol = rolsynService.GetSymbols(semanticModel, identifier, false, cancellationToken).FirstOrDefault();
                var kind = this.GetSyntaxColorKind(symbol);
                if (kind != SyntaxColorKind.Unknown)
                {
                    colorizedSpans.Add(new ColorizedSpan(identifier.Span, kind));
                }
            }

            return colorizedSpans;
        }

        private SyntaxColorKind GetSyntaxColorKind(ISymbol symbol)
        {
            if (symbol == null)
            {
                return SyntaxColorKind.Unknown;
            }

            // For example, a reference to a const field resolves to an IFieldSymbol with IsConst
            // set and gets Constant, while a plain field gets Field.
            switch (symbol.Kind)
            {
                case SymbolKind.Method:
                    var method = (IMethodSymbol)symbol;
                    if (method.IsExtensionMethod)
                    {
                        return SyntaxColorKind.ExtensionMethod;
                    }

                    // Constructor references yield Unknown and are dropped; constructor names are
                    // colored only at their declaration, by the walker.
                    return method.MethodKind == MethodKind.Constructor ? SyntaxColorKind.Unknown : SyntaxColorKind.Method;
                case SymbolKind.Parameter:
                    return SyntaxColorKind.Parameter;
                case SymbolKind.Local:
                    return SyntaxColorKind.LocalVariable;
                case SymbolKind.Event:
                    return SyntaxColorKind.Event;
                case SymbolKind.Field:
                    var field = (IFieldSymbol)symbol;
                    return field.IsConst ? SyntaxColorKind.Constant : SyntaxColorKind.Field;
                case SymbolKind.Property:
                    // Properties reuse the Field color, as in the walker.
                    return SyntaxColorKind.Field;
                default:
                    return SyntaxColorKind.Unknown;
            }
        }
    }
}
