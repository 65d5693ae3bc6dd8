/*
 * Provides JavaScript typing assistance and is exported through MEF as an ITypingAssistant with
 * late creation. It plugs into TypingAssistantBase by supplying a JavaScriptTokenManager for the
 * file, the JavaScript formatter language, and the JavaScript switches from
 * TypingAssistanceSettings. When the base asks whether an opening brace belongs on a new line, the
 * tokens before the brace are classified into a construct kind. That kind selects the matching
 * brace-position setting from JavaScriptCodeStyleSettings. Backspace and double-quote handling ask
 * the base first and only add JavaScript-specific cases when the base does not act.
 */
using System.ComponentModel.Composition;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.JavaScript;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Services;
using Telerik.JustCode.TypingAssistance.TokenManagers;

namespace Telerik.JustCode.TypingAssistance
{
    [Export(typeof(ITypingAssistant))]
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    public class JSTypingAssistant : TypingAssistantBase
    {
        /// <summary>
        /// Construct kinds that pick a brace-position setting; None means the tokens before the
        /// brace matched nothing, and it is treated like Function.
        /// </summary>
        private enum JSConstructType
        {
            None,
            Case,
            Catch,
            DoWhile,
            Finally,
            For,
            Foreach,
            Function,
            If,
            Literal,
            Switch,
            Try,
            With,
            While
        }

        public override string LanguageName
        {
            get { return "JavaScript"; }
        }

        protected override VsFormatterLanguage FormatterLanguage
        {
            get { return VsFormatterLanguage.JavaScript; }
        }

        protected override TokenManager CreateTokenManagerForFile(FilePath file, string content)
        {
            return new JavaScriptTokenManager(file, content);
        }

        /// <summary>
        /// Narrows the base decision: a false from the base is final, and a semicolon after the
        /// first token defers to the base's answer for the token before it.
        /// </summary>
        protected override bool ShouldAddDoubleQuote(TokenManager manager, int tokenIndex)
        {
            bool shouldAddDoubleQuote = base.ShouldAddDoubleQuote(manager, tokenIndex);
            if (!shouldAddDoubleQuote)
            {
                return false;
            }

            // Short-circuits: a non-semicolon token, or a semicolon at index 0, keeps the base's
            // true; otherwise the previous token decides, so a quote typed before a closing ';' is
            // judged by what precedes the ';'.
            return !manager.IsSemicolon(tokenIndex) || tokenIndex <= 0 || base.ShouldAddDoubleQuote(manager, tokenIndex - 1);
        }

        /// <summary>
        /// After the base declines, reads the two characters around the caret and the one after
        /// them; if the caret sits inside an empty single-quote pair, it removes the character
        /// right after the caret and reports the key as handled.
        /// </summary>
        public override bool HandleBackspaceHit(CodeSpan selection)
        {
            if (base.HandleBackspaceHit(selection))
            {
                return true;
            }

            var backspaceEditableContent = EditorService.GetEditorFileContent(EditorService.GetCurrentFile(), new CodeSpan(selection.StartLine, selection.StartColumn - 1, selection.StartLine, selection.StartColumn + 1));
            var nextEditableContent = EditorService.GetEditorFileContent(EditorService.GetCurrentFile(), new CodeSpan(selection.StartLine, selection.StartColumn + 1, selection.StartLine, selection.StartColumn + 2));
            // When another single quote follows the pair, nothing is removed and false is
            // returned, so the backspace gets the default behaviour.
            if (nextEditableContent != "'" && backspaceEditableContent == SingleQuotePair)
            {
                EditorService.ReplaceTextRegion(EditorService.GetCurrentFile(), new CodeSpan(selection.StartLine, selection.StartColumn, selection.StartLine, selection.StartColumn + 1), string.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the setting for the classified construct is NewLine or
        /// NewLineIndented; the manager is cast to JavaScriptTokenManager, which is the type
        /// CreateTokenManagerForFile produces.
        /// </summary>
        protected override bool ShouldMoveOpeningBraceOnNewLine(TokenManager manager, int openingBraceIndex)
        {
            var constructType = GetCurrentConstructType(manager as JavaScriptTokenManager, openingBraceIndex);

            var bracePosition = SettingsProvider.Get<JavaScriptCodeStyleSettings>().BracePositionSettings;
            switch (constructType)
            {
                case JSConstructType.Case:
                    return bracePosition.CaseLabelBracePosition.Value == BracePosition.NewLine || bracePosition.CaseLabelBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Catch:
                    return bracePosition.CatchClauseBracePosition.Value == BracePosition.NewLine || bracePosition.CatchClauseBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.DoWhile:
                    return bracePosition.DoWhileStatementBracePosition.Value == BracePosition.NewLine || bracePosition.DoWhileStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Finally:
                    return bracePosition.FinallyClauseBracePosition.Value == BracePosition.NewLine || bracePosition.FinallyClauseBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.For:
                    return bracePosition.ForStatementBracePosition.Value == BracePosition.NewLine || bracePosition.ForStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Foreach:
                    return bracePosition.ForeachStatementBracePosition.Value == BracePosition.NewLine || bracePosition.ForeachStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Function:
                    return bracePosition.FuntionBracePosition.Value == BracePosition.NewLine || bracePosition.FuntionBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.If:
                    return bracePosition.IfElseBracePosition.Value == BracePosition.NewLine || bracePosition.IfElseBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Literal:
                    return bracePosition.ObjectLiteralBracePosition.Value == BracePosition.NewLine || bracePosition.ObjectLiteralBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Switch:
                    return bracePosition.SwitchStatementBracePosition.Value == BracePosition.NewLine || bracePosition.SwitchStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.Try:
                    return bracePosition.TryStatementBracePosition.Value == BracePosition.NewLine || bracePosition.TryStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.While:
                    return bracePosition.WhileStatementBracePosition.Value == BracePosition.NewLine || bracePosition.WhileStatementBracePosition.Value == BracePosition.NewLineIndented;
                case JSConstructType.With:
                    return bracePosition.WithStatementBracePosition.Value == BracePosition.NewLine || bracePosition.WithStatementBracePosition.Value == BracePosition.NewLineIndented;
                // None, including a brace with no preceding token, uses the function brace
                // setting.
                default:
                    return bracePosition.FuntionBracePosition.Value == BracePosition.NewLine || bracePosition.FuntionBracePosition.Value == BracePosition.NewLineIndented;
            }
        }

        /// <summary>
        /// A provider that is not set yet counts as assistance turned off, so no settings lookup is
        /// attempted.
        /// </summary>
        public override bool IsTypingAssistanceEnabled()
        {
            if (this.SettingsProvider == null)
            {
                return false;
            }

            return this.SettingsProvider.Get<TypingAssistanceSettings>().JsUseTypingAssistance;
        }

        protected override bool ShouldFormatOnClosingBrace()
        {
            return this.SettingsProvider.Get<TypingAssistanceSettings>().JsFormatOnClosingBrace;
        }

        protected override bool ShouldFormatOnSemicolon()
        {
            return this.SettingsProvider.Get<TypingAssistanceSettings>().JsFormatOnSemicolon;
        }

        /// <summary>
        /// Looks only at the token before the brace. If it is ')', it jumps to the matching '(' and
        /// inspects the token before that, e.g. "if (a) {" gives ')' at index i-1, its matching
        /// '(', then 'if', so If. Any other preceding token is compared directly against ':', 'do',
        /// 'try', 'finally' and '='.
        /// </summary>
        private JSConstructType GetCurrentConstructType(JavaScriptTokenManager manager, int openingBraceIndex)
        {
            int precedingTokenIndex = openingBraceIndex - 1;
            if (manager.Exists(precedingTokenIndex))
            {
                int precedingToken = manager.GetTokenAt(precedingTokenIndex);

                if (precedingToken == manager.ClosingParanthesisToken)
                {
                    // The Exists check covers a '(' that is the first token, where the index
                    // before it is -1.
                    int tokenBeforeOpeningParanthesisIndex = manager.GetMatchingOpeningParanthesisTokenIndex(precedingTokenIndex) - 1;
                    if (manager.Exists(tokenBeforeOpeningParanthesisIndex))
                    {
                        int tokenBeforeOpeningParanthesis = manager.GetTokenAt(tokenBeforeOpeningParanthesisIndex);
                        // A call-like "name(...) {" and "function(...) {" both count as Function.
                        if (tokenBeforeOpeningParanthesis == manager.IdentifierToken || tokenBeforeOpeningParanthesis == manager.FunctionToken)
                        {
                            return JSConstructType.Function;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.IfToken)
                        {
                            return JSConstructType.If;
                        }

                        // Tested before the 'for' token check, so a header that the manager
                        // recognizes as foreach is not classified as For.
                        if (manager.IsClosingParanthesisOfForeachStatement(precedingTokenIndex))
                        {
                            return JSConstructType.Foreach;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.ForToken)
                        {
                            return JSConstructType.For;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.WhileToken)
                        {
                            return JSConstructType.While;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.SwitchToken)
                        {
                            return JSConstructType.Switch;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.CatchToken)
                        {
                            return JSConstructType.Catch;
                        }

                        if (tokenBeforeOpeningParanthesis == manager.WithToken)
                        {
                            return JSConstructType.With;
                        }
                    }
                }
                else
                {
                    // Any colon counts as Case, so "case 1: {" and also a property such as "a: {"
                    // take the case-label setting.
                    if (precedingToken == manager.ColonToken)
                    {
                        return JSConstructType.Case;
                    }

                    if (precedingToken == manager.DoToken)
                    {
                        return JSConstructType.DoWhile;
                    }

                    if (precedingToken == manager.TryToken)
                    {
                        return JSConstructType.Try;
                    }

                    if (precedingToken == manager.FinallyToken)
                    {
                        return JSConstructType.Finally;
                    }

                    // Only '=' marks an object literal, as in "var o = {"; a brace after '(', ','
                    // or 'return' falls through to None.
                    if (precedingToken == manager.AssignToken)
                    {
                        return JSConstructType.Literal;
                    }
                }
            }

            // Reached when there is no token before the brace or nothing matched, e.g. a ')' whose
            // '(' follows an unlisted token.
            return JSConstructType.None;
        }
    }
}
