using System;
using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.TypingAssistance.TokenManagers
{
    /// <summary>
    /// The tokens of a file's text, in order: a kind and a range each. Kinds are numbers; a
    /// punctuation character is its own kind, and each language names its keywords' kinds.
    /// </summary>
    public abstract class TokenManager
    {
        protected const int IdentifierKind = 1;
        protected const int NumberKind = 2;
        protected const int StringKind = 3;
        protected const int CommentKind = 4;
        protected const int OperatorKind = 5;
        protected const int KeywordKindBase = 100;
        protected const int PunctuationKindBase = 1000;

        private readonly List<Token> tokens = new List<Token>();

        protected TokenManager(FilePath file, string content)
        {
            this.File = file;
            this.Content = content ?? string.Empty;
        }

        public FilePath File { get; private set; }

        public string Content { get; private set; }

        public int Count
        {
            get { return this.tokens.Count; }
        }

        public bool Exists(int index)
        {
            return index >= 0 && index < this.tokens.Count;
        }

        public int GetTokenAt(int index)
        {
            return this.tokens[index].Kind;
        }

        public int GetTokenStart(int index)
        {
            return this.tokens[index].Start;
        }

        public bool IsSemicolon(int index)
        {
            return this.Exists(index) && this.tokens[index].Kind == Punctuation(';');
        }

        public bool IsStringOrComment(int index)
        {
            return this.Exists(index) && (this.tokens[index].Kind == StringKind || this.tokens[index].Kind == CommentKind);
        }

        /// <summary>
        /// The token that holds the offset or is the first after it; a line comment or an
        /// unclosed string also holds the offset at its end. Count when there is none.
        /// </summary>
        public int GetTokenIndexAt(int offset)
        {
            for (int i = 0; i < this.tokens.Count; i++)
            {
                var token = this.tokens[i];
                if (token.End > offset || (token.IsOpen && token.Start < offset && token.End == offset))
                {
                    return i;
                }
            }

            return this.tokens.Count;
        }

        /// <summary>True when the offset lies inside a string or a comment, not at its start.</summary>
        public bool IsInStringOrComment(int offset)
        {
            int index = this.GetTokenIndexAt(offset);
            return this.IsStringOrComment(index) && this.tokens[index].Start < offset;
        }

        /// <summary>The index of the opening parenthesis of the closing one at the index; -1 when it has none.</summary>
        public int GetMatchingOpeningParanthesisTokenIndex(int closingIndex)
        {
            return this.GetMatchingOpeningTokenIndex(closingIndex, '(', ')');
        }

        /// <summary>The index of the opening brace of the closing one at the index; -1 when it has none.</summary>
        public int GetMatchingOpeningBraceTokenIndex(int closingIndex)
        {
            return this.GetMatchingOpeningTokenIndex(closingIndex, '{', '}');
        }

        private int GetMatchingOpeningTokenIndex(int closingIndex, char opening, char closing)
        {
            int depth = 0;
            for (int i = Math.Min(closingIndex, this.tokens.Count - 1); i >= 0; i--)
            {
                if (this.tokens[i].Kind == Punctuation(closing))
                {
                    depth++;
                }
                else if (this.tokens[i].Kind == Punctuation(opening) && --depth == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        protected static int Punctuation(char c)
        {
            return PunctuationKindBase + c;
        }

        protected void AddToken(int kind, int start, int end, bool isOpen = false)
        {
            this.tokens.Add(new Token { Kind = kind, Start = start, End = end, IsOpen = isOpen });
        }

        /// <summary>Scans a string from its opening quote; escaped with a backslash or a doubled quote, unclosed at the line's end.</summary>
        protected int ScanString(int start, bool backslashEscapes, bool multiLine)
        {
            char quote = this.Content[start];
            int i = start + 1;
            while (i < this.Content.Length)
            {
                char c = this.Content[i];
                if (backslashEscapes && c == '\\')
                {
                    i += 2;
                    continue;
                }

                if (c == quote)
                {
                    if (!backslashEscapes && i + 1 < this.Content.Length && this.Content[i + 1] == quote)
                    {
                        i += 2;
                        continue;
                    }

                    this.AddToken(StringKind, start, i + 1);
                    return i + 1;
                }

                if (!multiLine && (c == '\n' || c == '\r'))
                {
                    break;
                }

                i++;
            }

            i = Math.Min(i, this.Content.Length);
            this.AddToken(StringKind, start, i, true);
            return i;
        }

        /// <summary>Scans to the end of the line as a comment.</summary>
        protected int ScanLineComment(int start)
        {
            int i = start;
            while (i < this.Content.Length && this.Content[i] != '\n' && this.Content[i] != '\r')
            {
                i++;
            }

            this.AddToken(CommentKind, start, i, true);
            return i;
        }

        /// <summary>Scans a word: letters, digits and the extra characters; returns its end.</summary>
        protected int ScanWord(int start, string extra)
        {
            int i = start;
            while (i < this.Content.Length && (char.IsLetterOrDigit(this.Content[i]) || extra.IndexOf(this.Content[i]) >= 0))
            {
                i++;
            }

            return i;
        }

        private struct Token
        {
            public int Kind;
            public int Start;
            public int End;
            public bool IsOpen;
        }
    }
}
