/*
 * Layers named drag events on top of WPF's own drag and drop. It registers six bubbling routed
 * events and three attached properties. Its static constructor installs class handlers that relay
 * each WPF drag event once, as the matching event here, raised on the original source. Setting
 * AllowDrag or AllowCapturedDrag to true attaches a DragInitializer, which later calls DoDragDrop.
 * DoDragDrop keeps the running DragOperation in a static property for the whole blocking WPF call,
 * so relayed drag-overs can move the visual; it then clears that state and raises
 * DragDropCompleted on the source.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Drag and drop over WPF's <see cref="System.Windows.DragDrop"/>: an element with <c>AllowDrag</c>
    /// starts a drag when pressed and moved, its <see cref="DragInitializeEvent"/> gives the data and
    /// the visual, and the WPF drag events reach the targets as this class's routed events.
    /// </summary>
    public static class DragDropManager
    {
        /// <summary>
        /// Register uses RoutingStrategy.Bubble for all six events. Their handler types differ,
        /// which is why Add and Remove take a plain Delegate.
        /// </summary>
        public static readonly RoutedEvent DragInitializeEvent = Register<DragInitializeEventHandler>("DragInitialize");
        public static readonly RoutedEvent DragEnterEvent = Register<DragEventHandler>("DragEnter");
        public static readonly RoutedEvent DragOverEvent = Register<DragEventHandler>("DragOver");
        public static readonly RoutedEvent DragLeaveEvent = Register<DragEventHandler>("DragLeave");
        public static readonly RoutedEvent DropEvent = Register<DragEventHandler>("Drop");
        public static readonly RoutedEvent DragDropCompletedEvent = Register<DragDropCompletedEventHandler>("DragDropCompleted");

        /// <summary>
        /// This property and AllowCapturedDrag share OnAllowDragChanged, so turning either one on
        /// attaches the same kind of initializer.
        /// </summary>
        public static readonly DependencyProperty AllowDragProperty =
            DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false, OnAllowDragChanged));

        public static readonly DependencyProperty AllowCapturedDragProperty =
            DependencyProperty.RegisterAttached("AllowCapturedDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false, OnAllowDragChanged));

        /// <summary>
        /// Holds the element's initializer; OnAllowDragChanged checks it so an element never gets a
        /// second one.
        /// </summary>
        public static readonly DependencyProperty DragInitializerProperty =
            DependencyProperty.RegisterAttached("DragInitializer", typeof(DragInitializer), typeof(DragDropManager), new PropertyMetadata(null));

        /// <summary>
        /// The WPF drag event last relayed: a bubbling WPF event reaches every element up the tree,
        /// and is relayed once, from the first (its original source).
        /// </summary>
        [ThreadStatic]
        private static System.Windows.DragEventArgs lastRelayed;

        /// <summary>
        /// A static constructor runs before the first use of any static member, so the relays exist
        /// from then on; WPF drag events raised earlier are not relayed.
        /// </summary>
        static DragDropManager()
        {
            // Only ever set to true here.
            IsFullTrust = true;
            Relay(System.Windows.DragDrop.DragEnterEvent, DragEnterEvent);
            Relay(System.Windows.DragDrop.DragOverEvent, DragOverEvent);
            Relay(System.Windows.DragDrop.DragLeaveEvent, DragLeaveEvent);
            Relay(System.Windows.DragDrop.DropEvent, DropEvent);
        }

        /// <summary>
        /// Gets the drag in progress, or null.
        /// </summary>
        public static DragOperation DragOperation { get; private set; }

        /// <summary>
        /// True only while DoDragDrop is running, from setting DragOperation until its finally
        /// block clears it.
        /// </summary>
        public static bool IsDragInProgress
        {
            get { return DragOperation != null; }
        }

        /// <summary>
        /// Gets or sets whether the drag in progress was started by touch.
        /// </summary>
        public static bool IsInTouchDrag { get; set; }

        /// <summary>
        /// Gets whether the touch indicator may be shown in a top-level popup (always so on the desktop).
        /// </summary>
        public static bool IsFullTrust { get; private set; }

        public static bool GetAllowDrag(DependencyObject obj) { return (bool)obj.GetValue(AllowDragProperty); }

        public static void SetAllowDrag(DependencyObject obj, bool value) { obj.SetValue(AllowDragProperty, value); }

        public static bool GetAllowCapturedDrag(DependencyObject obj) { return (bool)obj.GetValue(AllowCapturedDragProperty); }

        public static void SetAllowCapturedDrag(DependencyObject obj, bool value) { obj.SetValue(AllowCapturedDragProperty, value); }

        public static DragInitializer GetDragInitializer(DependencyObject obj) { return (DragInitializer)obj.GetValue(DragInitializerProperty); }

        public static void SetDragInitializer(DependencyObject obj, DragInitializer value) { obj.SetValue(DragInitializerProperty, value); }

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler, bool handledEventsToo = false) { Add(element, DragInitializeEvent, handler, handledEventsToo); }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler) { Remove(element, DragInitializeEvent, handler); }

        public static void AddDragEnterHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false) { Add(element, DragEnterEvent, handler, handledEventsToo); }

        public static void RemoveDragEnterHandler(DependencyObject element, DragEventHandler handler) { Remove(element, DragEnterEvent, handler); }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false) { Add(element, DragOverEvent, handler, handledEventsToo); }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler) { Remove(element, DragOverEvent, handler); }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false) { Add(element, DragLeaveEvent, handler, handledEventsToo); }

        public static void RemoveDragLeaveHandler(DependencyObject element, DragEventHandler handler) { Remove(element, DragLeaveEvent, handler); }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo = false) { Add(element, DropEvent, handler, handledEventsToo); }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler) { Remove(element, DropEvent, handler); }

        public static void AddDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler, bool handledEventsToo = false) { Add(element, DragDropCompletedEvent, handler, handledEventsToo); }

        public static void RemoveDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler) { Remove(element, DragDropCompletedEvent, handler); }

        /// <summary>
        /// Drags <paramref name="data"/> from <paramref name="source"/> with WPF's drag and drop, shows
        /// <paramref name="dragVisual"/> under the pointer (moved by <paramref name="dragVisualOffset"/>)
        /// and raises <see cref="DragDropCompletedEvent"/> on the source when the drag ends.
        /// </summary>
        public static void DoDragDrop(DependencyObject source, object data, DragDropEffects allowedEffects, DragDropKeyStates initialKeyState, object dragVisual, Point relativeStartPoint, Point dragVisualOffset)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // A call made while a drag runs returns at once and raises no DragDropCompleted for
            // that call.
            if (IsDragInProgress)
            {
                return;
            }

            // A ContentElement source becomes null here, so its drag shows no visual;
            // DragOperation then has no adorner and every call on it does nothing.
            var operation = new DragOperation(source as UIElement, dragVisual, dragVisualOffset);
            DragOperation = operation;
            DragDropEffects effects = DragDropEffects.None;
            try
            {
                operation.Show();
                // WPF's DoDragDrop does not accept null data, so an empty string is sent instead.
                // DragDropCompleted still reports the original data, which may be null.
                effects = System.Windows.DragDrop.DoDragDrop(source, data ?? string.Empty, allowedEffects);
            }
            finally
            {
                // Runs even if the WPF call throws, so the visual is removed and IsDragInProgress
                // becomes false again; after an exception, however, DragDropCompleted is not
                // raised.
                operation.Close();
                DragOperation = null;
                IsInTouchDrag = false;
            }

            // Effects is what the WPF call returned, None when the drop was refused or cancelled.
            var completed = new DragDropCompletedEventArgs(DragDropCompletedEvent, source, data, effects);
            RaiseOn(source, completed);
        }

        /// <summary>
        /// Raises the event on a UIElement or a ContentElement; any other DependencyObject is
        /// skipped without an error. Add and Remove follow the same rule.
        /// </summary>
        internal static void RaiseOn(DependencyObject element, RoutedEventArgs args)
        {
            var input = element as UIElement;
            if (input != null)
            {
                input.RaiseEvent(args);
                return;
            }

            var content = element as ContentElement;
            if (content != null)
            {
                content.RaiseEvent(args);
            }
        }

        private static RoutedEvent Register<THandler>(string name)
        {
            // Every event is registered under its own name with DragDropManager as owner, so each
            // name must appear only once.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(THandler), typeof(DragDropManager));
        }

        private static void Add(DependencyObject element, RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            var input = element as UIElement;
            if (input != null)
            {
                input.AddHandler(routedEvent, handler, handledEventsToo);
            }
            else if (element is ContentElement)
            {
                ((ContentElement)element).AddHandler(routedEvent, handler, handledEventsToo);
            }
        }

        private static void Remove(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            var input = element as UIElement;
            if (input != null)
            {
                input.RemoveHandler(routedEvent, handler);
            }
            else if (element is ContentElement)
            {
                ((ContentElement)element).RemoveHandler(routedEvent, handler);
            }
        }

        /// <summary>
        /// Relays one WPF drag event as ownEvent. The handler is a class handler with
        /// handledEventsToo set, so it runs on every element of the WPF route, even after the event
        /// is handled. lastRelayed keeps it to one relay per event: if a Drop lands on a TextBlock
        /// inside a Border inside a Grid, the handler runs three times with the same e. Only the
        /// first run, at the TextBlock, raises this class's Drop, which then bubbles to the Border
        /// and the Grid by itself.
        /// </summary>
        private static void Relay(RoutedEvent wpfEvent, RoutedEvent ownEvent)
        {
            System.Windows.DragEventHandler handler = (sender, e) =>
            {
                if (ReferenceEquals(lastRelayed, e))
                {
                    return;
                }

                lastRelayed = e;
                // Falls back to sender when OriginalSource is not a DependencyObject.
                var target = e.OriginalSource as DependencyObject ?? sender as DependencyObject;
                // Only drag-over moves the visual, and it does so before any target handler runs.
                if (DragOperation != null && ownEvent == DragOverEvent)
                {
                    DragOperation.MoveVisual(e);
                }

                var args = new DragEventArgs(ownEvent, target, e);
                // Handled is copied both ways. A WPF event that is already handled reaches only
                // listeners added with handledEventsToo. A handler here that sets Handled marks
                // the WPF event as handled too.
                args.Handled = e.Handled;
                RaiseOn(target, args);
                if (args.Handled)
                {
                    e.Handled = true;
                }
            };
            // Registered on both base classes so that targets of either kind are covered.
            EventManager.RegisterClassHandler(typeof(UIElement), wpfEvent, handler, true);
            EventManager.RegisterClassHandler(typeof(ContentElement), wpfEvent, handler, true);
        }

        /// <summary>
        /// Only acts when a UIElement's value turns true and the element has no initializer yet.
        /// Setting the value back to false leaves the initializer attached; from then on its
        /// CanDrag check stops new drags.
        /// </summary>
        private static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null || !(bool)e.NewValue || GetDragInitializer(element) != null)
            {
                return;
            }

            var initializer = new DragInitializer();
            SetDragInitializer(element, initializer);
            initializer.Initialize(element);
            // The same initializer is passed to TouchDraggableElement.RegisterTouch, next to the
            // mouse hooks set up in Initialize.
            TouchDraggableElement.RegisterTouch(element, initializer);
        }
    }
}
