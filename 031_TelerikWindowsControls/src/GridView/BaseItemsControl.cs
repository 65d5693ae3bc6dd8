/*
 * Keeps a DataItemCollection that it creates itself and feeds from the ItemsSource property. A
 * change of ItemsSource reaches the collection through the virtual OnItemsSourceChanged, and each
 * CollectionChanged of the collection is passed to the virtual OnItemsChanged. Alternation count
 * changes and container creation, preparation and clearing are likewise left to overrides, which
 * here do nothing or return a plain ContentControl. Derived controls supply the generator and set
 * the attached alternation index on their containers.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// An items control over a <see cref="DataItemCollection"/> whose containers are made by a
    /// generator of its own (the grid's virtualizing panel asks it for them).
    /// </summary>
    public abstract class BaseItemsControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// The static callback hands the old and new values to the instance virtual; the default
        /// null means a new control starts with no source.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(BaseItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Defaults to 0; the callback unboxes both values as int and passes them to
        /// OnAlternationCountChanged.
        /// </summary>
        public static readonly DependencyProperty AlternationCountProperty =
            DependencyProperty.Register("AlternationCount", typeof(int), typeof(BaseItemsControl), new PropertyMetadata(0, OnAlternationCountPropertyChanged));

        /// <summary>
        /// Attached to containers with a default of 0; only derived controls can write it, through
        /// the protected setter, while anyone can read it.
        /// </summary>
        public static readonly DependencyProperty AlternationIndexProperty =
            DependencyProperty.RegisterAttached("AlternationIndex", typeof(int), typeof(BaseItemsControl), new PropertyMetadata(0));

        private readonly DataItemCollection items;

        protected BaseItemsControl()
        {
            // Created once in a readonly field, so the subscription below lasts for the control's
            // life and Items always returns this instance.
            this.items = new DataItemCollection();
            ((INotifyCollectionChanged)this.items).CollectionChanged += (s, e) => this.OnItemsChanged(e);
        }

        /// <summary>
        /// Separate from dependency property changes: raised only through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public DataItemCollection Items
        {
            get { return this.items; }
        }

        public object ItemsSource
        {
            get { return this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public int AlternationCount
        {
            get { return (int)this.GetValue(AlternationCountProperty); }
            set { this.SetValue(AlternationCountProperty, value); }
        }

        /// <summary>
        /// The generator that maps items to containers.
        /// </summary>
        public abstract IContainerGenerator ItemContainerGenerator { get; }

        public static int GetAlternationIndex(DependencyObject element)
        {
            return (int)element.GetValue(AlternationIndexProperty);
        }

        protected static void SetAlternationIndex(DependencyObject element, int value)
        {
            element.SetValue(AlternationIndexProperty, value);
        }

        protected virtual DependencyObject GetContainerForItemOverride(object item)
        {
            return new ContentControl();
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        protected virtual void OnAlternationCountChanged(int oldAlternationCount, int newAlternationCount)
        {
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// A source that is not an IEnumerable reaches the collection as null, as does clearing
        /// ItemsSource.
        /// </summary>
        protected virtual void OnItemsSourceChanged(object oldValue, object newValue)
        {
            this.Items.SetItemsSource(newValue as IEnumerable);
        }

        /// <summary>
        /// A null container gives null rather than failing.
        /// </summary>
        internal virtual object GetItemAssotiatedWithContainer(RadRowItem container)
        {
            return container != null ? container.Item : null;
        }

        /// <summary>
        /// Creates the selection handlers the control needs.
        /// </summary>
        protected virtual void InitializeSelection()
        {
        }

        /// <summary>
        /// Moves the control to the visual states of its current values.
        /// </summary>
        protected internal virtual void ChangeVisualState(bool useTransitions)
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first keeps an unsubscribe between the check and the call from
            // leaving a null delegate to invoke.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseItemsControl)d).OnItemsSourceChanged(e.OldValue, e.NewValue);
        }

        private static void OnAlternationCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseItemsControl)d).OnAlternationCountChanged((int)e.OldValue, (int)e.NewValue);
        }
    }
}
