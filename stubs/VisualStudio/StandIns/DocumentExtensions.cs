// Stand-in for the IDE (Visual Studio): the compiler platform's editor bridge, which gives the
// document open in a text buffer with the buffer's text. No package serves it for this compiler
// version; the host stores the workspace and the document's id in the buffer's properties.
using Microsoft.VisualStudio.Text;

namespace Microsoft.CodeAnalysis.Text
{
    public static class Extensions
    {
        public static Document GetOpenDocumentInCurrentContextWithChanges(this ITextSnapshot snapshot)
        {
            Workspace workspace;
            DocumentId documentId;
            if (!snapshot.TextBuffer.Properties.TryGetProperty(typeof(Workspace), out workspace) || !snapshot.TextBuffer.Properties.TryGetProperty(typeof(DocumentId), out documentId))
            {
                return null;
            }

            var document = workspace.CurrentSolution.GetDocument(documentId);
            return document == null ? null : document.WithText(SourceText.From(snapshot.GetText()));
        }
    }
}
