/*
 * Exposes the autocomplete box to UI Automation through the Selection and Value patterns. Item
 * text is read with a retriever built once in the constructor from TextSearchPath, falling back to
 * DisplayMemberPath when that is empty, so later path changes are not reflected. Selection maps
 * selected items to the peers of their realized box containers. Value joins the item texts, and
 * SetValue selects the first source item whose text equals the given string. Children are the box
 * item peers followed by the watermark text box peer.
 */
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Automation.Peers {
    /// <summary>
    /// Represents a peer class that reveals <see cref="T:Telerik.Windows.Controls.RadAutoCompleteBox"/> information to UI Automation clients.
    /// </summary>
    public class RadAutoCompleteBoxAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider, IValueProvider {
        private IValueRetriever textRetriever;

        internal Telerik.Windows.Controls.RadAutoCompleteBox AutoCompleteOwner {
            get {
                return (Telerik.Windows.Controls.RadAutoCompleteBox)this.Owner;
            }
        }

        public RadAutoCompleteBoxAutomationPeer(FrameworkElement owner) : base(owner) {
            string path = AutoCompleteOwner.TextSearchPath;
            if (string.IsNullOrEmpty(path)) {
                path = AutoCompleteOwner.DisplayMemberPath;
            }            
            this.textRetriever = new ValueRetriever(path);
        }

        public bool CanSelectMultiple {
            get {
                bool isSingle = false;
                // Only Single selection mode reports false; every other mode counts as multiple.
                if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Single) {
                    isSingle = true;
                }
                return !isSingle;
            }
        }

        public bool IsSelectionRequired {
            get {
                return false;
            }
        }

        public override object GetPattern(PatternInterface patternInterface) {
            if (patternInterface == PatternInterface.Selection || patternInterface == PatternInterface.Value) {
                return this;
            }
            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// One provider per selected item, built from its box container; an item with no realized
        /// box is skipped.
        /// </summary>
        public IRawElementProviderSimple[] GetSelection() {
            IEnumerable selectedItems = this.AutoCompleteOwner.SelectedItems;
            List<IRawElementProviderSimple> providers = new List<IRawElementProviderSimple>();

            foreach (object item in selectedItems) {
                RadAutoCompleteBoxItem boxContainer = this.GetContainerFromItem(item);
                if (boxContainer == null) {
                    continue;
                }
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(boxContainer);
                IRawElementProviderSimple provider = this.ProviderFromPeer(peer);
                providers.Add(provider);
            }

            return providers.ToArray();
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// Each item text is followed by a comma, so items "A" and "B" give "A,B,", and no
        /// selection gives an empty string.
        /// </summary>
        public string Value {
            get {
                string result = string.Empty;
                foreach (var item in this.AutoCompleteOwner.SelectedItems) {
                    var itemValue = this.textRetriever.GetValue(item).ToString();
                    result += string.Format("{0},", itemValue);
                }
                return result;
            }
        }

        /// <summary>
        /// Compares item text by exact, case-sensitive equality and stops at the first match; if no
        /// item matches, nothing changes.
        /// </summary>
        public void SetValue(string value) {
            foreach (var item in this.AutoCompleteOwner.ItemsSource) {
                var itemText = this.textRetriever.GetValue(item);
                var itemValue = itemText != null ? itemText.ToString() : null;
                if (itemValue == value) {
                    this.AddToSelection(item);
                    break;
                }
            }
        }

        protected override string GetLocalizedControlTypeCore() {
            return "RadAutoCompleteBox";
        }

        protected override List<AutomationPeer> GetChildrenCore() {
            List<AutomationPeer> collection = new List<AutomationPeer>();

            IEnumerable<RadAutoCompleteBoxItem> containers = this.AutoCompleteOwner.BoxesItemsControl.GetContainers<RadAutoCompleteBoxItem>();
            foreach (Telerik.Windows.Controls.RadAutoCompleteBoxItem element in containers.Where(x => x != null)) {
                RadAutoCompleteBoxItemAutomationPeer peer = (RadAutoCompleteBoxItemAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(element);
                // Each child peer gets the same path fallback as the constructor, so its name can
                // be read from the item's content.
                peer.TextSearchPath = string.IsNullOrEmpty(this.AutoCompleteOwner.TextSearchPath) ? this.AutoCompleteOwner.DisplayMemberPath : this.AutoCompleteOwner.TextSearchPath;
                if (peer != null) {
                    collection.Add(peer);
                }
            }

            // The watermark text box is added last, after all box items.
            Telerik.Windows.Controls.RadWatermarkTextBox watermarkTextbox = this.AutoCompleteOwner.WatermarkTextBox;
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(watermarkTextbox);
                if (peer != null) {
                    collection.Add(peer);
                }

                return collection;
            }
        }

        /// <summary>
        /// Single mode replaces SelectedItem. Multiple mode adds to the existing list, or to a new
        /// ObservableCollection when there is none or the list is fixed size. The list is assigned
        /// back only when it is a different instance, and an item already present is ignored; any
        /// other mode does nothing.
        /// </summary>
        private void AddToSelection(object item) {
            if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Single) {
                this.AutoCompleteOwner.SelectedItem = item;
            } else if (this.AutoCompleteOwner.SelectionMode == AutoCompleteSelectionMode.Multiple) {
                IList list = null;
                if (this.AutoCompleteOwner.SelectedItems != null) {
                    list = this.AutoCompleteOwner.SelectedItems as IList;
                    if (list.IsFixedSize) {
                        list = new ObservableCollection<object>();
                    }
                } else {
                    list = new ObservableCollection<object>();
                }
                if (!list.Contains(item)) {
                    list.Add(item);

                    if (this.AutoCompleteOwner.SelectedItems != list) {
                        this.AutoCompleteOwner.SelectedItems = list;
                    }
                }
            }
        }

        private RadAutoCompleteBoxItem GetContainerFromItem(object item) {
            IEnumerable<RadAutoCompleteBoxItem> containers = this.AutoCompleteOwner.BoxesItemsControl.GetContainers<RadAutoCompleteBoxItem>();
            // Matches a container by reference equality of its DataContext with the item, and
            // returns null when the item has no realized container.
            RadAutoCompleteBoxItem boxItem = containers.Where(x => x.DataContext == item).FirstOrDefault();
            return boxItem;
        }
    }
}
