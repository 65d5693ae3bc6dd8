/*
 * Provides the shared set of stock cursors that diagram tools show, such as the path and pencil
 * drawing tools. The static constructor loads every cursor once from `.cur` files embedded as
 * manifest resources in this assembly, on first access to any member. Each property has a public
 * setter, so a cursor can be replaced globally. Tools copy a cursor in their own constructors, so
 * a replacement only reaches tool instances created after it is made.
 */
using System.Reflection;
using System.Windows.Input;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Contains basic stock cursors that are used in the RadDiagram control.
    /// </summary>
    public static class DiagramCursors
    {
        static DiagramCursors()
        {
            // The resource names below must match the embedded manifest names exactly, including
            // the namespace prefix and the `Cursors` folder; `GetManifestResourceStream` returns
            // null when a name does not match.
            Assembly assembly = typeof(DiagramCursors).Assembly;

            Panning = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.HandCursor.cur"));
            Pointer = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.MouseCursor.cur"));
            Connection = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.ConnectionToolCursor.cur"));
            Dragging = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.MoveCursor.cur"));
            SizeNESW = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.ResizeCursorNESW.cur"));
            SizeNWSE = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.ResizeCursor_NWSE.cur"));
            RectSelection = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.SelectionCursor.cur"));
            Rotation = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.RotationCursor.cur"));
            Beam = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.TextCursor.cur"));
            Pencil = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.PencilCursor.cur"));
            Path = new Cursor(assembly.GetManifestResourceStream(@"Telerik.Windows.Diagrams.Core.Cursors.PathCursor.cur"));
        }

        public static Cursor Pointer { get; set; }

        public static Cursor Connection { get; set; }

        public static Cursor Panning { get; set; }

        public static Cursor Dragging { get; set; }

        public static Cursor RectSelection { get; set; }

        public static Cursor SizeNESW { get; set; }

        public static Cursor SizeNWSE { get; set; }

        public static Cursor Rotation { get; set; }

        public static Cursor Beam { get; set; }

        public static Cursor Pencil { get; set; }

        public static Cursor Path { get; set; }
    }
}
