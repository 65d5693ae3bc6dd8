using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    /// <summary>The light-bulb actions at the caret, for the quick-fix menu.</summary>
    public interface IQuickFixesService
    {
        SuggestedActionSet[] GetSuggestedActionSets();
    }

    /// <summary>The actions of the current view's session; null when there is none.</summary>
    public interface ISuggestedActionsService
    {
        SuggestedActionSet[] GetSuggestedActionSets(CancellationToken cancellationToken);
    }

    /// <summary>The IDE's suggested-action sources of a buffer in a view.</summary>
    public interface ISuggestedActionsSourceService
    {
        ISuggestedActionCategoryRegistryService SuggestedActionCategoryRegistryService { get; }

        IEnumerable<ISuggestedActionsSource> GetSuggestedActionsSources(ITextView textView, ITextBuffer textBuffer);
    }

    /// <summary>Keeps at most one suggested-actions session per view.</summary>
    public interface ISuggestedActionsSessionSerivce
    {
        Task<bool> TryCreateSession(ITextView textView, bool releaseCurrentSession, CancellationToken cancellationToken);

        ISuggestedActionsSession GetSession(ITextView textView);

        void ReleaseSession(ITextView textView);
    }

    /// <summary>Raises the caret moves of the views of the open files.</summary>
    public interface IActiveTextViewCaretPositionChangedProvider
    {
        event EventHandler<CaretPositionChangedEventArgs> ActiveTextViewCaretPositionChanged;

        void Initialize();
    }

    /// <summary>The suggested actions of the caret's line in a view.</summary>
    public interface ISuggestedActionsSession : IDisposable
    {
        event EventHandler Disposed;

        SuggestedActionSet[] GetSuggestedActionSets(CancellationToken cancellationToken);

        bool RepositionCaret(CaretPosition caretPosition);

        bool RepositionCaret(ITrackingPoint caretPoint);

        Task<bool> HasSuggestedActionsAsync(CancellationToken cancellationToken);
    }
}

namespace Telerik.JustCode.QuickFixesUI
{
    /// <summary>The visual-aid menu that the quick-fix groups fill.</summary>
    public class QuickFixesVisualAidMenu : DynamicMenu
    {
        private static readonly QuickFixesVisualAidMenu instance = new QuickFixesVisualAidMenu();

        private QuickFixesVisualAidMenu()
            : base("QuickFixesVisualAidMenu")
        {
        }

        public static QuickFixesVisualAidMenu Instance
        {
            get { return instance; }
        }
    }
}
