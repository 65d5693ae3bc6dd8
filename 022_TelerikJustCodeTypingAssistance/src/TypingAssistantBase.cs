/*
 * Adds smart typing for quotes, parentheses, braces and semicolons in a language that a subclass
 * defines. The host calls ShouldHandle and then runs the delegate from GetKeyHandler; true means
 * the handler has already changed the text, and false leaves the key to the host. Each handler
 * first calls TryGetCaret, which reads the editor's file, whole text and selection and
 * re-tokenizes that text with the subclass's token manager. The handler then writes through
 * Replace and places the caret with MoveCaret. ToLocation converts text offsets to the editor's
 * zero-based line and column, and ToOffset converts them back.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;
using Telerik.JustCode.TypingAssistance.TokenManagers;

namespace Telerik.JustCode.TypingAssistance
{
    /// <summary>
    /// Closes quotes, parentheses and braces as they are typed, types over a closing one that is
    /// already there, moves an opening brace to a new line as the language's style says and
    /// formats on a closing brace or a semicolon. The text and the caret are the host editor's.
    /// </summary>
    public abstract class TypingAssistantBase : ITypingAssistant
    {
        protected const string SingleQuotePair = "''";

        /// <summary>After the caret, these leave room for a closing character to be added.</summary>
        private const string ClosingCharacters = ")]},;";

        [Import]
        public IEditorService EditorService { get; set; }

        [Import(AllowDefault = true)]
        public ISettingsService SettingsProvider { get; set; }

        [Import]
        public ISelectionContextService SelectionContextService { get; set; }

        public abstract string LanguageName { get; }

        protected abstract VsFormatterLanguage FormatterLanguage { get; }

        public abstract bool IsTypingAssistanceEnabled();

        /// <summary>
        /// Only these seven keys have handlers in GetKeyHandler; any other key goes straight to the
        /// host.
        /// </summary>
        public virtual bool ShouldHandle(char enteredKey)
        {
            return enteredKey != '\0' && "\"'(){};".IndexOf(enteredKey) >= 0;
        }

        public virtual Func<bool> GetKeyHandler(char enteredKey)
        {
            switch (enteredKey)
            {
                case '"':
                    return this.HandleDoubleQuoteHit;
                case '\'':
                    return this.HandleSingleQuoteHit;
                case '(':
                    return this.HandleLeftParanthesisHit;
                case ')':
                    return this.HandleRightParanthesisHit;
                case '{':
                    return this.HandleLeftBraceHit;
                case '}':
                    return this.HandleRightBraceHit;
                case ';':
                    return this.HandleSemicolonHit;
                default:
                    return null;
            }
        }

        /// <summary>
        /// With the caret inside (), "" or {}, removes the closing one; the host's own backspace
        /// then removes the opening one.
        /// </summary>
        public virtual bool HandleBackspaceHit(CodeSpan selection)
        {
            // Only a bare caret qualifies; when text is selected, the key is left to the host.
            if (selection.StartLine != selection.EndLine || selection.StartColumn != selection.EndColumn)
            {
                return false;
            }

            var file = this.EditorService.GetCurrentFile();
            var content = this.EditorService.GetEditorFileContent(file, CodeSpan.None) ?? string.Empty;
            // ToOffset counts only \n line breaks. At offset 0 there is nothing before the caret,
            // and at the end of the text there is nothing after it, so both cases are left to the
            // host.
            int offset = ToOffset(content, selection.StartLine, selection.StartColumn);
            if (offset < 1 || offset >= content.Length)
            {
                return false;
            }

            var pair = content.Substring(offset - 1, 2);
            if (pair == "()" || pair == "\"\"" || pair == "{}")
            {
                this.Replace(file, content, offset, offset + 1, string.Empty);
                return true;
            }

            return false;
        }

        protected abstract bool ShouldMoveOpeningBraceOnNewLine(TokenManager manager, int openingBraceIndex);

        protected abstract TokenManager CreateTokenManagerForFile(FilePath file, string content);

        protected abstract bool ShouldFormatOnClosingBrace();

        protected abstract bool ShouldFormatOnSemicolon();

        /// <summary>A quote typed before the token at the index gets its closing pair unless that token is a string or a comment.</summary>
        protected virtual bool ShouldAddDoubleQuote(TokenManager manager, int tokenIndex)
        {
            // GetTokenIndexAt may return Count at the end of the text. IsStringOrComment is false
            // there, so the pair is added.
            return !manager.IsStringOrComment(tokenIndex);
        }

        protected bool HandleDoubleQuoteHit()
        {
            return this.AddQuotePair('"');
        }

        protected bool HandleSingleQuoteHit()
        {
            return this.AddQuotePair('\'');
        }

        protected bool HandleLeftParanthesisHit()
        {
            Caret caret;
            if (!this.TryGetCaret(out caret) || caret.Manager.IsInStringOrComment(caret.Offset) || !IsFollowedByRoom(caret))
            {
                return false;
            }

            // Any selected text is replaced by the pair, and the caret is placed between the
            // parentheses. With no room after the caret, such as before a word, the host types a
            // lone (.
            this.Replace(caret.File, caret.Content, caret.Offset, caret.End, "()");
            this.MoveCaret(caret.File, caret.Offset + 1);
            return true;
        }

        protected bool HandleRightParanthesisHit()
        {
            return this.TypeOver(')');
        }

        /// <summary>
        /// Adds the closing brace when there is room after the caret and moves the opening one to
        /// a new line, at the indentation of its line, when the style asks for it.
        /// </summary>
        protected bool HandleLeftBraceHit()
        {
            Caret caret;
            if (!this.TryGetCaret(out caret) || caret.Manager.IsInStringOrComment(caret.Offset))
            {
                return false;
            }

            // This is the text as it will look after the key, so the subclass's brace rule sees
            // the new brace as a token at the caret offset.
            var typed = caret.Content.Substring(0, caret.Offset) + "{" + caret.Content.Substring(caret.End);
            var manager = this.CreateTokenManagerForFile(caret.File, typed);
            // This finds the start of the caret's line. At offset 0 the search examines character
            // 0 itself, and a leading \n would give 1, which is past the caret, so that case is
            // reset to 0.
            int lineStart = caret.Content.LastIndexOf('\n', Math.Max(0, caret.Offset - 1)) + 1;
            if (caret.Offset == 0)
            {
                lineStart = 0;
            }

            var before = caret.Content.Substring(lineStart, caret.Offset - lineStart);
            // The brace moves only when something other than whitespace comes before it on its
            // line; on a blank line it stays where it is.
            bool move = before.Trim().Length > 0 && this.ShouldMoveOpeningBraceOnNewLine(manager, manager.GetTokenIndexAt(caret.Offset));

            int start = caret.Offset;
            var text = "{";
            if (move)
            {
                // Moving the brace removes the whitespace before the caret but keeps the line's
                // indentation. For example, with the line "    if (x) " and the caret at its end,
                // start is lineStart + 10 and text is "\n    {", or uses \r\n if the file contains
                // any CRLF.
                start = lineStart + before.TrimEnd().Length;
                var indentation = before.Substring(0, before.Length - before.TrimStart().Length);
                text = (caret.Content.Contains("\r\n") ? "\r\n" : "\n") + indentation + text;
            }

            // This is measured before the closing brace is appended, so the caret ends up between
            // the braces.
            int caretAfter = start + text.Length;
            if (IsFollowedByRoom(caret))
            {
                text += "}";
            }

            this.Replace(caret.File, caret.Content, start, caret.End, text);
            this.MoveCaret(caret.File, caretAfter);
            return true;
        }

        /// <summary>Types over a closing brace after the caret; when the settings say so, types it and formats its block.</summary>
        protected bool HandleRightBraceHit()
        {
            Caret caret;
            if (!this.TryGetCaret(out caret) || caret.Manager.IsInStringOrComment(caret.Offset))
            {
                return false;
            }

            // Type-over happens only with a bare caret directly before an existing }, and in that
            // case the text is left unchanged.
            bool typeOver = caret.Offset == caret.End && caret.Offset < caret.Content.Length && caret.Content[caret.Offset] == '}';
            bool format = this.ShouldFormatOnClosingBrace();
            if (!typeOver && !format)
            {
                return false;
            }

            var content = caret.Content;
            if (!typeOver)
            {
                content = this.Replace(caret.File, content, caret.Offset, caret.End, "}");
            }

            this.MoveCaret(caret.File, caret.Offset + 1);
            if (format)
            {
                var manager = this.CreateTokenManagerForFile(caret.File, content);
                // The caret offset now points at the } itself, so its matching { is found in the
                // new text. If there is no match, formatting starts on the caret's own line.
                int opening = manager.GetMatchingOpeningBraceTokenIndex(manager.GetTokenIndexAt(caret.Offset));
                int from = opening < 0 ? caret.Offset : manager.GetTokenStart(opening);
                var start = ToLocation(content, from);
                var end = ToLocation(content, caret.Offset + 1);
                // Formats from column 0 of the opening brace's line to just past the closing
                // brace.
                this.EditorService.FormatRegion(caret.File, new CodeSpan(start.StartLine, 0, end.StartLine, end.StartColumn), this.FormatterLanguage);
            }

            return true;
        }

        /// <summary>When the settings say so, types the semicolon and formats its line.</summary>
        protected bool HandleSemicolonHit()
        {
            Caret caret;
            // When formatting on semicolons is off, the host types the semicolon itself; unlike ),
            // a semicolon is never typed over.
            if (!this.ShouldFormatOnSemicolon() || !this.TryGetCaret(out caret) || caret.Manager.IsInStringOrComment(caret.Offset))
            {
                return false;
            }

            var content = this.Replace(caret.File, caret.Content, caret.Offset, caret.End, ";");
            this.MoveCaret(caret.File, caret.Offset + 1);
            var end = ToLocation(content, caret.Offset + 1);
            this.EditorService.FormatRegion(caret.File, new CodeSpan(end.StartLine, 0, end.StartLine, end.StartColumn), this.FormatterLanguage);
            return true;
        }

        private bool AddQuotePair(char quote)
        {
            Caret caret;
            if (!this.TryGetCaret(out caret) || caret.Manager.IsInStringOrComment(caret.Offset) || !IsFollowedByRoom(caret)
                || !this.ShouldAddDoubleQuote(caret.Manager, caret.Manager.GetTokenIndexAt(caret.Offset)))
            {
                return false;
            }

            // For example, typing " before ) inserts "" with the caret between them, while typing
            // it before a word leaves a single quote to the host.
            this.Replace(caret.File, caret.Content, caret.Offset, caret.End, new string(quote, 2));
            this.MoveCaret(caret.File, caret.Offset + 1);
            return true;
        }

        private bool TypeOver(char closing)
        {
            Caret caret;
            // Instead of inserting the character, the caret moves over it. This happens only with
            // no selection, when the character at the caret is the same one and is not inside a
            // string or comment.
            if (!this.TryGetCaret(out caret) || caret.Offset != caret.End || caret.Offset >= caret.Content.Length
                || caret.Content[caret.Offset] != closing || caret.Manager.IsInStringOrComment(caret.Offset))
            {
                return false;
            }

            this.MoveCaret(caret.File, caret.Offset + 1);
            return true;
        }

        private static bool IsFollowedByRoom(Caret caret)
        {
            // Room means the end of the text, whitespace, or one of ) ] } , ; directly after the
            // selection.
            return caret.End >= caret.Content.Length || char.IsWhiteSpace(caret.Content[caret.End]) || ClosingCharacters.IndexOf(caret.Content[caret.End]) >= 0;
        }

        /// <summary>The editor's file, text and selection, and the tokens of the text.</summary>
        private bool TryGetCaret(out Caret caret)
        {
            caret = new Caret();
            var selection = this.SelectionContextService.GetCurrentSelection();
            FilePath file;
            CodeSpan span;
            int offset, length;
            if (selection == null || !selection.IsEditorSelection(out file, out span, out offset, out length))
            {
                return false;
            }

            var content = this.EditorService.GetEditorFileContent(file, CodeSpan.None);
            // A selection that runs past the text, or a file whose text cannot be read, also
            // declines the key. The whole text is re-tokenized on every key press.
            if (content == null || offset < 0 || offset + length > content.Length)
            {
                return false;
            }

            caret = new Caret { File = file, Content = content, Offset = offset, End = offset + length, Manager = this.CreateTokenManagerForFile(file, content) };
            return true;
        }

        /// <summary>Replaces the range of the text in the editor; returns the new text.</summary>
        private string Replace(FilePath file, string content, int start, int end, string text)
        {
            // Both ends are located in the old text before the editor changes it. The new text is
            // rebuilt locally, so callers do not need to read the editor again.
            var startLocation = ToLocation(content, start);
            var endLocation = ToLocation(content, end);
            this.EditorService.ReplaceTextRegion(file, new CodeSpan(startLocation.StartLine, startLocation.StartColumn, endLocation.StartLine, endLocation.StartColumn), text);
            return content.Substring(0, start) + text + content.Substring(end);
        }

        private void MoveCaret(FilePath file, int offset)
        {
            // With no open view, the text is still changed but the caret stays where it was.
            var view = this.EditorService.GetOpenTextView(file);
            if (view != null)
            {
                view.Selection.Select(new SnapshotSpan(view.TextSnapshot, offset, 0), false);
            }
        }

        private static CodeSpan ToLocation(string content, int offset)
        {
            // Line and column are zero-based, and a \r before \n counts toward the line it ends.
            // For example, in "ab\ncd" at offset 4, the \n is at 2, so lineStart is 3, the line is
            // 1 and the column is 1.
            int lineStart = offset == 0 ? 0 : content.LastIndexOf('\n', offset - 1) + 1;
            int line = 0;
            for (int i = 0; i < lineStart; i++)
            {
                if (content[i] == '\n')
                {
                    line++;
                }
            }

            return new CodeSpan(line, offset - lineStart, line, offset - lineStart);
        }

        private static int ToOffset(string content, int line, int column)
        {
            int offset = 0;
            for (int i = 0; i < line && offset >= 0; i++)
            {
                offset = content.IndexOf('\n', offset);
                offset = offset < 0 ? -1 : offset + 1;
            }

            return offset < 0 ? -1 : offset + column;
        }

        /// <summary>
        /// Offset is where the selection starts and End is where it ends; the two are equal for a
        /// bare caret. Manager holds the tokens of Content.
        /// </summary>
        private struct Caret
        {
            public FilePath File;
            public string Content;
            public int Offset;
            public int End;
            public TokenManager Manager;
        }
    }
}
