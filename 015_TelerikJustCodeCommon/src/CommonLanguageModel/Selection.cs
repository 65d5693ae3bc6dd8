/*
 * Carries the IDE's current selection as file, span, offset and length. SelectionContext holds all
 * four and reports through IsEditorSelection whether they make an editor selection.
 * EditorSelection is the plain file, offset and length record that callers build after that check
 * passes.
 */
namespace Telerik.JustCode.CommonLanguageModel
{
    /// <summary>What is selected in the IDE: an editor selection in a file, or nothing of an editor.</summary>
    public class SelectionContext
    {
        private readonly FilePath filePath;
        private readonly CodeSpan span;
        private readonly int offset;
        private readonly int length;

        /// <summary>
        /// The empty context has no file, no span and offset -1, so IsEditorSelection returns false
        /// for it.
        /// </summary>
        public SelectionContext()
            : this(FilePath.None, CodeSpan.None, -1, 0)
        {
        }

        public SelectionContext(FilePath filePath, CodeSpan span, int offset, int length)
        {
            this.filePath = filePath ?? FilePath.None;
            this.span = span;
            this.offset = offset;
            this.length = length;
        }

        /// <summary>
        /// The out values are filled even when this returns false; true needs both a file and an
        /// existing span.
        /// </summary>
        public bool IsEditorSelection(out FilePath filePath, out CodeSpan span, out int offset, out int length)
        {
            filePath = this.filePath;
            span = this.span;
            offset = this.offset;
            length = this.length;
            return !this.filePath.IsNone && this.span.Exists;
        }
    }

    /// <summary>A selection in the editor by file, start offset and length.</summary>
    public class EditorSelection
    {
        public EditorSelection(FilePath filePath, int offset, int length)
        {
            this.FilePath = filePath;
            this.Offset = offset;
            this.Length = length;
        }

        public FilePath FilePath { get; private set; }

        public int Offset { get; private set; }

        public int Length { get; private set; }
    }
}
