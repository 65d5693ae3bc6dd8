/*
 * Provides VB.NET typing assistance and is exported through MEF as an ITypingAssistant with late
 * creation. It reacts only to the double quote, parentheses and braces, and routes each to a
 * handler inherited from TypingAssistantBase. Braces are never moved onto a new line and
 * formatting on semicolon is off. Enabling assistance and formatting on a closing brace come from
 * the VB switches in TypingAssistanceSettings.
 */
using System;
using System.ComponentModel.Composition;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Services;
using Telerik.JustCode.TypingAssistance.TokenManagers;

namespace Telerik.JustCode.TypingAssistance
{
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    [Export(typeof(ITypingAssistant))]
    public class VBTypingAssistant : TypingAssistantBase
    {
        public override string LanguageName
        {
            get { return "VB.NET"; }
        }

        protected override VsFormatterLanguage FormatterLanguage
        {
            get { return VsFormatterLanguage.VB; }
        }

        /// <summary>
        /// Accepts the same five characters that GetKeyHandler maps, so each accepted key gets a
        /// handler.
        /// </summary>
        public override bool ShouldHandle(char enteredKey)
        {
            switch (enteredKey)
            {
                case '"':
                case '(':
                case ')':
                case '{':
                case '}':
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps each accepted key to an inherited handler as a Func&lt;bool&gt;; any other key gets
        /// null.
        /// </summary>
        public override Func<bool> GetKeyHandler(char enteredKey)
        {
            switch (enteredKey)
            {
                case '(':
                    return HandleLeftParanthesisHit;
                case ')':
                    return HandleRightParanthesisHit;
                case '\"':
                    return HandleDoubleQuoteHit;
                case '{':
                    return HandleLeftBraceHit;
                case '}':
                    return HandleRightBraceHit;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Always false: VB braces stay on the current line, with no construct classification or
        /// settings lookup.
        /// </summary>
        protected override bool ShouldMoveOpeningBraceOnNewLine(TokenManager manager, int openingBraceIndex)
        {
            return false;
        }

        protected override TokenManager CreateTokenManagerForFile(FilePath file, string content)
        {
            return new VBTokenManager(file, content);
        }

        /// <summary>
        /// A provider that is not set yet counts as assistance turned off.
        /// </summary>
        public override bool IsTypingAssistanceEnabled()
        {
            if (this.SettingsProvider == null)
            {
                return false;
            }

            return this.SettingsProvider.Get<TypingAssistanceSettings>().VbUseTypingAssistance;
        }

        protected override bool ShouldFormatOnClosingBrace()
        {
            return this.SettingsProvider.Get<TypingAssistanceSettings>().VbFormatOnClosingBrace;
        }

        /// <summary>
        /// Always false and reads no setting, since VB statements do not end with semicolons.
        /// </summary>
        protected override bool ShouldFormatOnSemicolon()
        {
            return false;
        }
    }
}
