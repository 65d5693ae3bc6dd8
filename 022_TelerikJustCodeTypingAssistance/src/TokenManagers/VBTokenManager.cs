/*
 * Splits Visual Basic source into a flat token list as soon as the object is built, in one
 * left-to-right pass that chooses a scanner from the current character. Words get no keyword
 * kinds: every word is an identifier, and each operator character is its own punctuation token.
 */
using System;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.TypingAssistance.TokenManagers
{
    /// <summary>
    /// The tokens of a Visual Basic text: words, numbers, strings (a doubled quote stands for a
    /// quote), comments (from ' or the word REM in any case to the line's end) and punctuation.
    /// </summary>
    public class VBTokenManager : TokenManager
    {
        public VBTokenManager(FilePath file, string content)
            : base(file, content)
        {
            this.Tokenize();
        }

        private void Tokenize()
        {
            var text = this.Content;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'')
                {
                    i = this.ScanLineComment(i);
                }
                else if (c == '"')
                {
                    // Strings have no backslash escapes and no line breaks. A doubled "" continues
                    // the string, and a string with no closing quote ends unclosed at the end of
                    // its line.
                    i = this.ScanString(i, false, false);
                }
                else if (char.IsDigit(c))
                {
                    int end = this.ScanWord(i, ".");
                    this.AddToken(NumberKind, i, end);
                    i = end;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int end = this.ScanWord(i, "_");
                    // ScanWord reads the whole word first, so REM starts a comment only as a word
                    // on its own. REMARK stays an identifier, and the comment token begins at the
                    // R.
                    if (string.Equals(text.Substring(i, end - i), "REM", StringComparison.OrdinalIgnoreCase))
                    {
                        i = this.ScanLineComment(i);
                        continue;
                    }

                    this.AddToken(IdentifierKind, i, end);
                    i = end;
                }
                else
                {
                    this.AddToken(Punctuation(c), i, i + 1);
                    i++;
                }
            }
        }
    }
}
