using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    /// <summary>
    /// Provides common functionalities for working with buffers.
    /// </summary>
    internal static class BuffersExtensions
    {
        /// <summary>
        /// Compared by exact, case-sensitive content type name; derived content types are not
        /// matched.
        /// </summary>
        private static readonly HashSet<string> targetedContentTypes = new HashSet<string>()
        {
            "CSharp",
            "Basic",
        };

        /// <summary>
        /// Determines whether the specified buffer is of supported type.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>
        /// 	<c>true</c> if the specified buffer is supported; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOfSupportedContentType(this ITextBuffer buffer)
        {
            // A null buffer counts as unsupported rather than throwing.
            return buffer != null && buffer.ContentType.IsSupportedContentType();
        }

        /// <summary>
        /// Determines whether the specified content type is of supported type.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>
        /// 	<c>true</c> if the specified content type is supported; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSupportedContentType(this IContentType contentType)
        {
            // Uses TypeName only, so a content type that merely inherits from CSharp or Basic
            // returns false.
            return contentType != null && targetedContentTypes.Contains(contentType.TypeName);
        }
    }
}
