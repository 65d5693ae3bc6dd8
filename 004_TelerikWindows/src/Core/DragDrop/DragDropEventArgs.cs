using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// A drag over a drop target: the WPF drag event relayed as one of <see cref="DragDropManager"/>'s routed events.
    /// </summary>
    public class DragEventArgs : RadRoutedEventArgs
    {
        private readonly System.Windows.DragEventArgs inner;

        internal DragEventArgs(RoutedEvent routedEvent, object source, System.Windows.DragEventArgs inner)
            : base(routedEvent, source)
        {
            this.inner = inner;
        }

        public object Data
        {
            get { return this.inner.Data; }
        }

        public DragDropEffects AllowedEffects
        {
            get { return this.inner.AllowedEffects; }
        }

        public DragDropEffects Effects
        {
            get { return this.inner.Effects; }
            set { this.inner.Effects = value; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return this.inner.GetPosition(relativeTo);
        }
    }

    /// <summary>
    /// Raised on the drag source before a drag starts; a handler gives the data and the visual, or cancels.
    /// </summary>
    public class DragInitializeEventArgs : RadRoutedEventArgs
    {
        internal DragInitializeEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            this.AllowedEffects = DragDropEffects.All;
        }

        public object Data { get; set; }

        public DragDropEffects AllowedEffects { get; set; }

        public object DragVisual { get; set; }

        public Point DragVisualOffset { get; set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Raised on the drag source when its drag has ended.
    /// </summary>
    public class DragDropCompletedEventArgs : RadRoutedEventArgs
    {
        internal DragDropCompletedEventArgs(RoutedEvent routedEvent, object source, object data, DragDropEffects effects)
            : base(routedEvent, source)
        {
            this.Data = data;
            this.Effects = effects;
        }

        public object Data { get; private set; }

        public DragDropEffects Effects { get; private set; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    /// <summary>
    /// The default look of a dragged item.
    /// </summary>
    public class DragVisual : ContentControl
    {
        public DragVisual()
        {
            Telerik.Windows.Controls.StyleManager.SetDefaultStyleKey(this, typeof(DragVisual));
            this.IsHitTestVisible = false;
        }
    }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// Gives the visual of a dragged item.
    /// </summary>
    public class DefaultDragVisualProvider
    {
        internal virtual DragVisual GetDragVisual()
        {
            return new DragVisual();
        }
    }
}
