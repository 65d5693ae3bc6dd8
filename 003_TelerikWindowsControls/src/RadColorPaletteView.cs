using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.ColorPicker.PaletteView;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a single palette of the RadColorPicker control.
    /// </summary>
    [TelerikToolboxCategory("Input")]
    public class RadColorPaletteView : RadListBox
    {
        /// <summary>
        /// Identifies the Palette dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty = DependencyPropertyExtensions.Register("Palette", typeof (ColorPreset), typeof (RadColorPaletteView), new PropertyMetadata(ColorPreset.Office, OnPalettePropertyChanged));

        /// <summary>
        /// Identifies the PalletteColumnsCount dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteColumnsCountProperty = DependencyPropertyExtensions.Register("PaletteColumnsCount", typeof (int), typeof (RadColorPaletteView), new PropertyMetadata(10, OnPaletteColumnsCountPropertyChanged));

        /// <summary>
        /// Identifies the PaletteOrientation dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteOrientationProperty = DependencyPropertyExtensions.Register("PaletteOrientation", typeof (Orientation), typeof (RadColorPaletteView), new PropertyMetadata(Orientation.Vertical, OnPaletteOrientationPropertyChanged));

        /// <summary>
        /// Identifies the ColorPropertyPathProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorPropertyPathProperty = DependencyProperty.Register("ColorPropertyPath", typeof (string), typeof (RadColorPaletteView), new PropertyMetadata(string.Empty));

        /// <summary>
        /// One converter instance is shared by every template built in GetContentTemplate.
        /// </summary>
        private static ColorToBrushConverter colorToBrushConverterInstance = new ColorToBrushConverter();
        private ItemsPresenter itemsPresenter;
        /// <summary>
        /// This counts the containers prepared so far. SetPaletteItemPositionState reads it as the
        /// index of the next item. It is reset only when Palette changes.
        /// </summary>
        private int elementNumber = 0;

        /// <summary>
        /// This maps the control to its default style in generic themes.
        /// </summary>
        static RadColorPaletteView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (RadColorPaletteView), new FrameworkPropertyMetadata(typeof (RadColorPaletteView)));
        }

        /// <summary>
        /// Gets or sets a string that determines the property path for the value of the Color property of each palette item.
        /// </summary>
        public string ColorPropertyPath
        {
            get
            {
                return(string)GetValue(ColorPropertyPathProperty);
            }
            set
            {
                this.SetValue(ColorPropertyPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the palette which will be shown inside the RadColorPicker.
        /// </summary>
        public ColorPreset Palette
        {
            get
            {
                return(ColorPreset)GetValue(PaletteProperty);
            }
            set
            {
                this.SetValue(PaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the columns count which will be displayed.
        /// </summary>
        public int PaletteColumnsCount
        {
            get
            {
                return(int)GetValue(PaletteColumnsCountProperty);
            }
            set
            {
                this.SetValue(PaletteColumnsCountProperty, value);

            }
        }

        /// <summary>
        /// Gets or sets the flow direction of the palette. Vertical or Horizontal.
        /// </summary>
        public Orientation PaletteOrientation
        {
            get
            {
                return(Orientation)GetValue(PaletteOrientationProperty);
            }
            set
            {
                this.SetValue(PaletteOrientationProperty, value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base template must be applied first so that GetTemplateChild can find the
            // presenter.
            base.OnApplyTemplate();
            // Default Office colors are supplied only when the caller set no ItemsSource and added
            // no items directly. Either one keeps its own content.
            if (!this.IsLocalValueSet(ItemsControl.ItemsSourceProperty) && this.Items.Count == 0)
            {
                this.ItemsSource = this.GenerateItemsSource();
            }
            // This throws InvalidCastException if the template part is not an ItemsPresenter. A
            // missing part gives null and skips the hookup below.
            itemsPresenter = (ItemsPresenter)GetTemplateChild("ItemsPresenter");
            if (itemsPresenter != null)
            {
                // The panel is not created until layout runs. The grid is configured on the first
                // LayoutUpdated, and that handler then detaches itself.
                itemsPresenter.LayoutUpdated += ItemsPresenter_LayoutUpdated;
            }
        }

        /// <summary>
        /// Resets the visual theme of this control.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        internal void BindItemsSource(ColorPreset preset, bool isMainPalette)
        {
            // This scans only the control's own assembly. Palettes defined elsewhere are never
            // found by name.
            Assembly assembly = this.GetType().Assembly;
            Type[] types = assembly.GetTypes();
            // None shows a single transparent swatch, and a column count of 0 turns off the
            // position states in SetPaletteItemPositionState.
            if (preset==ColorPreset.None)
            {
                List<Color> colors = new List<Color>();
                colors.Add(Colors.Transparent);
                this.ItemsSource = colors;
                this.PaletteColumnsCount = 0;
                return;
            }
            // Only direct subclasses are matched, and the class name must equal the enum name plus
            // "Palette", as in Web216 and Web216Palette. An unmatched preset leaves the current
            // items unchanged.
            foreach (Type type in types)
            {
                if (type.BaseType == typeof(OfficeColorPalette))
                {
                    // An Office palette shows its generated shades as the main palette and only
                    // its header row otherwise.
                    if (type.Name == preset + "Palette")
                    {
                        this.BindToOfficeTypedPalette(isMainPalette, type.FullName);
                    }
                }
                else if (type.BaseType == typeof(ColorPaletteBase))
                {
                    if (type.Name == preset + "Palette")
                    {
                        this.BindToBaseTypedPalette(type.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to represent the control run-time class in the automation tree. 
        ///                     </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> that is used for the Microsoft Silverlight automation infrastructure.
        ///                 </returns>
		protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadColorPaletteViewAutomationPeer(this);
        }

        /// <summary>
        /// Prepares the container and the new element for use.
        /// </summary>
        /// <param name="element">The new element container.</param>
        /// <param name="item">The new item content.</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            RadColorPaletteViewItem paletteItem = element as RadColorPaletteViewItem;
            // A custom ItemTemplate takes priority, and the default rectangle template is skipped.
            if (this.ItemTemplate == null)
            {
                if (item is RadColorPaletteViewItem)
                {
                    // This assumes every container is a RadColorPaletteViewItem.
                    // GetContainerForItemOverride and IsItemItsOwnContainerOverride only supply
                    // that type.
                    paletteItem.Content = paletteItem.Color;
                }
                // Raw Color items bind to the item itself. Other objects bind through
                // ColorPropertyPath to reach their color.
                string path = item is Color ? string.Empty : this.ColorPropertyPath;
                paletteItem.ContentTemplate = GetContentTemplate(path);
            }
            // Containers are assumed to be prepared in item order, because the position depends on
            // the running elementNumber.
            SetPaletteItemPositionState(paletteItem);
            paletteItem.ColorPaletteViewControl = this;
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container. If the item is not (or is not eligible to be) its own container, InitializeContainer will be called to generate a container to wrap the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// True if the item is its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadColorPaletteViewItem;
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadColorPaletteViewItem();
        }

        /// <summary>
        /// Genarates items that will populate the list, when there is no different ItemsSource defined
        /// </summary>
        /// <returns>The item source.</returns>
        protected virtual IEnumerable GenerateItemsSource()
        {
            // These are only the generated shades, without the header row.
            ColorPicker.OfficePalette palette = new ColorPicker.OfficePalette();
            return palette.GetGeneratedColors();
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPaletteView));
        }

        /// <summary>
        /// Called when the Palette changes.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The event data.</param>
		private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colorPaletteView = d as RadColorPaletteView;
            if (colorPaletteView != null)
            {
                // The index restarts so the new items get positions counted from zero.
                colorPaletteView.elementNumber = 0;
                colorPaletteView.BindItemsSource(colorPaletteView.Palette, true);
            }
        }

        /// <summary>
        /// Called when the PaletteColumnsCount changes.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The event data.</param>
		private static void OnPaletteColumnsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colorPaletteView = d as RadColorPaletteView;
            if (colorPaletteView != null)
            {
                // This writes back the value that was just set. The useful step is the panel
                // refresh that follows.
                colorPaletteView.SetCurrentValue(PaletteColumnsCountProperty, (int)e.NewValue);
                colorPaletteView.SetItemsPanel();
            }
        }

        /// <summary>
        /// Called when the PaletteOrientation changes.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The event data.</param>
		private static void OnPaletteOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colorPaletteView = d as RadColorPaletteView;
            if (colorPaletteView != null)
            {
                // This writes back the value that was just set, then refreshes the panel.
                colorPaletteView.SetCurrentValue(PaletteOrientationProperty, (Orientation)e.NewValue);
                colorPaletteView.SetItemsPanel();
            }
        }

        private static DataTemplate GetContentTemplate(string colorPath)
        {
            DataTemplate dataTemplate = null;
            dataTemplate = new DataTemplate();
            // Each item is drawn as a Rectangle whose Fill is the bound Color converted to a
            // brush.
            FrameworkElementFactory rectFactory = new FrameworkElementFactory(typeof(Rectangle));
            Binding binding = new Binding()
                                 {
                                     Path = new PropertyPath(colorPath),
                                     Converter = colorToBrushConverterInstance
                                 };
            rectFactory.SetBinding(Shape.FillProperty, binding);
            dataTemplate.VisualTree = rectFactory;
            // A template is sealed before use, which makes it read-only afterward.
            dataTemplate.Seal();
            return dataTemplate;
        }

        private void SetDefaultStyleKey()
        {
            Theme theme = StyleManager.GetTheme(this);
            this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(theme, typeof(RadColorPaletteView));
        }

        private void SetPaletteItemPositionState(RadColorPaletteViewItem paletteItem)
        {
            // A count of 0 would divide by zero in the checks below, so states are left at their
            // defaults.
            if (this.PaletteColumnsCount == 0)
            {
                return;
            }

            // Fewer items than columns, or exactly one row, means every item is Single. For
            // example, 10 items in 10 columns gives 10 / 10 = 1 and the count check matches.
            if (this.PaletteColumnsCount == this.Items.Count || this.Items.Count / this.PaletteColumnsCount == 0)
            {
                paletteItem.PositionState = PositionState.Single;
                return;
            }

            // In horizontal flow, the first row is Top and the last row is Bottom. With 20 items
            // in 10 columns, indexes 0–9 are Top and 10–19 are Bottom.
            if (this.PaletteOrientation == Orientation.Horizontal)
            {
                if (elementNumber < this.PaletteColumnsCount)
                {
                    paletteItem.PositionState = PositionState.Top;
                }
                else if (elementNumber > this.Items.Count - this.PaletteColumnsCount - 1)
                {
                    paletteItem.PositionState = PositionState.Bottom;
                }
                else
                {
                    paletteItem.PositionState = PositionState.Middle;
                }
            }
            else
            {
                // In vertical flow, items fill a column of Items.Count / columns rows before
                // moving on. With 216 items in 18 columns there are 12 rows, so indexes 0, 12 and
                // 24 are Top and 11, 23 and 35 are Bottom.
                if (elementNumber % (this.Items.Count / this.PaletteColumnsCount) == 0)
                {
                    paletteItem.PositionState = PositionState.Top;
                }
                else if ((elementNumber + 1) % (this.Items.Count / this.PaletteColumnsCount) == 0)
                {
                    paletteItem.PositionState = PositionState.Bottom;
                }
                else
                {
                    paletteItem.PositionState = PositionState.Middle;
                }   
            }
            // This advances only after a positioned item, so the early returns above do not count.
            elementNumber++;
        }

        /// <summary>
        /// Occurs when the layout changes in the element.
        /// </summary>
        /// <param name="sender">The <see cref="ItemsPresenter"/> that layout changed.</param>
        /// <param name="e">The event data.</param>
        private void ItemsPresenter_LayoutUpdated(object sender, EventArgs e)
        {
            if (itemsPresenter != null)
            {
                // The handler detaches itself so the panel is configured once, not on every layout
                // pass.
                itemsPresenter.LayoutUpdated -= ItemsPresenter_LayoutUpdated;
                SetItemsPanel();
            }
        }

        private void BindToBaseTypedPalette(string paletteName)
        {
            ColorPaletteBase paletteObject =
                (ColorPaletteBase)this.GetType().Assembly.CreateInstance(paletteName);
            // The column count is set before ItemsSource so new containers see the palette's
            // column count.
            this.PaletteColumnsCount = paletteObject.ColumnsCount;
            this.ItemsSource = paletteObject.GetColors();
            this.PaletteOrientation = paletteObject.ItemsFlow;
            this.SetItemsPanel();
        }

        private void BindToOfficeTypedPalette(bool isMainPalette, string paletteName)
        {
            OfficeColorPalette paletteObject =
                (OfficeColorPalette)this.GetType().Assembly.CreateInstance(paletteName);
            // The column count and flow are set before ItemsSource so the new containers compute
            // positions with them.
            this.PaletteColumnsCount = paletteObject.ColumnsCount;
            this.PaletteOrientation = paletteObject.ItemsFlow;
            this.ItemsSource = isMainPalette ? paletteObject.GetGeneratedColors() : paletteObject.GetHeaderColors();
            this.SetItemsPanel();
        }

        private void SetItemsPanel()
        {
            // Before the template is applied there is nothing to configure. OnApplyTemplate
            // triggers this again after layout.
            if (this.itemsPresenter == null)
            {
                return;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(itemsPresenter);
            RadUniformGrid uniformGrid = null;
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject element = VisualTreeHelper.GetChild(itemsPresenter, i);
                // This matches the exact type only. A subclass of RadUniformGrid used as the panel
                // is not configured.
                if (element.GetType() == typeof(RadUniformGrid))
                {
                    uniformGrid = element as RadUniformGrid;
                    uniformGrid.Columns = this.PaletteColumnsCount;
                    uniformGrid.ChildrenFlow = this.PaletteOrientation;
                }
            }
        }
    }
}
