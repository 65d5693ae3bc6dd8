namespace Telerik.Windows.Automation.Peers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.Primitives;

    /// <summary>
    /// Represents the Automation Peer of the <see cref="RadAutoCompleteBox"/> control.
    /// </summary>
    public class RadAutoCompleteBoxAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider, IValueProvider
    {
        private IValueRetriever textRetriever;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadAutoCompleteBoxAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">Reference to the element handled by this automation peer.</param>
        public RadAutoCompleteBoxAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
            // The text path falls back to DisplayMemberPath when TextSearchPath is null or empty,
            // and is read once here, so a later change to either path is not seen by this peer.
            string textSearchPath = this.AutoCompleteOwner.TextSearchPath;

            if (string.IsNullOrEmpty(textSearchPath))
            {
                textSearchPath = this.AutoCompleteOwner.DisplayMemberPath;
            }

            this.textRetriever = new ValueRetriever(textSearchPath);
        }

        /// <summary>
        /// Gets a value indicating whether the UI Automation provider allows more than one child element to be selected concurrently.
        /// </summary>
        public bool CanSelectMultiple
        {
            get
            {
                // Multiple selection is reported for every mode except Single.
                bool result = false;

                if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Single)
                {
                    result = true;
                }

                return !result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the UI Automation provider requires at least one child element to be selected.
        /// </summary>
        public bool IsSelectionRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value of a control is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value of the control.
        /// </summary>
        /// <returns>
        /// The value of the control.
        /// </returns>
        public string Value
        {
            get
            {
                // Each selected item's text is followed by a comma, so two items "a" and "b" give
                // "a,b," and no selection gives an empty string.
                string resultString = string.Empty;

                foreach (var item in this.AutoCompleteOwner.SelectedItems)
                {
                    // A null value from the retriever throws here, because ToString is called on
                    // it directly.
                    var valueAsString = this.textRetriever.GetValue(item).ToString();
                    resultString += string.Format("{0},", valueAsString);
                }

                return resultString;
            }
        }

        /// <summary>
        /// Gets a reference to the <see cref="RadAutoCompleteBox"/> control associated with the automation peer.
        /// </summary>
        internal RadAutoCompleteBox AutoCompleteOwner
        {
            get
            {
                return (RadAutoCompleteBox)this.Owner;
            }
        }

        /// <summary>
        /// Returns the object that supports the specified control pattern using the given <see cref="PatternInterface"/> enumeration.
        /// </summary>
        /// <param name="patternInterface">The control pattern.</param>
        /// <returns>
        /// The current instance of the <see cref="RadAutoCompleteBoxAutomationPeer"/> class.
        /// </returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Selection ||
                patternInterface == PatternInterface.Value)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Retrieves a UI Automation provider for each child element that is selected.
        /// </summary>
        /// <returns>
        /// Returns an array of UI Automation providers.
        /// </returns>
        public IRawElementProviderSimple[] GetSelection()
        {
            var selectedItems = this.AutoCompleteOwner.SelectedItems;
            var result = new List<IRawElementProviderSimple>();

            foreach (var item in selectedItems)
            {
                // The container is matched by DataContext; an item with no realized container is
                // skipped.
                var container = this.GetContainerFromItem(item);
                if (container == null)
                {
                    continue;
                }

                var containerPeer = UIElementAutomationPeer.CreatePeerForElement(container);
                var providerSimple = this.ProviderFromPeer(containerPeer);
                result.Add(providerSimple);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Sets the value of the control.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public void SetValue(string value)
        {
            // Only the first item whose text equals the value exactly (ordinal, case-sensitive) is
            // selected; with no match nothing changes.
            foreach (var item in this.AutoCompleteOwner.ItemsSource)
            {
                var itemValue = this.textRetriever.GetValue(item);
                var valueAsString = itemValue != null ? itemValue.ToString() : null;

                if (valueAsString == value)
                {
                    this.AddToSelection(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the control type for the element that is associated with the UI Automation peer.
        /// </summary>
        /// <returns> The control type.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            return "RadAutoCompleteBox";
        }

        /// <summary>
        /// Returns the collection of child elements of the <see cref="RadAutoCompleteBox"/> that are represented by System.Windows.Automation.Peers.AutomationPeer elements.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="List{T}"/> of child elements.
        /// </returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> result = new List<AutomationPeer>();

            IEnumerable<RadAutoCompleteBoxItem> containers = this.AutoCompleteOwner.BoxesItemsControl.GetContainers<RadAutoCompleteBoxItem>();

            foreach (RadAutoCompleteBoxItem container in containers.Where(x => x != null))
            {
                var li = (RadAutoCompleteBoxItemAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(container);
                // The item peer is given the same TextSearchPath/DisplayMemberPath fallback as the
                // constructor, so its name comes from that property.
                li.TextSearchPath = string.IsNullOrEmpty(this.AutoCompleteOwner.TextSearchPath) ? this.AutoCompleteOwner.DisplayMemberPath : this.AutoCompleteOwner.TextSearchPath;
                
                if (li != null)
                {
                    result.Add(li);
                }
            }

            // The watermark text box is always listed after the token peers, and only when it
            // already has a peer.
            RadWatermarkTextBox watermark = this.AutoCompleteOwner.WatermarkTextBox;
            AutomationPeer automationPeerWatermark = UIElementAutomationPeer.FromElement(watermark);

            if (automationPeerWatermark != null)
            {
                result.Add(automationPeerWatermark);
            }

            return result;
        }

        private void AddToSelection(object item)
        {
            // In Single mode the item replaces the current selection; any mode other than Single
            // or Multiple is ignored.
            if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Single)
            {
                this.AutoCompleteOwner.SelectedItem = item;
                return;
            }

            if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Multiple)
            {
                System.Collections.IList selectedItems = null;
                if (this.AutoCompleteOwner.SelectedItems != null)
                {
                    selectedItems = this.AutoCompleteOwner.SelectedItems as System.Collections.IList;
                    // A fixed-size list cannot take Add, so a fresh collection is used and then
                    // assigned back to the owner.
                    if (selectedItems.IsFixedSize)
                    {
                        selectedItems = new System.Collections.ObjectModel.ObservableCollection<object>();
                    }
                }
                else
                {
                    selectedItems = new System.Collections.ObjectModel.ObservableCollection<object>();
                }

                // Items already selected are not added twice, and the owner is reassigned only
                // when the list instance is new.
                if (!selectedItems.Contains(item))
                {
                    selectedItems.Add(item);

                    if (this.AutoCompleteOwner.SelectedItems != selectedItems)
                    {
                        this.AutoCompleteOwner.SelectedItems = selectedItems;
                    }
                }
            }
        }

        private RadAutoCompleteBoxItem GetContainerFromItem(object item)
        {
            var allContainers = this.AutoCompleteOwner.BoxesItemsControl.GetContainers<RadAutoCompleteBoxItem>();
            // FirstOrDefault returns null when no container holds the item.
            var container = allContainers.Where(x => x.DataContext == item).FirstOrDefault();
            return container;
        }
    }
}
