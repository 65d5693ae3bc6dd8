/*
 * Connects an items panel to keyboard paging and scroll-into-view. The panel comes from a
 * delegate, and on first use it picks a keyboard helper that fits the panel's type. Item indexes
 * are mapped through the grouping helper, and the offsets the keyboard helper computes become
 * calls to the scrolling service. Scroll requests made while canExecute returns false are queued
 * and replayed in order by ResumeExecution. The explicit IPanelHelper members give the panel's
 * children and sizes back to the keyboard helpers, and return empty values when the delegate
 * yields no panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Internal
{
    internal class PanelHelper : IPanelHelper
    {
        private IScrollingInfo scrollingInfo;
        private IScrollingServiceCore scrollingServiceCore;
        private Func<Panel> getItemsPanel;
        private IPanelKeyboardHelper panelInfo;
        private Func<bool> canExecute;
        /// <summary>
        /// Deferred actions from ExecuteLazy, kept in FIFO order until ResumeExecution runs them.
        /// </summary>
        private Queue<Action> callbacks;
        private GroupingHelper groupingHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="PanelHelper" /> class.
        /// </summary>
        public PanelHelper(GroupingHelper groupingHelper, Func<bool> canExecute, Func<Panel> getItemsPanel, IScrollingInfo scrollingInfo, IScrollingServiceCore scrollingServiceCore)
        {
            this.callbacks = new Queue<Action>();
            this.canExecute = canExecute;
            this.getItemsPanel = getItemsPanel;
            this.scrollingServiceCore = scrollingServiceCore;
            this.scrollingInfo = scrollingInfo;
            this.groupingHelper = groupingHelper;
        }

        /// <summary>
        /// Gets or sets PanelInfo.
        /// </summary>
        /// <value>The PanelInfo.</value>
        private IPanelKeyboardHelper PanelInfo
        {
            get
            {
                // The helper is built from whatever panel the delegate returns on first access and
                // is kept for the life of this object. A null panel at that moment yields the
                // default vertical StackPanelHelper.
                if (this.panelInfo == null)
                {
                    this.panelInfo = this.GeneratePanelInfo(this.getItemsPanel());
                }

                return this.panelInfo;
            }
        }

        /// <summary>
        /// Gets the vertical offset for touch.
        /// </summary>
        public double GetVerticalOffsetForTouch()
        {
            return this.PanelInfo.GetVerticalOffsetForTouch();
        }

        /// <summary>
        /// Gets the horizontal offset for touch.
        /// </summary>
        public double GetHorizontalOffsetForTouch()
        {
            return this.PanelInfo.GetHorizontalOffsetForTouch();
        }

        /// <summary>
        /// Resumes the execution.
        /// </summary>
        public bool ResumeExecution()
        {
            // When execution is still blocked the queue is left untouched and false is returned.
            // Otherwise every queued action runs in the order it was queued.
            if (this.canExecute())
            {
                while (this.callbacks.Count != 0)
                {
                    Action action = this.callbacks.Dequeue();
                    action();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the index using page up logic.
        /// </summary>
        /// <returns>The index.</returns>
        public int GetPageUpIndex(int fromIndex)
        {
            // The index is converted to the panel's child numbering before paging. The result is
            // returned in that child numbering and is not converted back.
            return this.PanelInfo.GetPageUpIndex(this.groupingHelper.CalculateChildrenIndex(fromIndex));
        }

        /// <summary>
        /// Gets the index using page down logic.
        /// </summary>
        /// <returns>The index.</returns>
        public int GetPageDownIndex(int fromIndex)
        {
            return this.PanelInfo.GetPageDownIndex(this.groupingHelper.CalculateChildrenIndex(fromIndex));
        }

        /// <summary>
        /// Makes visible and scroll the item at the provided index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void MakeVisible(int index)
        {
            // Offsets are computed when the action actually runs, not when it is queued, so a
            // deferred call uses the layout as it stands when execution resumes. The vertical
            // scroll is issued before the horizontal one.
            this.ExecuteLazy(() =>
                {
                    Point offsets = this.PanelInfo.GetOffsets(this.groupingHelper.CalculateChildrenIndex(index));
                    this.scrollingServiceCore.ScrollVertical(offsets.Y);
                    this.scrollingServiceCore.ScrollHorizontal(offsets.X);
                });
        }

        private void ExecuteLazy(Action action)
        {
            // Blocked actions are queued rather than dropped, so no scroll request made before the
            // panel is ready is lost.
            if (!this.canExecute())
            {
                this.callbacks.Enqueue(action);
                return;
            }

            action();
        }

        private IPanelKeyboardHelper GeneratePanelInfo(Panel panel)
        {
            StackPanel stackPanel = panel as StackPanel;
            if (stackPanel != null)
            {
                bool canContentScroll = false;
                // CanContentScroll is read from the nearest ScrollViewer ancestor. It decides
                // whether offsets count items or pixels, and it is false when there is no
                // ScrollViewer.
                ScrollViewer scrollViewer = stackPanel.ParentOfType<ScrollViewer>();
                if (scrollViewer != null)
                {
                    canContentScroll = ScrollViewer.GetCanContentScroll(scrollViewer);
                }

                return new StackPanelHelper(this, this.scrollingInfo, canContentScroll, stackPanel.Orientation);
            }

            VirtualizingStackPanel virtualizingStackPanel = panel as VirtualizingStackPanel;
            if (virtualizingStackPanel != null)
            {
                return new VirtualizingStackPanelHelper(this, this.scrollingInfo, virtualizingStackPanel.Orientation);
            }
            
            // RadWrapPanel and WrapPanel share one helper, and the panel's orientation is not
            // passed to it.
            if (panel is RadWrapPanel || panel is WrapPanel)
            {
                return new WrapPanelHelper(this, this.scrollingInfo);
            }

            // A custom panel that implements the keyboard contract acts as its own helper, and it
            // is given this object as its panel helper.
            var keyboardHelper = panel as IPanelKeyboardHelper;

            if (keyboardHelper != null)
            {
                keyboardHelper.PanelHelper = this;
                return keyboardHelper;
            }

            // Any other panel type, including a null panel, is handled as a vertical stack
            // scrolled in pixels.
            return new StackPanelHelper(this, this.scrollingInfo, false, Orientation.Vertical);
        }

        #region IPanelHelper

        IList IPanelHelper.Children
        {
            get
            {
                Panel panel = this.getItemsPanel();

                if (panel == null)
                {
                    // Returning an empty list instead of null lets callers read Count and IndexOf
                    // without a null check.
                    return new object[0];
                }

                return panel.Children;
            }
        }

        Size IPanelHelper.DesiredSizeAt(int index)
        {
            Panel panel = this.getItemsPanel();
            // The index is not range-checked here. The child's DesiredSize comes from its last
            // measure pass.
            if (panel == null)
            {
                return new Size();
            }

            return panel.Children[index].DesiredSize;
        }

        double IPanelHelper.Width
        {
            get
            {
                Panel panel = this.getItemsPanel();
                // Width and Height report the panel's desired size, not its arranged size, and are
                // 0 without a panel.
                if (panel == null)
                {
                    return 0;
                }

                return panel.DesiredSize.Width;
            }
        }

        double IPanelHelper.Height
        {
            get
            {
                Panel panel = this.getItemsPanel();
                if (panel == null)
                {
                    return 0;
                }

                return panel.DesiredSize.Height;
            }
        }

        Rect IPanelHelper.GetLayoutSlot(FrameworkElement item)
        {
            // WPF's layout slot is the rectangle given to the item in the last arrange pass, in
            // its parent's coordinates.
            return LayoutInformation.GetLayoutSlot(item);
        }

        #endregion

    }
}
