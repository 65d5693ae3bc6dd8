/*
 * Holds the size variants of a ribbon group, each pairing a RibbonGroupVariant with a non-negative
 * priority, in a collection bound to one RadRibbonGroup. Variants added to the collection get
 * their Group set to that group, and variants removed or cleared get it reset to null. Inserting a
 * variant not flagged IsDefault first evicts every default one, so default variants remain only
 * until a non-default variant is added. Clearing, or adding or removing a non-default variant,
 * invalidates the group's measure. Changing Priority or Variant on an attached variant calls the
 * group's UpdateMeasurement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The GroupVariantCollection class.
    /// </summary>
    public class GroupVariantCollection : System.Collections.ObjectModel.Collection<GroupVariant>
    {
        /// <summary>
        /// The owning group; it is assigned to each inserted variant and is measured again after
        /// changes.
        /// </summary>
        private readonly RadRibbonGroup group;

        internal GroupVariantCollection(RadRibbonGroup group)
        {
            this.group = group;
        }
        
        /// <summary>
        /// Removes all elements from the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </summary>
        protected override void ClearItems()
        {
            // Detaches every variant before the base clears the list; the group is invalidated
            // even when the collection was already empty.
            foreach (var item in this)
            {
                item.Group = null;
            }
            base.ClearItems();
            this.OnVariantUpdated();
        }

        /// <summary>
        /// Defaults are removed through the overridden RemoveItem, and index shifts left for each
        /// one removed before it. Example: with [D0, D1] and a non-default insert at 2, D0 goes at
        /// 0 (index becomes 1), then D1 at 0 (index becomes 0), so the new item lands at 0.
        /// Inserting a default variant neither evicts anything nor invalidates the group.
        /// </summary>
        protected override void InsertItem(int index, GroupVariant item)
        {
            if (!item.IsDefault)
            {
                foreach (var v in this.Where(v => v.IsDefault).ToArray())
                {
                    int i = this.IndexOf(v);
                    this.RemoveItem(i);
                    if (index > i)
                    {
                        index--;
                    }
                }
            }
            base.InsertItem(index, item);
            item.Group = this.group;
            if (!item.IsDefault)
            {
                this.OnVariantUpdated();
            }
        }

        /// <summary>
        /// Clears Group before removal; only non-default removals invalidate the group, so evicting
        /// defaults during an insert adds no measure pass of its own.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            GroupVariant item = this[index];
            item.Group = null;
            base.RemoveItem(index);
            if (!item.IsDefault)
            {
                this.OnVariantUpdated();
            }
        }

        private void OnVariantUpdated()
        {
            this.group.InvalidateMeasure();
        }
    }

    public class GroupVariant : DependencyObject
    {
        public static readonly DependencyProperty PriorityProperty = DependencyProperty.Register(
            "Priority",
            typeof(int),
            typeof(GroupVariant),
            new PropertyMetadata(0, OnPriorityChanged));

        public static readonly DependencyProperty VariantProperty = DependencyProperty.Register(
            "Variant",
            typeof(RibbonGroupVariant),
            typeof(GroupVariant),
            new PropertyMetadata(RibbonGroupVariant.Large, OnVariantChanged));

        private RadRibbonGroup group;

        public GroupVariant()
        {
        }

        public GroupVariant(RibbonGroupVariant variant, int priority)
            : this(null, variant, priority)
        {
        }

        /// <summary>
        /// Group is assigned before Variant and Priority, so when a group is passed, those setters
        /// notify it whenever the values differ from the defaults (Large and 0).
        /// </summary>
        public GroupVariant(RadRibbonGroup group, RibbonGroupVariant variant, int priority)
        {
            this.Group = group;
            this.Variant = variant;
            this.Priority = priority;
        }
        
        public RadRibbonGroup Group
        {
            get
            {
                return this.group;
            }
            internal set
            {
                this.group = value;
            }
        }

        public int Priority
        {
            get
            {
                return (int)this.GetValue(PriorityProperty);
            }
            set
            {
                this.SetValue(PriorityProperty, value);
            }
        }

        public RibbonGroupVariant Variant
        {
            get
            {
                return (RibbonGroupVariant)this.GetValue(VariantProperty);
            }
            set
            {
                this.SetValue(VariantProperty, value);
            }
        }

        /// <summary>
        /// Marks a variant that the collection drops as soon as a non-default one is inserted.
        /// </summary>
        internal bool IsDefault { get; set; }

        private static void OnPriorityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GroupVariant variant = d as GroupVariant;
            int priority = (int)e.NewValue;
            // Negative priorities are rejected with ArgumentOutOfRangeException; otherwise an
            // attached group recomputes its measurement.
            if (priority < 0)
            {
                throw new ArgumentOutOfRangeException("e", "Value must be non-negative!");
            }
            if (variant.Group != null)
            {
                variant.Group.UpdateMeasurement();
            }
        }

        private static void OnVariantChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GroupVariant variant = d as GroupVariant;
            if (variant.Group != null)
            {
                variant.Group.UpdateMeasurement();
            }
        }
    }
}
