using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a named group of IGroupable items.
    /// It is useful for presenting a sub-graph of IShape and IConnection in one IGroupable.
    /// </summary>
    [DebuggerDisplay("Name:{Name}")]
    public class Group : IGroup, IGroupable, INotifyPropertyChanged
    {
        /// <summary>
        /// This collection is never replaced, so the subscription made in the constructor stays
        /// valid for the group's lifetime.
        /// </summary>
        private readonly ObservableCollection<IGroupable> items = new ObservableCollection<IGroupable>();
        private bool isSelected;
        private IGroup parentGroup;

        /// <summary>
        /// Occurs when the IsSelected property changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when one or more items are added or removed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ItemsChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the parent group is changed.
        /// </summary>
        public event EventHandler<PropertyEventArgs<IGroup>> ParentGroupChanged;

        public Group(string name)
        {
            this.Name = name;
            // Each item change is re-raised with the group as sender and the original args, so
            // listeners see the group rather than the inner collection.
            this.items.CollectionChanged += (s, e) =>
                                {
                                    if (this.ItemsChanged != null)
                                    {
                                        this.ItemsChanged(this, e);
                                    }
                                };
        }

        public IList<IGroupable> Items
        {
            get
            {
                return this.items;
            }
        }

        public IGroup ParentGroup
        {
            get
            {
                return this.parentGroup;
            }
            set
            {
                // The comparison is by reference. Reassigning the same parent raises nothing.
                if (this.parentGroup != value)
                {
                    IGroup oldParentGroup = this.parentGroup;
                    this.parentGroup = value;
                    // ParentGroupChanged fires first with the old and new parent, then
                    // PropertyChanged. The field is already updated when either runs.
                    if (this.ParentGroupChanged != null)
                    {
                        this.ParentGroupChanged(this, new PropertyEventArgs<IGroup>("ParentGroup", oldParentGroup, this.parentGroup));
                    }
                    this.OnPropertyChanged("ParentGroup");
                }
            }
        }

        /// <summary>
        /// Gets the name of the IGroup.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Events fire only on an actual change, with SelectionChanged first and
                // PropertyChanged second.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    if (this.SelectionChanged != null)
                    {
                        this.SelectionChanged(this, EventArgs.Empty);
                    }
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Overrides should call the base method, or PropertyChanged will not be raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
