/*
 * Event argument types for the diagram's routed events: one carries a before-and-after pair of
 * points for a position change, the other carries edited content and a flag that decides whether
 * the edit is committed. Both derive from RadRoutedEventArgs, and the values are set once through
 * the constructors.
 */
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Provides data for <see cref="RadDiagram.PositionChanged"/>.
    /// </summary>
    public class PositionChangedRoutedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Both positions default to (0, 0) when only the routed event is supplied.
        /// </summary>
        public PositionChangedRoutedEventArgs(RoutedEvent routedEvent) : this(routedEvent, new Point(0, 0), new Point(0, 0))
        {
        }

        public PositionChangedRoutedEventArgs(RoutedEvent routedEvent, Point oldPosition, Point newPosition)
            : base(routedEvent)
        {
            this.OldPosition = oldPosition;
            this.NewPosition = newPosition;
        }

        /// <summary>
        /// Gets the old position.
        /// </summary>
        /// <value>The old scroll position.</value>
        public Point OldPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new position.
        /// </summary>
        /// <value>The new scroll position.</value>
        public Point NewPosition
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Carries the content produced by an edit and whether that edit should be kept.
    /// </summary>
    public class RadRoutedEditEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Without an explicit value, commitChanges is true, so the edit is committed unless a
        /// handler changes it.
        /// </summary>
        public RadRoutedEditEventArgs(RoutedEvent routedEvent, object source, object editedContent, bool commitChanges = true)
            : base(routedEvent, source)
        {
            this.EditedContent = editedContent;
            this.CommitChanges = commitChanges;
        }

        public object EditedContent { get; private set; }

        /// <summary>
        /// This setter is public, unlike EditedContent's, so an event handler can flip the flag to
        /// discard the edit.
        /// </summary>
        public bool CommitChanges { get; set; }
    }
}
