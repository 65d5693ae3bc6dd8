using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Wraps a data item and reads values from it by property path; a property change of the data
    /// item at a registered path is reported as a change of the registered property.
    /// </summary>
    public abstract class DataItemBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, string> registrations = new Dictionary<string, string>();
        private object dataItem;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the wrapped data item.
        /// </summary>
        public object DataItem
        {
            get
            {
                return this.dataItem;
            }

            set
            {
                if (object.Equals(this.dataItem, value))
                {
                    return;
                }

                var old = this.dataItem as INotifyPropertyChanged;
                if (old != null)
                {
                    old.PropertyChanged -= this.OnDataItemPropertyChanged;
                }

                this.dataItem = value;
                var current = value as INotifyPropertyChanged;
                if (current != null)
                {
                    current.PropertyChanged += this.OnDataItemPropertyChanged;
                }

                foreach (string name in this.registrations.Values.ToList())
                {
                    this.OnPropertyChanged(name);
                }

                this.OnPropertyChanged("DataItem");
            }
        }

        /// <summary>
        /// Reads the data item's value at the property path (the data item itself for an empty path).
        /// </summary>
        protected object GetValue(string path)
        {
            return new ValueRetriever(path).GetValue(this.dataItem);
        }

        /// <summary>
        /// Moves the registration of <paramref name="propertyName"/> from the old path to the new
        /// one, and reports the property as changed.
        /// </summary>
        protected void UpdatePropertyRegistration(string oldPath, string newPath, string propertyName)
        {
            if (!string.IsNullOrEmpty(oldPath))
            {
                this.registrations.Remove(oldPath);
            }

            if (!string.IsNullOrEmpty(newPath))
            {
                this.registrations[newPath] = propertyName;
            }

            this.OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>; a subclass may react first.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var registration in this.registrations.ToList())
            {
                string path = registration.Key;
                if (string.IsNullOrEmpty(e.PropertyName) || path == e.PropertyName || path.StartsWith(e.PropertyName + ".", StringComparison.Ordinal))
                {
                    this.OnPropertyChanged(registration.Value);
                }
            }
        }
    }

    /// <summary>
    /// A view of a source collection in which every source item is wrapped in a <typeparamref name="T"/>;
    /// it follows the source's changes and reports the wrappers' property changes as ItemChanged.
    /// </summary>
    public class ObservableProjectedView<T> : ObservableItemCollection<T>, IDisposable where T : DataItemBase, new()
    {
        private readonly IEnumerable source;

        public ObservableProjectedView(IEnumerable source)
        {
            this.source = source;
            var notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += this.OnSourceCollectionChanged;
            }

            this.Reload();
        }

        public void Dispose()
        {
            var notifying = this.source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged -= this.OnSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Called for every wrapper before it joins the view.
        /// </summary>
        protected virtual void OnItemAdded(T addedItem)
        {
        }

        private T Wrap(object item)
        {
            var wrapper = new T();
            wrapper.DataItem = item;
            this.OnItemAdded(wrapper);
            return wrapper;
        }

        private void Reload()
        {
            this.SuspendNotifications();
            try
            {
                this.Clear();
                if (this.source != null)
                {
                    foreach (object item in this.source)
                    {
                        this.Add(this.Wrap(item));
                    }
                }
            }
            finally
            {
                this.ResumeNotifications();
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.Insert(Math.Min(this.Count, e.NewStartingIndex < 0 ? this.Count : e.NewStartingIndex + i), this.Wrap(e.NewItems[i]));
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        T wrapper = this.FirstOrDefault(w => object.Equals(w.DataItem, item));
                        if (wrapper != null)
                        {
                            this.Remove(wrapper);
                        }
                    }

                    break;
                default:
                    this.Reload();
                    break;
            }
        }
    }
}
