/*
 * Acts as a single tab container: it holds a header and content, tracks its selection through the
 * selector's shared IsSelected property, and takes a per-side template. The owner calls
 * UpdatePlacement to store the strip's side; after that, a change to any of the four side
 * templates reapplies the template for that stored side. Clicks and selection changes move the tab
 * between visual states, and they raise the Selected and Unselected events that the owning
 * selector handles. When the Content of a selected tab changes, the tab asks its owner to refresh
 * the selected content it shows.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Telerik.Windows.Controls.TabControl;

    /// <summary>
    /// A tab of a <see cref="RadTabControl"/>: its header sits in the tab strip, its content is
    /// shown by the tab control while it is selected.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    public class RadTabItem : HeaderedContentControl, IRadTabItem
    {
        /// <summary>
        /// AddOwner makes this the same property that Selector reads and writes on its containers,
        /// so the selector's selection and this flag stay in step without copying. It binds two-way
        /// by default.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            Selector.IsSelectedProperty.AddOwner(
                typeof(RadTabItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnIsSelectedChanged));

        /// <summary>
        /// All four templates use one callback, which reapplies the template for the last stored
        /// placement.
        /// </summary>
        public static readonly DependencyProperty TopTemplateProperty = RegisterTemplate("TopTemplate");

        public static readonly DependencyProperty BottomTemplateProperty = RegisterTemplate("BottomTemplate");

        public static readonly DependencyProperty LeftTemplateProperty = RegisterTemplate("LeftTemplate");

        public static readonly DependencyProperty RightTemplateProperty = RegisterTemplate("RightTemplate");

        public static readonly DependencyProperty IsBreakProperty =
            DependencyProperty.Register("IsBreak", typeof(bool), typeof(RadTabItem), new PropertyMetadata(false));

        /// <summary>
        /// This holds the last placement passed to UpdatePlacement. Until the owner passes one, a
        /// template change uses Top.
        /// </summary>
        private Dock placement = Dock.Top;

        static RadTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTabItem), new FrameworkPropertyMetadata(typeof(RadTabItem)));
        }

        public RadTabItem()
        {
            // Enabling or disabling the tab moves it to or from the Disabled state, with
            // transitions.
            this.IsEnabledChanged += (sender, e) => this.ChangeVisualState(true);
        }

        /// <summary>
        /// Gets or sets whether this is the selected tab of its tab control.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of the tab while the tab strip is at the top (null: the style's template).
        /// </summary>
        public virtual ControlTemplate TopTemplate
        {
            get { return (ControlTemplate)this.GetValue(TopTemplateProperty); }
            set { this.SetValue(TopTemplateProperty, value); }
        }

        public virtual ControlTemplate BottomTemplate
        {
            get { return (ControlTemplate)this.GetValue(BottomTemplateProperty); }
            set { this.SetValue(BottomTemplateProperty, value); }
        }

        public virtual ControlTemplate LeftTemplate
        {
            get { return (ControlTemplate)this.GetValue(LeftTemplateProperty); }
            set { this.SetValue(LeftTemplateProperty, value); }
        }

        public virtual ControlTemplate RightTemplate
        {
            get { return (ControlTemplate)this.GetValue(RightTemplateProperty); }
            set { this.SetValue(RightTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the tab starts a new row of the tab strip.
        /// </summary>
        public virtual bool IsBreak
        {
            get { return (bool)this.GetValue(IsBreakProperty); }
            set { this.SetValue(IsBreakProperty, value); }
        }

        Control IRadTabItem.Control
        {
            get { return this; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The new template's elements are set to the current states without transitions, so
            // the template shows the right state as soon as it is applied.
            this.ChangeVisualState(false);
        }

        /// <summary>
        /// Takes the template for the tab strip's placement, when one is set for it.
        /// </summary>
        internal void UpdatePlacement(Dock tabStripPlacement)
        {
            // The placement is stored before the template lookup, so a later template change uses
            // this placement.
            this.placement = tabStripPlacement;

            ControlTemplate template = RadTabControlBase.GetPlacementTemplate(tabStripPlacement, this.TopTemplate, this.BottomTemplate, this.LeftTemplate, this.RightTemplate);
            if (template != null)
            {
                this.Template = template;
            }
        }

        /// <summary>
        /// Moves the tab to its common (Normal, MouseOver, Disabled) and selection (Selected, Unselected) states.
        /// </summary>
        protected internal virtual void ChangeVisualState(bool useTransitions)
        {
            // Disabled takes priority over MouseOver. For example, a disabled tab under the mouse
            // goes to Disabled, and an enabled one under the mouse goes to MouseOver.
            string commonState = !this.IsEnabled ? "Disabled" : this.IsMouseOver ? "MouseOver" : "Normal";
            VisualStateManager.GoToState(this, commonState, useTransitions);
            VisualStateManager.GoToState(this, this.IsSelected ? "Selected" : "Unselected", useTransitions);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.ChangeVisualState(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.ChangeVisualState(true);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The click selects the tab only if no earlier handler took it, the tab is enabled and
            // the tab is not selected yet; clicks on a selected tab are left to bubble on.
            if (!e.Handled && this.IsEnabled && !this.IsSelected)
            {
                // SetCurrentValue keeps any binding on IsSelected; the change runs
                // OnIsSelectedChanged, which raises Selected for the owner.
                this.SetCurrentValue(IsSelectedProperty, true);
                e.Handled = true;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // The owner is null when this tab is not a container of a tab control, and then
            // nothing is refreshed.
            RadTabControlBase owner = ItemsControl.ItemsControlFromItemContainer(this) as RadTabControlBase;
            if (this.IsSelected && owner != null)
            {
                // The tab control's SelectedContent was copied from the old content, so it is
                // recomputed to show the new content.
                owner.UpdateSelectedContent();
            }
        }

        private static DependencyProperty RegisterTemplate(string name)
        {
            return DependencyProperty.Register(name, typeof(ControlTemplate), typeof(RadTabItem), new PropertyMetadata(null, OnPlacementTemplateChanged));
        }

        private static void OnPlacementTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadTabItem tabItem = (RadTabItem)d;
            tabItem.UpdatePlacement(tabItem.placement);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadTabItem tabItem = (RadTabItem)d;

            // The owning selector listens for these events and updates its selection.
            tabItem.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? Selector.SelectedEvent : Selector.UnselectedEvent, tabItem));
            tabItem.ChangeVisualState(true);
        }
    }
}
