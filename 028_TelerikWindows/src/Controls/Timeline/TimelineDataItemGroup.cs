using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// This class represents a group of items that can form another group.
    /// </summary>
    public class TimelineDataItemGroup : INotifyPropertyChanged
    {
        #region Constants
        internal const string DataGroupsPropertyName = "DataGroups";
        internal const string DataItemsPropertyName = "DataItems";
        internal const string GroupKeyPropertyName = "GroupKey";
        #endregion

        #region Private fields
        private string groupKey;
        private IEnumerable<TimelineDataItem> dataItems;
        private List<GroupData> dataGroups;
        #endregion

        #region .ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineDataItemGroup"/> class.
        /// </summary>
        /// <param name="groupKey">Represents the group key.</param>
        public TimelineDataItemGroup(string groupKey)
        {
            // Set before the lists so the key notification fires first.
            this.GroupKey = groupKey;

            this.DataItems = new List<TimelineDataItem>();
            // Setting DataGroups also rebuilds DataItems through OnPropertyChanged, replacing the
            // empty list assigned just above.
            this.DataGroups = new List<GroupData>();
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the group key.
        /// </summary>
        public string GroupKey
        {
            get
            {
                return this.groupKey;
            }

            internal set
            {
                // Equal values raise no notification, which also stops repeated rebuilds of
                // DataItems.
                if (this.groupKey == value)
                {
                    return;
                }

                this.groupKey = value;
                this.OnPropertyChanged(GroupKeyPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the data items.
        /// </summary>
        public IEnumerable<TimelineDataItem> DataItems
        {
            get
            {
                return this.dataItems;
            }
            internal set
            {
                // Compared by reference; assigning the same instance raises nothing.
                if (this.dataItems == value)
                {
                    return;
                }

                this.dataItems = value;
                this.OnPropertyChanged(DataItemsPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the data groups.
        /// </summary>
        public List<GroupData> DataGroups
        {
            get
            {
                return this.dataGroups;
            }
            internal set
            {
                if (this.dataGroups == value)
                {
                    return;
                }

                this.dataGroups = value;
                this.OnPropertyChanged(DataGroupsPropertyName);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the PropertyChanged event for the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // DataItems is derived from the groups: a change to DataGroups replaces it with a
            // flattened, lazily evaluated sequence of every group's items, skipping groups whose
            // DataItems is null. E.g. groups holding 2, null and 3 items give a sequence of 5.
            // DataGroups must not be null when this runs.
            if (propertyName == DataGroupsPropertyName)
            {
                // The query is deferred, so later changes inside the groups show up on the next
                // enumeration without another notification.
                this.DataItems = this.DataGroups.Where(group => group.DataItems != null).SelectMany(group => group.DataItems);
            }

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
