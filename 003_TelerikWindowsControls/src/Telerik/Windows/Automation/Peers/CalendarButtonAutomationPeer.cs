using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls.Calendar;

// ReSharper disable once CheckNamespace
namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents a UI Automation peer for a <see cref="CalendarButton"/> object.
    /// </summary>
    public class CalendarButtonAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider, ITableItemProvider, IGridItemProvider, IInvokeProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="item">The item represented by the <see cref="CalendarButton"/>.</param>
        public CalendarButtonAutomationPeer(CalendarButton item)
            : base(item)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="CalendarButtonAutomationPeer"/> is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.CalendarButtonOwner.IsSelected;
            }
        }

        /// <summary>
        /// Gets the UI Automation provider that implements <see cref="ISelectionProvider"/>. 
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // Selection is reported against the peer of the owning calendar view, so the view
                // acts as the selection container.
                return this.ProviderFromPeer(UIElementAutomationPeer.FromElement(this.CalendarViewOwner));
            }
        }

        /// <summary>
        /// Gets the column number of the subitem.
        /// </summary>
        public int Column
        {
            get
            {
                // In month view the first seven items fill row 0 and take columns 1 to 7, so
                // column 0 of that row is never used. From index 7 on, items are shifted by one
                // and wrap across all ColumnCount columns. For example, with ColumnCount 8, index
                // 7 is row 1, column 0, and index 8 is row 1, column 1.
                if (this.CalendarViewOwner.DisplayMode == DisplayMode.MonthView)
                {
                    if (this.Index < 7)
                    {
                        return this.Index + 1;
                    }

                    return (this.Index + 1) % this.CalendarViewAutomationPeer.ColumnCount;
                }
                else
                {
                    // Other display modes number the items row by row from column 0, with no
                    // shift.
                    return this.Index % this.CalendarViewAutomationPeer.ColumnCount;
                }
            }
        }

        /// <summary>
        /// Gets the row number of the subitem.
        /// </summary>
        public int Row
        {
            get
            {
                if (this.CalendarViewOwner.DisplayMode == DisplayMode.MonthView)
                {
                    // This must stay in step with Column: indexes 0 to 6 are row 0, and later
                    // indexes use the same one-step shift.
                    if (this.Index > 6)
                    {
                        return (this.Index + 1) / this.CalendarViewAutomationPeer.ColumnCount;
                    }

                    return 0;
                }
                else
                {
                    return this.Index / this.CalendarViewAutomationPeer.ColumnCount;
                }
            }
        }

        /// <summary>
        /// Gets the number of columns spanned by the subitem.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the owner of this item.
        /// </summary>
        public IRawElementProviderSimple ContainingGrid
        {
            get
            {
                return this.ProviderFromPeer(this.CalendarViewAutomationPeer);
            }
        }

        /// <summary>
        /// Gets the number of rows spanned by the subitem.
        /// </summary>
        public int RowSpan
        {
            get
            {
                return 1;
            }
        }

        private CalendarButton CalendarButtonOwner
        {
            get
            {
                return (CalendarButton)this.Owner;
            }
        }

        private CalendarViewAutomationPeer CalendarViewAutomationPeer
        {
            get
            {
                // Assumes the parent peer is always a CalendarViewAutomationPeer. Any other parent
                // peer makes this cast throw.
                return (CalendarViewAutomationPeer)this.GetParent();
            }
        }

        private CalendarView CalendarViewOwner
        {
            get
            {
                return (CalendarView)this.CalendarViewAutomationPeer.Owner;
            }
        }

        private int Index
        {
            get
            {
                // The direct cast throws if Content holds something other than a
                // CalendarButtonContent.
                return this.CalendarViewOwner.ViewModels.IndexOf((CalendarButtonContent)this.CalendarButtonOwner.Content);
            }
        }

        /// <summary>
        /// Removes the CalendarButtonAutomationPeer from the current selection.
        /// </summary>
        public void RemoveFromSelection()
        {
            // Selection through automation only changes dates in month view. In the other modes
            // the call does nothing.
            if (this.CalendarViewOwner.DisplayMode != DisplayMode.MonthView)
            {
                return;
            }

            // This reads DataContext, not Content. If DataContext is not a CalendarButtonContent,
            // nothing is removed.
            if (this.CalendarButtonOwner.DataContext is CalendarButtonContent dateContent)
            {
                this.CalendarViewOwner.Calendar.SelectedDates.Remove(dateContent.Date);
            }
        }

        /// <summary>
        /// Selects the current CalendarButtonAutomationPeer element and removes selection from all other selected elements in its container.
        /// </summary>
        public void Select()
        {
            if (this.CalendarViewOwner.DisplayMode != DisplayMode.MonthView)
            {
                return;
            }

            if (this.CalendarButtonOwner.DataContext is CalendarButtonContent dateContent)
            {
                this.CalendarViewOwner.Calendar.Select(dateContent.Date, true);
            }
        }

        /// <summary>
        /// Adds the current CalendarButtonAutomationPeer to the collection of selected items.
        /// </summary>
        public void AddToSelection()
        {
            if (this.CalendarViewOwner.DisplayMode != DisplayMode.MonthView)
            {
                return;
            }

            // This checks Content, where Select checks DataContext. Both paths then call the same
            // Select overload.
            if (this.CalendarButtonOwner.Content is CalendarButtonContent dateContent)
            {
                this.CalendarViewOwner.Calendar.Select(dateContent.Date, true);
            }
        }

        /// <summary>
        /// Gets the column headers associated with subitem.
        /// </summary>
        /// <returns>An array of automation peer items that represent the column headers associated with this subitem.</returns>
        public IRawElementProviderSimple[] GetColumnHeaderItems()
        {
            // Column headers are stored from column 1, so column 0 has none and the header index
            // is Column - 1.
            if (this.Column == 0)
            {
                return Enumerable.Empty<IRawElementProviderSimple>().ToArray();
            }

            var provider = this.CalendarViewAutomationPeer.GetColumnHeaders()[this.Column - 1];
            if (provider == null)
            {
                return Enumerable.Empty<IRawElementProviderSimple>().ToArray();
            }

            return new[] { provider };
        }

        /// <summary>
        /// Gets the row headers associated with subitem.
        /// </summary>
        /// <returns>An array of automation peer items that represent the row headers associated with this subitem.</returns>
        public IRawElementProviderSimple[] GetRowHeaderItems()
        {
            var rowHeaders = this.CalendarViewAutomationPeer.GetRowHeaders();
            // Row 0 has no row header, and rows past the header count get an empty result instead
            // of an index error. Count() is the LINQ extension.
            if (this.Row == 0 || rowHeaders.Count() < this.Row)
            {
                return Enumerable.Empty<IRawElementProviderSimple>().ToArray();
            }

            var provider = rowHeaders[this.Row - 1];
            if (provider == null)
            {
                return Enumerable.Empty<IRawElementProviderSimple>().ToArray();
            }

            return new[] { provider };
        }

        /// <summary>
        /// Initiates invoking the action of the control.
        /// </summary>
        public void Invoke()
        {
            // Unlike Select, this casts Content directly, so the call throws when Content is not a
            // CalendarButtonContent.
            if (this.CalendarViewOwner.DisplayMode != DisplayMode.MonthView)
            {
                return;
            }

            this.CalendarViewOwner.Calendar.Select(((CalendarButtonContent)this.CalendarButtonOwner.Content).Date, true);
        }

        /// <summary>
        /// Gets the control pattern that is associated with the specified <see cref="PatternInterface"/>.
        /// </summary>
        /// <param name="patternInterface">A value from the <see cref="PatternInterface"/> enumeration.
        /// This must be set to one of the values whose name begins with Pattern.</param>
        /// <returns>The object that supports the specified pattern, or null if unsupported.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // This peer provides all four item patterns itself. Any other pattern falls through to
            // the base peer.
            switch (patternInterface)
            {
                case PatternInterface.SelectionItem:
                case PatternInterface.Invoke:
                case PatternInterface.GridItem:
                case PatternInterface.TableItem:
                    return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets the control type for the element that is associated with the UI Automation peer.
        /// </summary>
        /// <returns>The <see cref="AutomationControlType"/>. Typically this value is
        /// <see cref="AutomationControlType.Custom"/>.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets the class name for the button in case of using the control in desktop applications.
        /// </summary>
        /// <returns>The string that contains the class name for the button in case of using the control in desktop applications.</returns>
        protected override string GetClassNameCore()
        {
            return "CalendarButton";
        }

        /// <summary>
        /// Gets the localized control type for the element that is associated with the UI Automation peer.
        /// </summary>
        /// <returns>The string that contains the localized control type for the element that is associated
        /// with the UI Automation peer.</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // WeekName buttons are reported as "DayName". Every other button type reports its enum
            // name.
            if (this.CalendarButtonOwner.ButtonType == CalendarButtonType.WeekName)
            {
                return "DayName";
            }

            return this.CalendarButtonOwner.ButtonType.ToString();
        }
    }
}
