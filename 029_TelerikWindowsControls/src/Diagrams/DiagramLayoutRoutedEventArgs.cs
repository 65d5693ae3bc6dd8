/*
 * Copies the layout type, layout settings and old and new layout states from a core
 * DiagramLayoutEventArgs into routed event arguments, so routed-event handlers can read them.
 */
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Wrapper class for the <see cref="DiagramLayoutEventArgs"/> exposed as routed event.
    /// </summary>
    public sealed class DiagramLayoutRoutedEventArgs : Telerik.Windows.RadRoutedEventArgs
    {
        /// <summary>
        /// Reads args without a null check, so args must not be null. No routed event is passed to
        /// the base here, so the code that raises it must assign one.
        /// </summary>
        public DiagramLayoutRoutedEventArgs(DiagramLayoutEventArgs args)
        {
            this.OldState = args.OldState;
            this.NewState = args.NewState;
            this.LayoutSettings = args.LayoutSettings;
            this.LayoutType = args.LayoutType;
        }

        public LayoutType LayoutType { get; private set; }

        public object LayoutSettings { get; private set; }

        public DiagramLayoutState OldState { get; private set; }

        public DiagramLayoutState NewState { get; private set; }
    }
}
