/*
 * Declares an internal editor contract with text, insertion, spin handlers, Destroy, and a long
 * result.
 */
namespace Telerik.Windows.Controls.MaskedTextBox
{
    internal interface IDateTimeMaskItemEditorBase
    {
        string Text { get; }

        bool Destroy();

        bool HandleSpinDown();

        bool HandleSpinUp();

        bool Insert(string inserted);

        long RetrieveResults();
    }
}
