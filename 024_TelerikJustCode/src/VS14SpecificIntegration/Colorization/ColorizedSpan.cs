/*
 * Immutable pair of a Roslyn text span and its syntax color kind, returned by the colorization
 * service; ColorizationTagger turns each one into a classification tag on a snapshot.
 */
using System;
using System.ComponentModel.Composition;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Data;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    public class ColorizedSpan
    {
        public SyntaxColorKind Kind { get; private set; }

        public TextSpan Span { get; private set; }

        public ColorizedSpan(TextSpan span, SyntaxColorKind kind)
        {
            this.Kind = kind;
            this.Span = span;
        }
    }
}
