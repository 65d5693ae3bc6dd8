/*
 * Splits JavaScript source into a flat token list as soon as the object is built, so that typing
 * handlers can query tokens by index. Tokenize makes one pass over the text from left to right,
 * chooses a scanner from the current character and records each token through the base class's
 * AddToken. A keyword's kind is KeywordKindBase plus the word's position in Keywords. The named
 * properties return those kinds so callers can compare them with GetTokenAt, and
 * IsClosingParanthesisOfForeachStatement reads the finished list to recognise a for-in header.
 */
using System;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.TypingAssistance.TokenManagers
{
    /// <summary>
    /// The tokens of a JavaScript text: identifiers, keywords, numbers, strings (quotes and
    /// templates), comments, operators and punctuation. A slash is an operator, never a regular
    /// expression.
    /// </summary>
    public class JavaScriptTokenManager : TokenManager
    {
        /// <summary>
        /// Order matters here: a keyword's kind is its index in this array plus 100, so "for"
        /// (index 14) is 114 and "function" is 115. Inserting a word shifts the kind of every word
        /// after it.
        /// </summary>
        private static readonly string[] Keywords =
        {
            "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do",
            "else", "export", "extends", "finally", "for", "function", "if", "import", "in", "instanceof",
            "let", "new", "return", "super", "switch", "this", "throw", "try", "typeof", "var", "void",
            "while", "with", "yield"
        };

        /// <summary>
        /// Any run of these characters becomes one OperatorKind token, such as "===" or "+=".
        /// </summary>
        private const string OperatorCharacters = "=!<>&|+-*/%^~";

        public JavaScriptTokenManager(FilePath file, string content)
            : base(file, content)
        {
            // This runs after the base constructor has stored Content, so the token list is
            // complete once the object exists. A null or empty text gives no tokens.
            this.Tokenize();
        }

        public int IdentifierToken { get { return IdentifierKind; } }

        public int FunctionToken { get { return Keyword("function"); } }

        public int IfToken { get { return Keyword("if"); } }

        public int ForToken { get { return Keyword("for"); } }

        public int InToken { get { return Keyword("in"); } }

        public int WhileToken { get { return Keyword("while"); } }

        public int SwitchToken { get { return Keyword("switch"); } }

        public int CatchToken { get { return Keyword("catch"); } }

        public int WithToken { get { return Keyword("with"); } }

        public int DoToken { get { return Keyword("do"); } }

        public int TryToken { get { return Keyword("try"); } }

        public int FinallyToken { get { return Keyword("finally"); } }

        public int ColonToken { get { return Punctuation(':'); } }

        public int AssignToken { get { return Punctuation('='); } }

        public int ClosingParanthesisToken { get { return Punctuation(')'); } }

        /// <summary>True for the closing parenthesis of "for (… in …)": the word in at the top level, no semicolon there.</summary>
        public bool IsClosingParanthesisOfForeachStatement(int closingIndex)
        {
            // The opening parenthesis must have a token before it, and that token must be for. The
            // lookup returns -1 when no opening parenthesis matches, which the check below also
            // rejects.
            int opening = this.GetMatchingOpeningParanthesisTokenIndex(closingIndex);
            if (opening < 1 || this.GetTokenAt(opening - 1) != this.ForToken)
            {
                return false;
            }

            bool hasIn = false;
            // Depth tracks nesting inside the header, so a semicolon or in inside (), [] or {} is
            // ignored. For example, for (var k in obj) has in at depth 0 and no semicolon, so it
            // gives true; for (var i = 0; i < n; i++) meets a semicolon and gives false.
            int depth = 0;
            for (int i = opening + 1; i < closingIndex; i++)
            {
                int kind = this.GetTokenAt(i);
                if (kind == Punctuation('(') || kind == Punctuation('[') || kind == Punctuation('{'))
                {
                    depth++;
                }
                else if (kind == Punctuation(')') || kind == Punctuation(']') || kind == Punctuation('}'))
                {
                    depth--;
                }
                else if (depth == 0 && kind == Punctuation(';'))
                {
                    return false;
                }
                else if (depth == 0 && kind == this.InToken)
                {
                    hasIn = true;
                }
            }

            return hasIn;
        }

        private static int Keyword(string word)
        {
            return KeywordKindBase + Array.IndexOf(Keywords, word);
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
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    // A line comment runs to the end of its line and is marked open, so an offset
                    // exactly at its end still counts as inside it.
                    i = this.ScanLineComment(i);
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    this.AddToken(CommentKind, i, end < 0 ? text.Length : end + 2, end < 0);
                    i = end < 0 ? text.Length : end + 2;
                }
                else if (c == '"' || c == '\'' || c == '`')
                {
                    // All three quote kinds allow backslash escapes. Only a backtick template may
                    // span line breaks; the other quotes end unclosed at the end of the line.
                    i = this.ScanString(i, true, c == '`');
                }
                else if (char.IsDigit(c))
                {
                    // ScanWord accepts letters and digits plus the dot, so 1.5 or 0xFF is a single
                    // number token.
                    int end = this.ScanWord(i, ".");
                    this.AddToken(NumberKind, i, end);
                    i = end;
                }
                else if (char.IsLetter(c) || c == '_' || c == '$')
                {
                    int end = this.ScanWord(i, "_$");
                    int keyword = Array.IndexOf(Keywords, text.Substring(i, end - i));
                    this.AddToken(keyword < 0 ? IdentifierKind : KeywordKindBase + keyword, i, end);
                    i = end;
                }
                else if (OperatorCharacters.IndexOf(c) >= 0)
                {
                    int end = i + 1;
                    while (end < text.Length && OperatorCharacters.IndexOf(text[end]) >= 0 && !(text[end] == '/' && end + 1 < text.Length && (text[end + 1] == '/' || text[end + 1] == '*')))
                    {
                        end++;
                    }

                    // A lone = gets the punctuation kind that AssignToken returns, while == or =>
                    // gets OperatorKind.
                    this.AddToken(end == i + 1 && c == '=' ? Punctuation('=') : OperatorKind, i, end);
                    i = end;
                }
                else
                {
                    // Any other character, such as a bracket, comma, dot, semicolon or question
                    // mark, becomes a one-character token whose kind is that character.
                    this.AddToken(Punctuation(c), i, i + 1);
                    i++;
                }
            }
        }
    }
}
