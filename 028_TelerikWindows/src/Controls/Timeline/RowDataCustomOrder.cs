/*
 * Tracks the free time intervals of one timeline row and decides whether a data item can be placed
 * in it. FreeSlots holds the gaps in order; an empty list means the row has no items yet. Placing
 * an item splits the gap that holds it. FitItem is the entry point, and FreeSlots changes only
 * when it returns true.
 */
namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class RowDataCustomOrder : RowDataBase
    {
        public RowDataCustomOrder(int rowIndex) : base(rowIndex)
        {
            this.FreeSlots = new List<RowSlot>();
        }

        internal IList<RowSlot> FreeSlots { get; set; }

        internal void BreakRow(TimelineDataItem dataItem)
        {
            List<RowSlot> slots = new List<RowSlot>();
            // The first item splits an empty row into a gap from DateTime.MinValue to its Start
            // and a gap from its End to DateTime.MaxValue.
            slots.Add(new RowSlot(DateTime.MinValue, dataItem.Start));
            slots.Add(new RowSlot(dataItem.End, DateTime.MaxValue));
            this.FreeSlots = slots;
        }

        internal void BreakSlot(int slotIndex, TimelineDataItem dataItem)
        {
            IList<RowSlot> slots = this.FreeSlots;
            RowSlot slot = slots[slotIndex];
            // Cuts the slot to end at the item's Start and inserts the remainder only when some is
            // left. Example: slot 10 to 50 with item 20 to 30 becomes 10 to 20 and 30 to 50, while
            // item 20 to 50 leaves only 10 to 20.
            slots[slotIndex] = new RowSlot(slot.StartDate, dataItem.Start);
            if (dataItem.End < slot.EndDate)
            {
                slots.Insert(slotIndex + 1, new RowSlot(dataItem.End, slot.EndDate));
            }
        }

        /// <summary>
        /// Tries to fit a data item in this row.
        /// </summary>
        /// <param name="dataItem">The data item to fit.</param>
        /// <returns>True if the item fits in this row, false otherwise.</returns>
        internal override bool FitItem(TimelineDataItem dataItem)
        {
            bool fitItem = true;
            IList<RowSlot> slots = this.FreeSlots;
            if (slots.Count > 0)
            {
                int startIndex = Array.BinarySearch(slots.ToArray(), dataItem.Start);
                int endIndex = Array.BinarySearch(slots.ToArray(), dataItem.End);
                // The item fits only when the binary searches place its Start and End in the same
                // slot; a negative index means no slot matched.
                fitItem = startIndex == endIndex && startIndex >= 0;

                if (fitItem)
                {
                    // An item that starts exactly at the slot's StartDate is rejected.
                    fitItem = dataItem.Start > slots[startIndex].StartDate;
                    if (fitItem)
                    {
                        this.BreakSlot(startIndex, dataItem);
                    }
                }
            }
            else
            {
                this.BreakRow(dataItem);
            }

            return fitItem;
        }
    }
}
