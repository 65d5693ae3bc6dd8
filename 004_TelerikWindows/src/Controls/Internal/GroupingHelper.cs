/*
 * Maps the index of a data item to the index of a child in the items panel. When grouping is on,
 * the result is the position of the GroupItem whose group contains the item; otherwise the index
 * is returned unchanged. Both delegates are called on every access, so the panel and grouping
 * state are never cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls.Internal
{
    internal class GroupingHelper
    {
        private Func<bool> getIsGrouping;
        private Func<Panel> getItemsPanel;

        public GroupingHelper(IList dataItems, Func<bool> getIsGrouping, Func<Panel> getItemsPanel)
        {
            this.getItemsPanel = getItemsPanel;
            this.getIsGrouping = getIsGrouping;

            this.DataItems = dataItems;
        }

        public IList DataItems { get; private set; }

        public IEnumerable Children
        {
            get
            {
                var panel = this.getItemsPanel();
                if (panel == null)
                {
                    // When no panel exists yet, an empty array lets callers enumerate without a
                    // null check.
                    return new object[0];
                }

                return panel.Children;
            }
        }

        public bool IsGrouping
        {
            get { return this.getIsGrouping(); }
        }

        public int CalculateChildrenIndex(int itemIndex)
        {
            if (this.IsGrouping)
            {
                // Only GroupItem children are counted, so the loop index is a position among
                // groups. For example, an item in the third group returns 2.
                List<GroupItem> generatedGroupItems = this.Children.OfType<GroupItem>().ToList();
                // itemIndex must be a valid index into DataItems.
                object dataItem = this.DataItems[itemIndex];

                for (int i = 0; i < generatedGroupItems.Count; i++)
                {
                    CollectionViewGroup cvg = generatedGroupItems[i].Content as CollectionViewGroup;

                    // The first group containing the item wins.
                    if (cvg != null && cvg.Items.Contains(dataItem))
                    {
                        return i;
                    }
                }

                // If no generated group contains the item, the raw index is the fallback.
                return itemIndex;
            }

            return itemIndex;
        }
    }
}
