using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A group of a ribbon tab: a header and its items in a chrome. When the tab runs short of
    /// space the groups panel moves the group through its <see cref="Variants"/> (by default
    /// Medium, Small and then Collapsed); the group hands each variant on to the controls it
    /// holds, and when collapsed shows a drop-down button that opens the chrome in a popup.
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
    [TemplatePart(Name = "GroupChrome", Type = typeof(GroupChrome))]
    [TemplatePart(Name = "CollapsedButton", Type = typeof(RadRibbonDropDownButton))]
    public class RadRibbonGroup : HeaderedItemsControl
    {
        public static readonly DependencyProperty VariantProperty = DependencyProperty.Register(
            "Variant", typeof(RibbonGroupVariant), typeof(RadRibbonGroup), new PropertyMetadata(RibbonGroupVariant.Large, OnVariantChanged));

        // The dialog launcher's members, which the template hands on to the group's chrome.
        public static readonly DependencyProperty DialogLauncherVisibilityProperty = GroupChrome.DialogLauncherVisibilityProperty.AddOwner(typeof(RadRibbonGroup));
        public static readonly DependencyProperty DialogLauncherButtonStyleProperty = GroupChrome.DialogLauncherButtonStyleProperty.AddOwner(typeof(RadRibbonGroup));
        public static readonly DependencyProperty DialogLauncherCommandProperty = GroupChrome.DialogLauncherCommandProperty.AddOwner(typeof(RadRibbonGroup));
        public static readonly DependencyProperty DialogLauncherCommandParameterProperty = GroupChrome.DialogLauncherCommandParameterProperty.AddOwner(typeof(RadRibbonGroup));
        public static readonly DependencyProperty DialogLauncherCommandTargetProperty = GroupChrome.DialogLauncherCommandTargetProperty.AddOwner(typeof(RadRibbonGroup));

        private readonly GroupVariantCollection variants;
        private readonly Dictionary<RibbonGroupVariant, double> groupSizePerVariant = new Dictionary<RibbonGroupVariant, double>();
        private Panel chromeHost;

        static RadRibbonGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonGroup), new FrameworkPropertyMetadata(typeof(RadRibbonGroup)));
        }

        public RadRibbonGroup()
        {
            this.variants = new GroupVariantCollection(this);
            foreach (var variant in new[] { RibbonGroupVariant.Medium, RibbonGroupVariant.Small, RibbonGroupVariant.Collapsed })
            {
                this.variants.Add(new GroupVariant(variant, 0) { IsDefault = true });
            }
        }

        /// <summary>
        /// Occurs when the dialog launcher of the group's chrome is activated.
        /// </summary>
        public event EventHandler LaunchDialog;

        /// <summary>
        /// Gets or sets the variant the group is shown in.
        /// </summary>
        public RibbonGroupVariant Variant
        {
            get { return (RibbonGroupVariant)this.GetValue(VariantProperty); }
            set { this.SetValue(VariantProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the dialog launcher.
        /// </summary>
        public Visibility DialogLauncherVisibility
        {
            get { return (Visibility)this.GetValue(DialogLauncherVisibilityProperty); }
            set { this.SetValue(DialogLauncherVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the dialog launcher button.
        /// </summary>
        public Style DialogLauncherButtonStyle
        {
            get { return (Style)this.GetValue(DialogLauncherButtonStyleProperty); }
            set { this.SetValue(DialogLauncherButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command the dialog launcher runs.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(CommandConverter))]
        public ICommand DialogLauncherCommand
        {
            get { return (ICommand)this.GetValue(DialogLauncherCommandProperty); }
            set { this.SetValue(DialogLauncherCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter of the dialog launcher's command.
        /// </summary>
        public object DialogLauncherCommandParameter
        {
            get { return this.GetValue(DialogLauncherCommandParameterProperty); }
            set { this.SetValue(DialogLauncherCommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the target of the dialog launcher's command.
        /// </summary>
        public UIElement DialogLauncherCommandTarget
        {
            get { return (UIElement)this.GetValue(DialogLauncherCommandTargetProperty); }
            set { this.SetValue(DialogLauncherCommandTargetProperty, value); }
        }

        /// <summary>
        /// Gets the variants the group may shrink to. Adding one of your own drops the defaults.
        /// </summary>
        public GroupVariantCollection Variants
        {
            get { return this.variants; }
        }

        /// <summary>
        /// Gets the width the group was last measured at in each variant.
        /// </summary>
        internal Dictionary<RibbonGroupVariant, double> GroupSizePerVariant
        {
            get { return this.groupSizePerVariant; }
        }

        internal RadRibbonTab ParentTab { get; set; }

        internal GroupChrome GroupChrome { get; private set; }

        internal RadRibbonDropDownButton CollapsedButton { get; private set; }

        /// <summary>
        /// Measures the group and the panel holding it again, after a variant of it changed.
        /// </summary>
        internal void UpdateMeasurement()
        {
            this.InvalidateMeasure();
            var parent = VisualTreeHelper.GetParent(this) as UIElement;
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
        }

        public override void OnApplyTemplate()
        {
            if (this.CollapsedButton != null)
            {
                this.CollapsedButton.DropDownContent = null;
            }

            if (this.GroupChrome != null)
            {
                this.GroupChrome.LaunchDialog -= this.OnChromeLaunchDialog;
            }

            base.OnApplyTemplate();
            this.GroupChrome = this.GetTemplateChild("GroupChrome") as GroupChrome;
            if (this.GroupChrome != null)
            {
                this.GroupChrome.LaunchDialog += this.OnChromeLaunchDialog;
            }

            this.CollapsedButton = this.GetTemplateChild("CollapsedButton") as RadRibbonDropDownButton;
            this.chromeHost = this.GroupChrome != null ? this.GroupChrome.Parent as Panel : null;
            this.ApplyVariant();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            StyleManager.SetThemeFromParent(element, this);
            SetVariant(element, this.Variant);
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonGroup));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RibbonGroupAutomationPeer(this);
        }

        private void OnChromeLaunchDialog(object sender, EventArgs e)
        {
            EventHandler handler = this.LaunchDialog;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static void OnVariantChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadRibbonGroup)d).ApplyVariant();
        }

        /// <summary>
        /// Hands the variant to a variant control, and to the children of a panel.
        /// </summary>
        private static void SetVariant(DependencyObject element, RibbonGroupVariant variant)
        {
            var variantControl = element as IVariantControl;
            if (variantControl != null)
            {
                variantControl.SetVariant(variant);
            }

            var panel = element as Panel;
            if (panel != null)
            {
                foreach (var child in panel.Children.OfType<DependencyObject>())
                {
                    SetVariant(child, variant);
                }
            }
        }

        /// <summary>
        /// Collapsed: the chrome goes into the collapsed button's drop-down. Otherwise it stands in
        /// the group and the button is hidden. Then every item is told the variant.
        /// </summary>
        private void ApplyVariant()
        {
            bool isCollapsed = this.Variant == RibbonGroupVariant.Collapsed;
            if (this.GroupChrome != null && this.CollapsedButton != null && this.chromeHost != null)
            {
                this.CollapsedButton.Visibility = isCollapsed ? Visibility.Visible : Visibility.Collapsed;
                if (isCollapsed && this.GroupChrome.Parent == this.chromeHost)
                {
                    this.chromeHost.Children.Remove(this.GroupChrome);
                    this.CollapsedButton.DropDownContent = this.GroupChrome;
                }
                else if (!isCollapsed && this.CollapsedButton.DropDownContent == this.GroupChrome)
                {
                    this.CollapsedButton.IsOpen = false;
                    this.CollapsedButton.DropDownContent = null;
                    this.chromeHost.Children.Add(this.GroupChrome);
                }
            }

            for (int i = 0; i < this.Items.Count; i++)
            {
                var container = this.ItemContainerGenerator.ContainerFromIndex(i);
                if (container != null)
                {
                    SetVariant(container, this.Variant);
                }
            }

            this.InvalidateMeasure();
        }
    }
}
