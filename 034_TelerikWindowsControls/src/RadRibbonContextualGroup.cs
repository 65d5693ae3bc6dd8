using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a part of the RadRibbonView containing RadRibbonTabs, which visibility depends on the active context.
    /// </summary>
    [TelerikToolboxCategoryAttribute("Navigation")]
    public class RadRibbonContextualGroup : Control
    {
        /// <summary>
        /// Identifies the HeaderAlignment dependency property.
        /// <para>
        /// Gets/sets the horizontal alignment of the RadRibbonContextualGroup's Header content.
        /// </para>
        /// </summary>
        public static readonly DependencyProperty HeaderAlignmentProperty =
               DependencyProperty.Register("HeaderAlignment",
                                           typeof(HorizontalAlignment),
                                           typeof(RadRibbonContextualGroup),
                                           new PropertyMetadata(HorizontalAlignment.Center));

        /// <summary>
        /// Identifies the Header dependency property.
        /// <para>
        /// Gets/sets the value of the RadRibbonContextualGroup's Header.
        /// </para>
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
               DependencyProperty.Register("Header",
                                           typeof(object),
                                           typeof(RadRibbonContextualGroup),
                                           null);

        /// <summary>
        /// Identifies the HeaderTemplate dependency property.
        /// <para>
        /// Gets/sets the template for the Header.
        /// </para>
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
               DependencyProperty.Register("HeaderTemplate",
                                           typeof(DataTemplate),
                                           typeof(RadRibbonContextualGroup),
                                           null);

        /// <summary>
        /// Identifies the Color dependency property.
        /// <para>
        /// Gets/sets the Color of the RadRibbonContextualGroup.
        /// </para>
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
               DependencyProperty.Register("Color",
                                           typeof(Brush),
                                           typeof(RadRibbonContextualGroup),
                                           new PropertyMetadata(ColorPropertyChanged));

        /// <summary>
        /// Identifies the IsActive dependency property.
        /// <para>
        /// Gets/sets whether the RadRibbonContextualGroup is active
        /// </para>
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
               DependencyProperty.Register("IsActive",
                                           typeof(bool),
                                           typeof(RadRibbonContextualGroup),
                                           new PropertyMetadata(IsActivePropertyChanged));

        /// <summary>
        /// Identifies the IsFixedSize dependency property.
        /// <para>
        /// Gets/sets whether the RadRibbonContextualGroup has fixed width
        /// </para>
        /// </summary>
        public static readonly DependencyProperty IsFixedSizeProperty =
               DependencyProperty.Register("IsFixedSize",
                                           typeof(bool),
                                           typeof(RadRibbonContextualGroup),
                                           new PropertyMetadata(true, IsFixedSizePropertyChanged));

        /// <summary>
        /// Identifies the SelectFirstTabOnActivation dependency property.
        /// <para>
        /// Gets/sets whether the first tab is selected when the parent RadRibbonContextualGroup is activated
        /// </para>
        /// </summary>
        public static readonly DependencyProperty SelectFirstTabOnActivationProperty =
               DependencyProperty.Register("SelectFirstTabOnActivation",
                                           typeof(bool),
                                           typeof(RadRibbonContextualGroup),
                                           new PropertyMetadata(true));

        /// <summary>
        /// Assigned by the owning ribbon view. Most behaviour (color, activation, styling, clicks)
        /// is skipped while this is null.
        /// </summary>
        private RadRibbonView ribbonView;
        /// <summary>
        /// Found lazily from the ribbon view and remeasured whenever this group's size or active
        /// state changes, so tab layout follows the group.
        /// </summary>
        private RibbonTabStripPanel tabStripPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadRibbonContextualGroup"/> class.
        /// </summary>
        public RadRibbonContextualGroup()
        {
            this.Loaded += this.OnLoaded;
            // Starts at zero width; layout appears to size the group from its tabs once it is
            // shown.
            this.Width = 0;
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the RadRibbonContextualGroup's Header content.
        /// </summary>
        public HorizontalAlignment HeaderAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HeaderAlignmentProperty); }
            set { this.SetValue(HeaderAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the RadRibbonContextualGroup's Header.
        /// </summary>       
        public object Header
        {
            get { return (object)this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template for the Header.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the RadRibbonContextualGroup.
        /// </summary>
        public Brush Color
        {
            get { return (Brush)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets whether the RadRibbonContextualGroup is active
        /// </summary>
        public bool IsActive
        {
            get { return (bool)this.GetValue(IsActiveProperty); }
            set { this.SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the RadRibbonContextualGroup has fixed width
        /// </summary>
        public bool IsFixedSize
        {
            get { return (bool)this.GetValue(IsFixedSizeProperty); }
            set { this.SetValue(IsFixedSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the first tab is selected when the parent RadRibbonContextualGroup is activated
        /// </summary>
        public bool SelectFirstTabOnActivation
        {
            get { return (bool)this.GetValue(SelectFirstTabOnActivationProperty); }
            set { this.SetValue(SelectFirstTabOnActivationProperty, value); }
        }

        internal RadRibbonView RibbonView
        {
            get
            {
                return this.ribbonView;
            }
            set
            {
                if (this.ribbonView != value)
                {
                    this.ribbonView = value;
                }
            }
        }

        /// <summary>
        /// Builds the visual tree for the RadRibbonContextualGroup when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The ribbon's color is assigned only when no local value exists, so a Color set in
            // markup always wins.
            if (this.RibbonView != null && this.GetValue(RadRibbonContextualGroup.ColorProperty) == null)
            {
                this.Color = this.RibbonView.GetContextualGroupColor();
            }

            // Looked up again here as well as in OnLoaded because the ribbon view may be assigned
            // only after one of them has run.
            if (this.tabStripPanel == null)
            {
                this.tabStripPanel = FindTabStripPanel();
            }

            this.UpdateActiveState();
        }

        /// <summary>
        /// Raises the MouseLeftButtonUp routed event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.RibbonView != null)
            {
                if (!this.RibbonView.IsBackstageOpen)
                {
                    this.RibbonView.SelectContextualGroup(this);
                    // Un-minimizing is queued on the dispatcher so that it runs after the
                    // contextual group selection has been processed.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.RibbonView.IsMinimized = false;
                    }), new object[0]);
                    // The click is marked handled only when it selected the group; while the
                    // backstage is open it passes through unchanged.
                    e.Handled = true;
                }
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Creates AutomationPeer (
        /// <see cref="System.Windows.Automation.Peers.AutomationPeer"/>)
        /// for RadRibbonContextualGroup.
        /// </summary>
        /// <returns>The automation peer object of the RadRibbonContextualGroup.</returns>  
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ContextualGroupAutomationPeer(this);
        }

        /// <summary>
        /// Measures the RadRibbonContextualGroup content.
        /// </summary>
        /// <param name="availableSize">The available size that has been given by the layout system.</param>
        /// <returns>The desired size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = base.MeasureOverride(availableSize);

            // Every remeasure of the group also remeasures the tab strip panel, so tab positions
            // follow the group's width.
            InvalidateTabStripPanel();

            return desiredSize;
        }

        /// <summary>
        /// Arranges the RadRibbonContextualGroup content.
        /// </summary>
        /// <param name="finalSize">The final size available for the children.</param>
        /// <returns>The used size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);

            // Resyncs only on a mismatch: a group with width while inactive, or an active group
            // with no width, gets its show or hide reapplied.
            if (finalSize.Width > 0 && this.IsActive == false || this.IsActive == true && finalSize.Width <= 0)
            {
                this.UpdateActiveState();
            }

            return finalSize;
        }

        private static void ColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonContextualGroup contextualGroup = d as RadRibbonContextualGroup;
            if (contextualGroup != null && contextualGroup.RibbonView != null)
            {
                // Forwards the new brush to the ribbon view so that it can recolor the group's
                // tabs; ignored until a ribbon view is assigned.
                contextualGroup.RibbonView.ChangeContextualGroupColor(contextualGroup, e.NewValue as Brush);
            }
        }

        private static void IsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonContextualGroup contextualGroup = d as RadRibbonContextualGroup;
            if (contextualGroup != null && contextualGroup.RibbonView != null)
            {
                contextualGroup.UpdateActiveState();
            }
        }

        private static void IsFixedSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonContextualGroup rcg = d as RadRibbonContextualGroup;
            if (rcg != null)
            {
                // Any change to IsFixedSize clears the explicit width, including the initial zero,
                // so layout computes it again.
                rcg.Width = double.NaN;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The ribbon's ContextualGroupsStyle applies only when no Style was set locally.
            if (this.GetValue(RadRibbonContextualGroup.StyleProperty) == null && this.RibbonView != null)
            {
                this.Style = this.RibbonView.ContextualGroupsStyle;
            }

            if (this.tabStripPanel == null)
            {
                this.tabStripPanel = FindTabStripPanel();
            }
        }

        private void UpdateActiveState()
        {
            if (this.RibbonView != null)
            {
                if (IsActive == true)
                {
                    // Showing or hiding is left to the ribbon view; afterwards the tab strip is
                    // remeasured so the tabs move into or out of place.
                    this.RibbonView.ShowContextualGroup(this);
                }
                else
                {
                    this.RibbonView.HideContextualGroup(this);
                }

                InvalidateTabStripPanel();
            }
        }

        private void InvalidateTabStripPanel()
        {
            if (this.tabStripPanel != null)
            {
                this.tabStripPanel.InvalidateMeasure();
            }
        }

        private RibbonTabStripPanel FindTabStripPanel()
        {
            RibbonTabStripPanel panel = null;

            if (this.RibbonView != null)
            {
                // Returns null when no ribbon view is assigned yet or no panel is found; callers
                // check for null.
                panel = this.RibbonView.FindChildByType<RibbonTabStripPanel>();
            }

            return panel;
        }
    }
}
