using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Automation peer of a clock item.
    /// </summary>
    public class RadClockItemAutomationPeer : ItemAutomationPeer, ISelectionItemProvider, IInvokeProvider, IGridItemProvider
    {
        /// <summary>
        /// Items are reported to UI Automation as a grid four columns wide; Row and Column are
        /// computed from this value.
        /// </summary>
        const int ColumnCount = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadClockItemAutomationPeer"/> class.
        /// </summary>
        public RadClockItemAutomationPeer(object owner, ItemsControlAutomationPeer itemsControl) 
            : base(owner, itemsControl)
        { 
        }

        #region IGridItemPattern

        /// <summary>
        /// Gets whether the item is the selected time.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // The item must be a TimeSpan for this comparison to match; any other item type
                // gives null and is never counted as selected.
                return (RadClockOwner.SelectedTime == this.Item as TimeSpan?);
            }
        }

        /// <summary>
        /// Gets the provider of the selection container.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                return this.ProviderFromPeer(this.ItemsControlAutomationPeer);
            }
        }

        /// <summary>
        /// Gets the column of the item.
        /// </summary>
        public int Column
        {
            get 
            {
                // The column is the index modulo 4. For example, index 9 gives column 1 and row 2.
                return this.Index % ColumnCount;
            }
        }

        /// <summary>
        /// Gets the column span of the item.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the row of the item.
        /// </summary>
        public int Row
        {
            get 
            {
                return this.Index / ColumnCount;
            }
        }

        /// <summary>
        /// Gets the row span of the item.
        /// </summary>
        public int RowSpan
        {
            get 
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the provider of the containing grid.
        /// </summary>
        public IRawElementProviderSimple ContainingGrid
        {
            get
            {
                // The grid provider is the clock peer itself, which is the parent of this item
                // peer.
                return this.ProviderFromPeer(this.RadClockAutomationPeer);
            }
        }
        #endregion

        private Telerik.Windows.Automation.Peers.RadClockAutomationPeer RadClockAutomationPeer
        {
            get
            {
                // Assumes the parent peer is the newer RadClockAutomationPeer; any other parent
                // makes the cast throw.
                return (Telerik.Windows.Automation.Peers.RadClockAutomationPeer)this.GetParent();
            }
        }

        private TimeSpan RadClockItemOwner
        {
            get
            {
                // Throws if the item is not a TimeSpan.
                return (TimeSpan)this.Item;
            }
        }

        private RadClock RadClockOwner
        {
            get
            {
                return (RadClock)this.RadClockAutomationPeer.Owner;
            }
        }

        private int Index
        {
            get
            {
                // Uses the TimeSpan value to look the item up, so a duplicate time returns the
                // index of the first match. A missing item returns -1, which gives row 0 and
                // column -1.
                return this.RadClockOwner.Items.IndexOf(RadClockItemOwner);
            }
        }

        #region Overrides
        /// <summary>
        /// Gets the control pattern for the specified pattern interface.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // One object serves as the provider for all three patterns.
            if (patternInterface == PatternInterface.SelectionItem || patternInterface == PatternInterface.GridItem || patternInterface == PatternInterface.Invoke)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }
        #endregion

        #region SelectionItemProvider

        /// <summary>
        /// Adds the item to the selection.
        /// </summary>
        public void AddToSelection()
        {
            // ContainerFromItem returns null when no container has been generated, so a null entry
            // can end up in the array.
            this.RadClockOwner.SelectionHelper.SelectItems(new RadClockItem[] { (RadClockItem)this.RadClockOwner.ItemContainerGenerator.ContainerFromItem(this.Item) });
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        public void RemoveFromSelection()
        {
            // Clears the whole selection, not just this item.
            this.RadClockOwner.SelectionHelper.ClearSelection();
        }

        /// <summary>
        /// Selects the item.
        /// </summary>
        public void Select()
        {
            this.RadClockOwner.SelectionHelper.SelectItems(new RadClockItem[] { (RadClockItem)this.RadClockOwner.ItemContainerGenerator.ContainerFromItem(this.Item) });
        }
        #endregion

        #region InvokeProvider
        void IInvokeProvider.Invoke()
        {
            // Invoking an item selects it, the same as Select.
            this.RadClockOwner.SelectionHelper.SelectItems(new RadClockItem[] { (RadClockItem)this.RadClockOwner.ItemContainerGenerator.ContainerFromItem(this.Item) });
        }
        #endregion

        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        protected override string GetNameCore()
        {
            string name = base.GetNameCore();

            if (string.IsNullOrEmpty(name))
            {
                name = "Rad Clock Item";
            }

            return name;
        }

        /// <summary>
        /// Gets the automation control type.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        protected override string GetClassNameCore()
        {
            return "RadClockItem";
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        protected override string GetLocalizedControlTypeCore()
        {
            return "time item";
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer of a clock item.
    /// </summary>
    public class RadClockItemAutomationPeer : Telerik.Windows.Controls.RadClockItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadClockItemAutomationPeer"/> class.
        /// </summary>
        public RadClockItemAutomationPeer(object owner, System.Windows.Automation.Peers.ItemsControlAutomationPeer itemsControl)
            : base(owner, itemsControl)
        {
        }
    }
}
