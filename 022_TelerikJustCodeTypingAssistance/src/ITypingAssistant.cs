using System;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.TypingAssistance
{
    /// <summary>
    /// Helps typing in the editor of one language. The host asks it before it applies a key
    /// itself: a handler returns true when it took the key, so the host does not type it again.
    /// </summary>
    public interface ITypingAssistant
    {
        string LanguageName { get; }

        bool IsTypingAssistanceEnabled();

        bool ShouldHandle(char enteredKey);

        Func<bool> GetKeyHandler(char enteredKey);

        /// <summary>Runs before the host's own backspace, which still removes the character before the caret.</summary>
        bool HandleBackspaceHit(CodeSpan selection);
    }
}
