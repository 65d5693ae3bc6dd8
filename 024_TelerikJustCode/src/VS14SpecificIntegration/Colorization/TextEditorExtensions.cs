/*
 * Converts between the editor's Span and Roslyn's TextSpan using start and end offsets; for
 * example, an editor Span starting at 5 with length 3 becomes the TextSpan from 5 to 8.
 */
using Microsoft.CodeAnalysis.Text;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    public static class TextEditorExtensions
    {
        public static TextSpan ToTextSpan(this Microsoft.VisualStudio.Text.Span span)
        {
            return TextSpan.FromBounds(span.Start, span.End);
        }

        public static Microsoft.VisualStudio.Text.Span ToSpan(this TextSpan span)
        {
            return Microsoft.VisualStudio.Text.Span.FromBounds(span.Start, span.End);
        }
    }
}
