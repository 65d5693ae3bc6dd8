using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.CodeNavigation
{
    /// <summary>Computes the expanded selection for the files it accepts (ExpandSelectionCommand takes the first).</summary>
    public interface IExpandSelectionComponent
    {
        bool CanExecute(FileModel fileModel);

        CodeSpan ExpandSelection(FileModel fileModel, CodeSpan selection, int offset, int length);
    }
}
