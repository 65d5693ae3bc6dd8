using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using System.Reflection;
using Telerik.Windows.Controls.ColorPicker;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a selectable list of <see cref="RadColorPaletteViewItem"/> items.
    /// </summary>
    [TelerikToolboxCategory("Input")]
    public class RadColorPaletteView : RadListBox
    {
        /// <summary>
        /// One converter instance is shared by every generated content template.
        /// </summary>
        private static ColorToBrushConverter colorToBrushConverterInstance;
        private ItemsPresenter itemsPresenter;
        private bool isUserInitiatedSelection;
        /// <summary>
        /// Running index of the next container to receive a position state. It is reset when
        /// Palette changes and advanced by SetPaletteItemPositionState, so it assumes containers
        /// are prepared in item order.
        /// </summary>
        private int elementNumber;

        /// <summary>
        /// Identifies the <see cref="Palette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty = DependencyPropertyExtensions.Register("Palette", typeof(ColorPreset),
            typeof(RadColorPaletteView), new PropertyMetadata(ColorPreset.Office, OnPalettePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="PaletteColumnsCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteColumnsCountProperty = DependencyPropertyExtensions.Register("PaletteColumnsCount", typeof(int), typeof(RadColorPaletteView), new PropertyMetadata(10, OnPaletteColumnsCountPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="PaletteOrientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteOrientationProperty = DependencyPropertyExtensions.Register("PaletteOrientation", typeof(Orientation), typeof(RadColorPaletteView), new PropertyMetadata(Orientation.Vertical, OnPaletteOrientationPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ColorPropertyPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorPropertyPathProperty = DependencyProperty.Register("ColorPropertyPath", typeof(string), typeof(RadColorPaletteView), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Initializes a new instance of the <see cref="RadColorPaletteView"/> class.
        /// </summary>
        public RadColorPaletteView()
        {
        }

        static RadColorPaletteView()
        {
            colorToBrushConverterInstance = new ColorToBrushConverter();            
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorPaletteView), new FrameworkPropertyMetadata(typeof(RadColorPaletteView)));            
        }

        /// <summary>
        /// Gets or sets the path to color property in the source object. 
        /// </summary>
        /// <value>The color property path. The default value is string.Empty.</value>
        /// <remarks>If an <see cref="RadColorPaletteView.ItemTemplate"/> is not set the color will be displayed in a ContentPresenter. The ContentTemplate of the ContentPresenter will set a binding to the Content property of the <see cref="RadColorPaletteViewItem"/>. Then this property can be used to set the Color property inside the Fill property of a Rectangle for example. This property inally will set a binding to
        /// the Color property of the <see cref="RadColorPaletteViewItem"/>.
        /// If an <see cref="RadColorPaletteView.ItemTemplate"/> is set this property will not have any effect.
        ///</remarks>
        public string ColorPropertyPath
        {
            get
            {
                return (string)GetValue(ColorPropertyPathProperty);
            }
            set
            {
                SetValue(ColorPropertyPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the color palette (from a predefined collection) as specified by <see cref="ColorPreset"/> enumeration.
        /// </summary>
        /// <value>The palette.</value>
        public ColorPreset Palette
        {
            get
            {
                return (ColorPreset)GetValue(PaletteProperty);
            }
            set
            {
                SetValue(PaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of columns defined in the palette.
        /// </summary>
        /// <value>The palette columns count.</value>
        public int PaletteColumnsCount
        {
            get
            {
                return ((int)GetValue(PaletteColumnsCountProperty));
            }
            set
            {
                SetValue(PaletteColumnsCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the orientation of the palette: vertical or horizontal.
        /// </summary>
        /// <value>The palette orientation.</value>
        public Orientation PaletteOrientation
        {
            get
            {
                return (Orientation)GetValue(PaletteOrientationProperty);
            }
            set
            {
                SetValue(PaletteOrientationProperty, value);
            }
        }

        internal bool IsUserInitiatedSelection
        {
            get { return this.isUserInitiatedSelection; }
            set { this.isUserInitiatedSelection = value; }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        ///</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Default office colors are supplied only when the caller has neither set ItemsSource
            // nor added items directly.
            if (!this.IsLocalValueSet(ItemsControl.ItemsSourceProperty) && this.Items.Count == 0)
            {
                this.ItemsSource = this.GenerateItemsSource();
            }
            // The LayoutUpdated hook exists because the RadUniformGrid panel is not yet a child of
            // the presenter here, so SetItemsPanel has to run after the first layout pass.
            this.itemsPresenter = (ItemsPresenter)this.GetTemplateChild("ItemsPresenter");
            if (this.itemsPresenter != null)
            {
                this.itemsPresenter.LayoutUpdated += new EventHandler(this.ItemsPresenter_LayoutUpdated);
            }
        }

        /// <summary>
        /// Reset the theme used for the control.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Presets are resolved by reflection: a type in this assembly named preset + "Palette"
        /// whose direct base is OfficeColorPalette or ColorPaletteBase. Renaming a palette class or
        /// adding another level of inheritance makes its preset bind nothing.
        /// </summary>
        internal void BindItemsSource(ColorPreset preset, bool isMainPalette)
        {
            Assembly currentAssembly = this.GetType().Assembly;
            Type[] allTypes = currentAssembly.GetTypes();

            // None shows a single transparent swatch. Setting the column count to 0 also makes
            // SetPaletteItemPositionState skip position states.
            if (preset == ColorPreset.None)
            {
                List<Color> colors = new List<Color>();
                colors.Add(Colors.Transparent);
                this.ItemsSource = colors;
                this.PaletteColumnsCount = 0;
                return;
            }

            foreach (Type t in allTypes)
            {
                // if the palette is of "OfficeTyped", bind with <GetPalette()>
                if (t.BaseType == typeof(OfficeColorPalette))
                {
                    // For example, ColorPreset.Trek matches TrekPalette.
                    if (t.Name == preset.ToString() + "Palette")
                    {
                        this.BindToOfficeTypedPalette(isMainPalette, t.FullName);
                    }
                }

                // if the palette is of "Base Typed", bind with <GetColors()>
                else if (t.BaseType == typeof(ColorPaletteBase))
                {
                    if (t.Name == preset.ToString() + "Palette")
                    {
                        this.BindToBaseTypedPalette(t.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the automation peer of the control.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadColorPaletteViewAutomationPeer(this);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item. This method is called by the <see cref="T:System.Windows.Controls.ItemsControl"/> to display the item. 
        ///</summary>
        ///<param name="element">Element used to display the specified item.</param>
        ///<param name="item">Specified item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            RadColorPaletteViewItem paletteItem = element as RadColorPaletteViewItem;

            // A default rectangle template is used only when no ItemTemplate is set.
            if (this.ItemTemplate == null)
            {
                if (item is RadColorPaletteViewItem)
                {
                    paletteItem.Content = paletteItem.Color;
                }
                // A raw Color item is bound directly with an empty path, while other items are
                // bound through ColorPropertyPath.
                string paletteItemColorPropertyPath = item is Color ? String.Empty : this.ColorPropertyPath;
                paletteItem.ContentTemplate = GetContentTemplate(paletteItemColorPropertyPath);
            }

            // This must run once per container in item order, because it uses and advances
            // elementNumber.
            this.SetPaletteItemPositionState(paletteItem);
            paletteItem.ColorPaletteViewControl = this;
        }

        ///<summary>
        ///Implement this method to return true if the specific container is its own container (in other words, it is of the type the control is expecting), or to return false if you need to create a container. Implementing this method has a default behavior implementation of the containers and provides a performance gain for the simplified version of the ItemContainerGenerator.
        ///</summary>
        ///<param name="item">Item to evaluate.</param>
        ///<returns>True if the specific container is its own container, false otherwise.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadColorPaletteViewItem;
        }

        ///<summary>
        ///When implemented in a derived class, creates or identifies the element that is used to display a specified item. 
        ///</summary>
        ///<returns>The element that is used to display the specific item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadColorPaletteViewItem();
        }

        /// <devdoc>
        /// Generates the palette colors.
        ///</devdoc>
        protected virtual IEnumerable GenerateItemsSource()
        {
            // Only the generated shades are returned here, not the header colors.
            OfficePalette colorPalette = new OfficePalette();
            return colorPalette.GetGeneratedColors();
        }

        /// <devdoc>
        /// OnInitialized
        ///</devdoc>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            StyleManager.SetDefaultStyleKey(this, typeof(RadColorPaletteView));
        }

        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorPaletteView palettePicker = d as RadColorPaletteView;
            if (palettePicker != null)
            {
                palettePicker.elementNumber = 0;
                palettePicker.BindItemsSource(palettePicker.Palette, true);
            }
        }

        private static void OnPaletteColumnsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorPaletteView colorPalettePicker = d as RadColorPaletteView;
            if (colorPalettePicker != null)
            {
                // This writes the property's own new value back to itself and then refreshes the
                // panel.
                colorPalettePicker.SetCurrentValue(PaletteColumnsCountProperty, (int)e.NewValue);
                colorPalettePicker.SetItemsPanel();
            }
        }

        private static void OnPaletteOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorPaletteView palettePicker = d as RadColorPaletteView;
            if (palettePicker != null)
            {
                palettePicker.SetCurrentValue(PaletteOrientationProperty, (Orientation)e.NewValue);
                palettePicker.SetItemsPanel();
            }
        }

        /// <summary>
        /// The template is built in code from FrameworkElementFactory and sealed, which is required
        /// before it is used as a ContentTemplate.
        /// </summary>
        private static DataTemplate GetContentTemplate(string colorPath)
        {
            DataTemplate template = null;
            template = new DataTemplate();

            FrameworkElementFactory rectangle = new FrameworkElementFactory(typeof(Rectangle));
            Binding binding = new Binding()
            {
                Path = new PropertyPath(colorPath),
                Converter = colorToBrushConverterInstance
            };
            rectangle.SetBinding(Rectangle.FillProperty, binding);

            template.VisualTree = rectangle;
            template.Seal();
            return template;
        }

        private void SetDefaultStyleKey()
        {
            Theme theme = StyleManager.GetTheme(this);
            this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(theme, typeof(RadColorPaletteView));
        }

        private void SetPaletteItemPositionState(RadColorPaletteViewItem paletteItem)
        {
            // A column count of 0 comes from the None preset and would otherwise cause division by
            // zero below.
            if (this.PaletteColumnsCount == 0)
            {
                return;
            }

            // A palette that fits in a single row (fewer items than columns, or exactly one row)
            // gets Single for every swatch.
            if (this.PaletteColumnsCount == this.Items.Count || this.Items.Count / this.PaletteColumnsCount == 0)
            {
                paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Single;
            }
            else
            {
                if (this.PaletteOrientation == Orientation.Horizontal)
                {
                    // In horizontal flow, rows are filled left to right. For example, with 20
                    // items and 10 columns, items 0–9 are Top and 10–19 are Bottom.
                    if (this.elementNumber < this.PaletteColumnsCount)
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Top;
                    }
                    else if (this.elementNumber > this.Items.Count - this.PaletteColumnsCount - 1)
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Bottom;
                    }
                    else
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Middle;
                    }
                }
                else
                {
                    // In vertical flow, each column holds Items.Count / PaletteColumnsCount
                    // swatches. For example, with 50 items and 10 columns, indices 0, 5, 10, … are
                    // Top and 4, 9, 14, … are Bottom.
                    if (this.elementNumber % (this.Items.Count / this.PaletteColumnsCount) == 0)
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Top;
                    }
                    else if ((this.elementNumber + 1) % (this.Items.Count / this.PaletteColumnsCount) == 0)
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Bottom;
                    }
                    else
                    {
                        paletteItem.PositionState = ColorPicker.PaletteView.PositionState.Middle;
                    }
                }
                this.elementNumber++;
            }
        }

        private void ItemsPresenter_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.itemsPresenter != null)
            {
                // The handler is detached after the first call, so the panel is configured only
                // once from here. Later changes go through the property-change callbacks.
                this.itemsPresenter.LayoutUpdated -= this.ItemsPresenter_LayoutUpdated;
                this.SetItemsPanel();
            }
        }

        private void BindToBaseTypedPalette(string paletteName)
        {
            ColorPaletteBase palette = (ColorPaletteBase)this.GetType().Assembly.CreateInstance(paletteName);
            // The column count is set before ItemsSource, so containers generated for the new
            // items see the new width.
            this.PaletteColumnsCount = palette.ColumnsCount;
            this.ItemsSource = palette.GetColors();
            this.PaletteOrientation = palette.ItemsFlow;
            this.SetItemsPanel();
        }

        private void BindToOfficeTypedPalette(bool isMainPalette, string paletteName)
        {
            OfficeColorPalette palette = (OfficeColorPalette)this.GetType().Assembly.CreateInstance(paletteName);
            this.PaletteColumnsCount = palette.ColumnsCount;
            this.PaletteOrientation = palette.ItemsFlow;
            // The main palette shows the generated shades, and the other palette shows only the
            // header row.
            this.ItemsSource = isMainPalette ? palette.GetGeneratedColors() : palette.GetHeaderColors();
            this.SetItemsPanel();
        }

        private void SetItemsPanel()
        {
            if (this.itemsPresenter == null)
            {
                return;
            }

            // Only a RadUniformGrid that is a direct child of the presenter is updated. The grid
            // created on the previous line is never used unless one is found.
            int childrenCount = VisualTreeHelper.GetChildrenCount(this.itemsPresenter);
            RadUniformGrid uniformPresenter = new RadUniformGrid();
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(this.itemsPresenter, i);
                if (child.GetType() == typeof(RadUniformGrid))
                {
                    uniformPresenter = child as RadUniformGrid;
                    uniformPresenter.Columns = this.PaletteColumnsCount;
                    uniformPresenter.ChildrenFlow = this.PaletteOrientation;
                }
            }
        }
    }
}
