/*
 * Holds a fixed table of mask-token rules and finds a rule by its token character and token type
 * together. Character rules check a typed character with a char predicate and list their allowed
 * characters in a fixed order. Case rules accept any character and change the case of text. The
 * first and last helpers read the two ends of a matched rule's ValidChars string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.MaskedInput.Tokens.Modifier;

namespace Telerik.Windows.Controls.MaskedInput.Tokens
{
    /// <summary>
    /// Finds the rule of a mask token: 'd' a digit, 'l' a letter, 'a' a letter or digit
    /// (AlphaNumeric); '&gt;' upper case, '&lt;' lower case (Modifier).
    /// </summary>
    internal static class TokenLocator
    {
        private const string Digits = "0123456789";
        private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// A lookup must match both token and type, so a character rule and a case rule could share
        /// a token character. If more than one rule matches, the one listed first wins.
        /// </summary>
        private static readonly List<ITokenValidationRule> Rules = new List<ITokenValidationRule>
        {
            new CharacterTokenRule('d', Digits, char.IsDigit),
            new CharacterTokenRule('l', Letters, char.IsLetter),
            new CharacterTokenRule('a', Digits + Letters, char.IsLetterOrDigit),
            new CaseTokenRule('>', true),
            new CaseTokenRule('<', false),
        };

        /// <summary>
        /// The rule of that token and type, or null.
        /// </summary>
        public static ITokenValidationRule GetTokenRule(char token, TokenTypes type)
        {
            return Rules.FirstOrDefault(r => r.Token == token && r.Type == type);
        }

        public static char GetFirstAllowedCharForTokenRule(char token, TokenTypes type)
        {
            // Throws if no rule matches, because the lookup returns null, or if ValidChars is
            // empty, as it is for both case rules. For example, 'd' gives '0', and 'a' also gives
            // '0' because Digits come before Letters.
            return GetTokenRule(token, type).ValidChars.First();
        }

        public static char GetLastAllowedCharForTokenRule(char token, TokenTypes type)
        {
            // For example, 'd' gives '9', while 'l' and 'a' both give 'Z'.
            return GetTokenRule(token, type).ValidChars.Last();
        }

        private sealed class CharacterTokenRule : ITokenValidationRule
        {
            private readonly Func<char, bool> isValid;

            public CharacterTokenRule(char token, string validChars, Func<char, bool> isValid)
            {
                this.Token = token;
                this.ValidChars = validChars;
                this.isValid = isValid;
            }

            public char Token { get; private set; }

            public TokenTypes Type { get { return TokenTypes.AlphaNumeric; } }

            public string ValidChars { get; private set; }

            public bool IsRequired { get { return false; } }

            /// <summary>
            /// The check uses the predicate, not ValidChars. So char.IsDigit or char.IsLetter can
            /// accept characters outside that ASCII string, such as accented letters.
            /// </summary>
            public bool IsValid(char character)
            {
                return this.isValid(character);
            }
        }

        private sealed class CaseTokenRule : IModifierTokenValidationRule
        {
            private readonly bool upper;

            public CaseTokenRule(char token, bool upper)
            {
                this.Token = token;
                this.upper = upper;
            }

            public char Token { get; private set; }

            public TokenTypes Type { get { return TokenTypes.Modifier; } }

            public string ValidChars { get { return string.Empty; } }

            public bool IsRequired { get { return false; } }

            public bool IsValid(char character)
            {
                return true;
            }

            public string ApplyFormatTo(string textToFormat)
            {
                // ToUpper and ToLower use the current culture.
                return this.upper ? textToFormat.ToUpper() : textToFormat.ToLower();
            }
        }
    }
}
