using System;
using System.Windows;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// What the grid's cell editing asks of an editor control.
    /// </summary>
    public interface IGridViewEditor
    {
        void FocusEditor();

        void MoveCaretToEnd();

        void SelectAll();

        void SetCaretToPoint(Point point);

        void SetText(string text);
    }

    /// <summary>
    /// Names the <see cref="IGridViewEditor"/> type that drives a control as a grid cell editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class GridViewEditorProviderAttribute : Attribute
    {
        public GridViewEditorProviderAttribute(Type editorType)
        {
            this.EditorType = editorType;
        }

        public Type EditorType { get; private set; }
    }
}
