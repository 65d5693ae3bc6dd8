/*
 * Hosts several color palettes (header, standard, main and recent colors) inside a templated
 * content control and keeps one SelectedColor and one SelectedItem consistent across all of them.
 * Template parts are looked up in OnApplyTemplate. Before that, most property-changed callbacks
 * only store values, and the Bind methods apply them once the parts exist. A click in a palette
 * arrives as a routed selection-with-click event: the other palettes' selections are cleared,
 * SelectedItem is set (which in turn updates SelectedColor), then Command runs and ItemClicked is
 * raised. Colors found in no palette go into a recent-colors list capped at the recent palette's
 * column count, and colors chosen before the template exists are queued in pendingRecentColors.
 * Palette items may be Color values or other objects whose color is read by reflection through the
 * property named by ColorPropertyPath.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Primitives;
using System.Linq;


namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control that allows the end-user to select a color for the text, background, and borders for the objects that are contained in an application view. 
    /// </summary>
    [TelerikToolboxCategoryAttribute("Input")]
    public class RadColorSelector : ContentControl, IThemable
    {
        #region Command Dependency properties

        /// <summary>
        /// Identifies the Command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(RadColorSelector), null);

        /// <summary>
        /// Identifies the CommandParameter dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(RadColorSelector), null);

        /// <summary>
        /// Identifies the CommandTarget dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(UIElement), typeof(RadColorSelector), null);
        #endregion Command Dependency properties

        #region Dependency Properties
        /// <summary>
        /// Identifies the PaletteItemsTemplate dependency property
        /// </summary>
        public static readonly DependencyProperty PaletteItemsTemplateProperty = DependencyProperty.Register("PaletteItemsTemplate", typeof(DataTemplate), typeof(RadColorSelector), null);

        /// <summary>
        /// Identifies the MainPaletteColumnsCount dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteColumnsCountProperty = DependencyPropertyExtensions.Register("MainPaletteColumnsCount", typeof(int), typeof(RadColorSelector), new PropertyMetadata(10, OnMainPaletteColumnsCountPropertyChanged));

        /// <summary>
        /// Identifies the MainPaletteOrientation dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteOrientationProperty = DependencyPropertyExtensions.Register("MainPaletteOrientation", typeof(Orientation), typeof(RadColorSelector), new PropertyMetadata(Orientation.Horizontal, OnMainPaletteOrientationPropertyChanged));

        /// <summary>
        /// Identifies the StandardPaletteProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteProperty = DependencyProperty.Register("StandardPalette", typeof(ColorPreset), typeof(RadColorSelector), new PropertyMetadata(ColorPreset.Standard, OnStandartPalettePropertyChanged));

        /// <summary>
        /// Identifies the HeaderPaletteProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteProperty = DependencyProperty.Register("HeaderPalette", typeof(ColorPreset), typeof(RadColorSelector), new PropertyMetadata(ColorPreset.Office, OnHeaderPalettePropertyChanged));

        /// <summary>
        /// Identifies the MainPalette dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteProperty = DependencyProperty.Register("MainPalette", typeof(ColorPreset), typeof(RadColorSelector), new PropertyMetadata(ColorPreset.Office, OnPalettePropertyChanged));

        /// <summary>
        /// Identifies the SelectedColor dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyPropertyExtensions.Register("SelectedColor", typeof(Color), typeof(RadColorSelector), new PropertyMetadata(Colors.Black, OnSelectedColorPropertyChanged));

        /// <summary>
        /// Identifies the StandardPaletteHeaderText dependency property
        /// </summary>
        public static readonly DependencyProperty StandardPaletteHeaderTextProperty = DependencyProperty.Register("StandardPaletteHeaderText", typeof(string), typeof(RadColorSelector), new PropertyMetadata(LocalizationManager.GetString("ColorSelectorStandardPaletteHeaderText"), null));

        /// <summary>
        /// Identifies the MainPaletteHeaderText dependency property
        /// </summary>
        public static readonly DependencyProperty MainPaletteHeaderTextProperty = DependencyProperty.Register("MainPaletteHeaderText", typeof(string), typeof(RadColorSelector), new PropertyMetadata(LocalizationManager.GetString("ColorSelectorMainPaletteHeaderText"), null));

        /// <summary>
        /// Identifies the NoColorText dependency property
        /// </summary>
        public static readonly DependencyProperty NoColorTextProperty = DependencyProperty.Register("NoColorText", typeof(string), typeof(RadColorSelector), new PropertyMetadata(LocalizationManager.GetString("ColorSelectorAutomaticColorText"), null));

        /// <summary>
        /// Identifies the RecentColorsHeaderText dependency property
        /// </summary>
        public static readonly DependencyProperty RecentColorsHeaderTextProperty = DependencyProperty.Register("RecentColorsHeaderText", typeof(string), typeof(RadColorSelector), new PropertyMetadata(LocalizationManager.GetString("ColorSelectorRecentColorsHeaderText"), null));

        /// <summary>
        /// Identifies the NoColorVisibility dependency property
        /// </summary>
        public static readonly DependencyProperty NoColorVisibilityProperty = DependencyProperty.Register("NoColorVisibility", typeof(Visibility), typeof(RadColorSelector), new PropertyMetadata(Visibility.Visible, OnNoColorVisibilityChanged));

        /// <summary>
        /// Identifies the HeaderPaletteVisibility dependency property
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteVisibilityProperty = DependencyProperty.Register("HeaderPaletteVisibility", typeof(Visibility), typeof(RadColorSelector), new PropertyMetadata(Visibility.Visible, OnHeaderPaletteVisibilityChanged));

        /// <summary>
        /// Identifies the StandardPaletteVisibility dependency property
        /// </summary>
        public static readonly DependencyProperty StandardPaletteVisibilityProperty = DependencyProperty.Register("StandardPaletteVisibility", typeof(Visibility), typeof(RadColorSelector), new PropertyMetadata(Visibility.Visible, OnStandardPaletteVisibilityChanged));

        /// <summary>
        /// Identifies the HeaderPaletteItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteItemsSourceProperty = DependencyProperty.Register("HeaderPaletteItemsSource", typeof(IEnumerable), typeof(RadColorSelector), new PropertyMetadata(null, OnHeaderPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the RecentColorsVisibility dependency property
        /// </summary>
        [Obsolete("This property is obsolete. Use the IsRecentColorsActive property.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static readonly DependencyProperty RecentColorsVisibilityProperty = DependencyProperty.Register("RecentColorsVisibility", typeof(Visibility), typeof(RadColorSelector), new PropertyMetadata(Visibility.Collapsed, OnRecentColorsVisibilityPropertyChanged));

     
        /// <summary>
        /// Identifies the IsRecentColorsActive dependency property
        /// </summary>
        public static readonly DependencyProperty IsRecentColorsActiveProperty = DependencyProperty.Register("IsRecentColorsActive", typeof(bool), typeof(RadColorSelector), new PropertyMetadata(false, OnIsRecentColorsActivePropertyChanged));

        /// <summary>
        /// Identifies the RecentColorsItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty RecentColorsItemsSourceProperty = DependencyProperty.Register("RecentColorsItemsSource", typeof(IEnumerable), typeof(RadColorSelector), new PropertyMetadata(null, OnRecentColorsItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the MainPaletteItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteItemsSourceProperty = DependencyProperty.Register("MainPaletteItemsSource", typeof(IEnumerable), typeof(RadColorSelector), new PropertyMetadata(null, OnMainPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the StandardPaletteItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteItemsSourceProperty = DependencyProperty.Register("StandardPaletteItemsSource", typeof(IEnumerable), typeof(RadColorSelector), new PropertyMetadata(null, OnStandartPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the MainPaletteItemsStyle dependency property
        /// </summary>
        public static readonly DependencyProperty MainPaletteItemsStyleProperty = DependencyProperty.Register("MainPaletteItemsStyle", typeof(Style), typeof(RadColorSelector), new PropertyMetadata(null, OnMainPaletteItemsStylePropertyChanged));

        /// <summary>
        /// Identifies the AutomaticColor dependency property.
        /// </summary>
        public static readonly DependencyProperty AutomaticColorProperty = DependencyProperty.Register("AutomaticColor", typeof(Color), typeof(RadColorSelector), new PropertyMetadata(Colors.Black, OnAutomaticColorPropertyChanged));

        /// <summary>
        /// Identifies the AdditionalContent dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(RadColorSelector), new PropertyMetadata(null, OnAdditionalContentOrContentTemplatePropertyChanged));

        /// <summary>
        /// Identifies the AdditionalContentTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentTemplateProperty = DependencyProperty.Register("AdditionalContentTemplate", typeof(DataTemplate), typeof(RadColorSelector), new PropertyMetadata(null, OnAdditionalContentOrContentTemplatePropertyChanged));
        
        /// <summary>
        /// Identifies the ColorPropertyPath dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorPropertyPathProperty = DependencyProperty.Register("ColorPropertyPath", typeof(string), typeof(RadColorSelector), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the SelectedItem dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadColorSelector), new PropertyMetadata(null, OnSelectedItemPropertyChnaged));

        #endregion Dependency Properties

        #region Events
        /// <summary>
        /// Occurs when the selected color of the control has changed.
        /// </summary>
        public event EventHandler SelectedColorChanged;

        /// <summary>
        /// Occurs when the selected item of the control has changed.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Occurs when the automatic color button is selected and clicked at once.
        /// </summary>
        public event RoutedEventHandler NoColorButtonClicked;

        /// <summary>
        /// Occurs when one of the items from any palette is selected and clicked at once.
        /// </summary>
        public event RoutedEventHandler ItemClicked;
        #endregion Events

        /// <summary>
        /// Border brush of the automatic color button, captured in BindHeaderPalette. It is stored
        /// as object and cast back to Brush when that button is clicked.
        /// </summary>
        private object rectangleBorder;
        /// <summary>
        /// Template part "StandardPaletteBorder". It is shown and hidden together with the standard
        /// palette view.
        /// </summary>
        private Border standardPaletteBorder;
        /// <summary>
        /// Template part "RecentColorsPaletteBorder". It is shown and hidden together with the
        /// recent colors palette view.
        /// </summary>
        private Border recentColorsBorder;
        /// <summary>
        /// Template part "AdditionalContentBorder". It is visible only while additional content or
        /// its template is present.
        /// </summary>
        private Border additionalContentBorder;
        /// <summary>
        /// Stays null until IsRecentColorsActive becomes true. Each later change replaces it with a
        /// new empty collection (true) or null (false). While non-null, it collects SelectedColor
        /// values chosen before the palettes exist, and BindRecentColorsPalette replays them.
        /// </summary>
        private ObservableCollection<Color> pendingRecentColors;
        /// <summary>
        /// Original border brush of the automatic color button, read right after the template is
        /// applied. It is restored whenever the selected color equals AutomaticColor.
        /// </summary>
        private Brush autoColorBorderBrush;

        /// <summary>
        /// Points the default style lookup at this type so the control picks up its own template
        /// rather than the ContentControl one.
        /// </summary>
        static RadColorSelector()
        {
            // Uses WPF's standard DefaultStyleKey override so the theme style keyed by this type
            // is found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorSelector), new FrameworkPropertyMetadata(typeof(RadColorSelector)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadColorSelector"/> class.
        /// </summary>
        public RadColorSelector()
        {
            // The true argument (handledEventsToo) makes clicks on items inside the palettes reach
            // OnSelectionWithClick even after an inner list has marked the routed event handled.
            this.AddHandler(RadListBox.SelectionChangedWithClickEvent, new EventHandler<RadRoutedEventArgs>(this.OnSelectionWithClick), true);
        }
        /// <summary>
        /// Gets or sets property path for the color binding when using complex data sources
        /// </summary>
        public string ColorPropertyPath
        {
            // FindColorInBusinessItem matches this value exactly against the names of the item
            // type's public properties. The property it names must return a Color, or the cast
            // there throws.
            get
            {
                return (string)this.GetValue(RadColorSelector.ColorPropertyPathProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.ColorPropertyPathProperty, value);
            }
        }

        #region Command properties

        /// <summary>
        /// Gets or sets the command associated with this RadColorSelector. 
        /// The command will be executed every time the SelectedColor is changed.
        /// </summary>
        [TypeConverter(typeof(CommandConverter))]
        public ICommand Command
        {
            // Run by ExecuteCommand only from the palette click handler and from the automatic
            // color button, and there only when the click changed the color. Setting SelectedColor
            // from code does not run it.
            get
            {
                return (ICommand)this.GetValue(RadColorSelector.CommandProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command parameter that is maintained by this RadColorSelector.
        /// </summary>
        public object CommandParameter
        {
            // Passed both to CanExecute and to Execute, for routed and plain commands alike.
            get
            {
                return GetValue(RadColorSelector.CommandParameterProperty);
            }
            set
            {
                SetValue(RadColorSelector.CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command target that is maintained by this RadColorSelector.
        /// </summary>
        public UIElement CommandTarget
        {
            // Used only for RoutedCommand. When this is null, the selector itself is the target.
            get
            {
                return (UIElement)GetValue(RadColorSelector.CommandTargetProperty);
            }
            set
            {
                SetValue(RadColorSelector.CommandTargetProperty, value);
            }
        }
        #endregion Command properties

        /// <summary>
        /// Gets or sets the content that is displayed below the different color palettes.
        /// </summary>
        public object AdditionalContent
        {
            // Its change callback shows or collapses additionalContentBorder based only on whether
            // the new value is null.
            get
            {
                return GetValue(RadColorSelector.AdditionalContentProperty);
            }
            set
            {
                SetValue(RadColorSelector.AdditionalContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ItemTemplate that is displayed below the different color palettes.
        /// </summary>
        public DataTemplate AdditionalContentTemplate
        {
            // Shares the change callback with AdditionalContent, so setting only a template also
            // makes the border visible.
            get
            {
                return (DataTemplate)GetValue(RadColorSelector.AdditionalContentTemplateProperty);
            }
            set
            {
                SetValue(RadColorSelector.AdditionalContentTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate that is used when displaying the colors in all palletes.
        /// </summary>
        public DataTemplate PaletteItemsTemplate
        {
            // Declared without a change callback, so nothing in this class pushes it to the
            // palette views.
            get
            {
                return (DataTemplate)GetValue(RadColorSelector.PaletteItemsTemplateProperty);
            }
            set
            {
                SetValue(RadColorSelector.PaletteItemsTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the column number of the main pallete.
        /// </summary>
        /// <value>The main pallete columns count. </value>
        public int MainPaletteColumnsCount
        {
            // Defaults to 10. It is copied to MainPalettesView.PaletteColumnsCount on every change
            // and again in BindMainPalette.
            get
            {
                return (int)GetValue(RadColorSelector.MainPaletteColumnsCountProperty);
            }
            set
            {
                SetValue(RadColorSelector.MainPaletteColumnsCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the orientation of the main pallete.
        /// </summary>
        /// <value>The main palette orientation.</value>
        public Orientation MainPaletteOrientation
        {
            // Defaults to Horizontal. It is copied to MainPalettesView.PaletteOrientation on
            // change and in BindMainPalette.
            get
            {
                return (Orientation)GetValue(RadColorSelector.MainPaletteOrientationProperty);
            }
            set
            {
                SetValue(RadColorSelector.MainPaletteOrientationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the style for the items in the main palette.
        /// </summary>
        public Style MainPaletteItemsStyle
        {
            // Becomes the main palette view's ItemContainerStyle; the other palettes are
            // unaffected.
            get
            {
                return (Style)GetValue(RadColorSelector.MainPaletteItemsStyleProperty);
            }
            set
            {
                SetValue(RadColorSelector.MainPaletteItemsStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        /// <value>The selected color.</value>
        public Color SelectedColor
        {
            // Defaults to black. Every change runs OnSelectedColorChanged, which updates the
            // recent colors, the palette selections and the automatic button's border.
            get
            {
                return (Color)GetValue(RadColorSelector.SelectedColorProperty);
            }
            set
            {
                SetValue(RadColorSelector.SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header text of the recent colors palette.
        /// </summary>
        public string RecentColorsHeaderText
        {
            get
            {
                return (string)GetValue(RadColorSelector.RecentColorsHeaderTextProperty);
            }
            set
            {
                SetValue(RadColorSelector.RecentColorsHeaderTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the recent colors palette should be visible or not. 
        /// </summary>
        public bool IsRecentColorsActive
        {
            // Defaults to false, which keeps the recent colors palette collapsed and leaves no
            // pending queue. Turning it on creates an empty pending queue and shows the palette if
            // the template is applied.
            get
            {
                return (bool)GetValue(RadColorSelector.IsRecentColorsActiveProperty);
            }
            set
            {
                SetValue(RadColorSelector.IsRecentColorsActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header text of the standart palette.
        /// </summary>
        public string StandardPaletteHeaderText
        {
            get
            {
                return (string)this.GetValue(RadColorSelector.StandardPaletteHeaderTextProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.StandardPaletteHeaderTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header text of the main palette.
        /// </summary>
        public string MainPaletteHeaderText
        {
            get
            {
                return (string)this.GetValue(RadColorSelector.MainPaletteHeaderTextProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.MainPaletteHeaderTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text of the automatic color button.
        /// </summary>
        public string NoColorText
        {
            get
            {
                return (string)this.GetValue(RadColorSelector.NoColorTextProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.NoColorTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether the automatic color button should be visible or not. 
        /// </summary>
        public Visibility NoColorVisibility
        {
            // Only Visible shows the automatic color button. Hidden and Collapsed both collapse
            // it.
            get
            {
                return (Visibility)GetValue(RadColorSelector.NoColorVisibilityProperty);
            }
            set
            {
                SetValue(RadColorSelector.NoColorVisibilityProperty, value);
            }
        }

        /// <summary>
        /// This property is obsolete. Use the IsRecentColorsActive property.
        /// </summary>
        [Obsolete("This property is obsolete. Use the IsRecentColorsActive property.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Visibility RecentColorsVisibility
        {
            // Its callback copies the value straight to the recent colors border and view,
            // bypassing IsRecentColorsActive.
            get
            {
                return (Visibility)GetValue(RadColorSelector.RecentColorsVisibilityProperty);
            }
            set
            {
                SetValue(RadColorSelector.RecentColorsVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the standard palette should be visible or not.
        /// </summary>
        public Visibility StandardPaletteVisibility
        {
            // Copied to both the standard palette view and standardPaletteBorder, so the border
            // and palette hide together.
            get
            {
                return (Visibility)this.GetValue(RadColorSelector.StandardPaletteVisibilityProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.StandardPaletteVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the header palette should be visible or not.
        /// </summary>
        public Visibility HeaderPaletteVisibility
        {
            // Also read once in BindHeaderPalette. When not Visible there, the header palette gets
            // no items bound at all.
            get
            {
                return (Visibility)GetValue(RadColorSelector.HeaderPaletteVisibilityProperty);
            }
            set
            {
                SetValue(RadColorSelector.HeaderPaletteVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the main palette.
        /// </summary>
        /// <value>The type of the pallete.</value>
        public ColorPreset MainPalette
        {
            // Setting this first clears MainPaletteItemsSource and then binds the preset. A preset
            // change therefore replaces any custom main source.
            get
            {
                return (ColorPreset)this.GetValue(RadColorSelector.MainPaletteProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.MainPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the header palette.
        /// </summary>
        /// <value>The type of the pallete.</value>
        public ColorPreset HeaderPalette
        {
            // As with MainPalette, a change clears HeaderPaletteItemsSource before binding the
            // preset.
            get
            {
                return (ColorPreset)GetValue(RadColorSelector.HeaderPaletteProperty);
            }
            set
            {
                SetValue(RadColorSelector.HeaderPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the standard palette.
        /// </summary>
        /// <value>The type of the pallete.</value>
        public ColorPreset StandardPalette
        {
            // A change clears StandardPaletteItemsSource before binding the preset.
            get
            {
                return (ColorPreset)GetValue(RadColorSelector.StandardPaletteProperty);
            }
            set
            {
                SetValue(RadColorSelector.StandardPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the standard color palette ItemsSource.
        /// </summary>
        public IEnumerable StandardPaletteItemsSource
        {
            // When non-null it replaces the StandardPalette preset in BindStandardPalette. When
            // null, the preset is bound instead.
            get
            {
                return (IEnumerable)GetValue(RadColorSelector.StandardPaletteItemsSourceProperty);
            }
            set
            {
                SetValue(RadColorSelector.StandardPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the recent colors palette ItemsSource.
        /// </summary>
        public IEnumerable RecentColorsItemsSource
        {
            // While this is non-null, AddNewRecentColor adds nothing, so the list is fully owned
            // by the caller. Setting it to null swaps in a new empty ObservableCollection<Color>.
            get
            {
                return (IEnumerable)GetValue(RadColorSelector.RecentColorsItemsSourceProperty);
            }

            set
            {
                SetValue(RadColorSelector.RecentColorsItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header color palette ItemsSource.
        /// </summary>
        public IEnumerable HeaderPaletteItemsSource
        {
            // When non-null it replaces the HeaderPalette preset in BindHeaderPalette.
            get
            {
                return (IEnumerable)GetValue(RadColorSelector.HeaderPaletteItemsSourceProperty);
            }
            set
            {
                SetValue(RadColorSelector.HeaderPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the main palette ItemsSource.
        /// </summary>
        public IEnumerable MainPaletteItemsSource
        {
            // When non-null it replaces the MainPalette preset. AreBusinessObjectsUsed inspects
            // only this source's generic type.
            get
            {
                return (IEnumerable)GetValue(RadColorSelector.MainPaletteItemsSourceProperty);
            }
            set
            {
                SetValue(RadColorSelector.MainPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the automatic color.
        /// </summary>
        public Color AutomaticColor
        {
            // Compared with SelectedColor to decide whether the automatic button looks selected.
            // AddNewRecentColor never adds this color to the recent list.
            get { return (Color)GetValue(RadColorSelector.AutomaticColorProperty); }
            set { SetValue(RadColorSelector.AutomaticColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SelectedItem.
        /// </summary>
        public object SelectedItem
        {
            // Can be a Color or a business object. Its change raises SelectedItemChanged and, when
            // the item holds a different color, updates SelectedColor.
            get
            {
                return this.GetValue(RadColorSelector.SelectedItemProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.SelectedItemProperty, value);
            }
        }

        #region ControlParts

        /// <summary>
        /// Template part "HeaderPalette". It is null until OnApplyTemplate runs.
        /// </summary>
        internal RadColorPaletteView HeaderPalettesView { get; set; }

        /// <summary>
        /// Template part "StandartPalette". It is null until OnApplyTemplate runs.
        /// </summary>
        internal RadColorPaletteView StandartPalettesView { get; set; }

        /// <summary>
        /// Template part "MainPalette". Several methods treat a null here as meaning the template
        /// is not applied yet.
        /// </summary>
        internal RadColorPaletteView MainPalettesView { get; set; }

        /// <summary>
        /// Template part "RecentColorsPalette". Its ItemsSource is never left null once bound.
        /// </summary>
        internal RadColorPaletteView RecentColorsPalettesView { get; set; }

        /// <summary>
        /// Non-null only while the recent palette's ItemsSource is an
        /// ObservableCollection&lt;Color&gt;, as it is when RecentColorsItemsSource is null.
        /// AddNewRecentColor uses it only in that case.
        /// </summary>
        internal ObservableCollection<Color> RecentColorsCollection
        {
            get
            {
                return RecentColorsPalettesView.ItemsSource as ObservableCollection<Color>;
            }
        }

        /// <summary>
        /// Template part "PaletteHeader", the automatic color button. The code checks it for null
        /// everywhere because a template may leave it out.
        /// </summary>
        internal RadButton HeaderContent { get; set; }
        #endregion

        /// <summary>
        /// Restores the control's own default style key when a theme is reset.
        /// </summary>
        void IThemable.ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorSelector));
        }

        /// <summary>
        /// Builds the visual tree and binds the template parts of the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call comes first so GetTemplateChild can find the parts of the newly
            // applied template.
            base.OnApplyTemplate();
            this.BindXamlElements();
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> implementations for the Silverlight automation infrastructure.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> that is used for the Silverlight automation infrastructure.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Gives UI automation a selector-specific peer.
            return new RadColorSelectorAutomationPeer(this);
        }

        /// <summary>
        /// Raises the RadColorSelector.SelectedColorChanged event.
        /// </summary>
        protected virtual void OnSelectedColorChanged()
        {
            // The event is raised before any palette or selection syncing, so handlers still see
            // the previous SelectedItem and palette selection.
            if (this.SelectedColorChanged != null)
            {
                this.SelectedColorChanged(this, EventArgs.Empty);
            }

            // Searches by color value in this order: main, header, standard, recent. The first
            // palette holding the color wins.
            RadColorPaletteView palette = FindPaletteContainingColor(SelectedColor);

            // Without the main palette view the template is not applied yet. The color is only
            // queued, and BindRecentColorsPalette replays it later.
            if (this.MainPalettesView == null)
            {
                AddPendingRecentColor();
            }
            else
            {
                // A color that no palette holds becomes a recent color. For example, setting an
                // arbitrary color from code adds it at the front of the recent list.
                if (palette == null)
                {
                    AddNewRecentColor(SelectedColor);
                }
                else if (palette == RecentColorsPalettesView)
                {
                    // A color already in the recent list is selected there and is not reinserted.
                    RecentColorsPalettesView.SelectedItem = SelectedColor;
                }
                else
                {
                    // With plain Color palettes, setting SelectedItem to the color lets
                    // OnSelectedItemChanged select the matching palette entry. Its color equals
                    // SelectedColor, so SelectedColor is not set again.
                    if (this.AreBusinessObjectsUsed() == false)
                    {
                        this.SelectedItem = this.SelectedColor;
                    }
                }    
            }

            // Refreshes the automatic button's border. When the new color equals AutomaticColor,
            // this also clears every palette selection.
            if (this.HeaderContent != null) 
            {
                this.HandleAutomaticColorButtonSelection();
            }

            // Drops a SelectedItem whose color no longer matches. For example, an item holding red
            // stays selected after SelectedColor becomes red but is cleared after it becomes blue.
            if (this.SelectedItem != null)
            {
                Color? color = this.FindColorInBusinessItem(this.SelectedItem);
                if (!color.HasValue || color.Value != this.SelectedColor)
                {
                    this.SelectedItem = null;
                    // The clearing needs all four palette views, so it only runs once the template
                    // is applied. The recent palette is excluded because the next block handles
                    // it.
                    if (this.MainPalettesView != null)
                    {
                        this.ClearSelectionFromOtherPallettes(this.RecentColorsPalettesView);
                    }
                }
            }

            // Applies the same rule to the recent palette's own selection, which SelectedItem does
            // not track.
            if (this.RecentColorsPalettesView != null)
            {
                if (this.RecentColorsPalettesView.SelectedItem != null)
                {
                    Color? color = this.FindColorInBusinessItem(this.RecentColorsPalettesView.SelectedItem);
                    if (!color.HasValue || color.Value != this.SelectedColor)
                    {
                        this.RecentColorsPalettesView.SelectedItem = null;                        
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"></see> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"></see> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"></see> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The default style key is set again here, after base initialization, as StyleManager
            // expects.
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorSelector));
        }

        /// <summary>
        /// Forwards every SelectedColor change to the instance method, including changes made by
        /// the control itself.
        /// </summary>
        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector selector = d as RadColorSelector;
            if (selector != null)
            {
                selector.OnSelectedColorChanged();
            }
        }

        /// <summary>
        /// Forwards every SelectedItem change to OnSelectedItemChanged.
        /// </summary>
        private static void OnSelectedItemPropertyChnaged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector selector = d as RadColorSelector;
            if (selector != null)
            {
                selector.OnSelectedItemChanged();
            }
        }

        /// <summary>
        /// Clearing MainPaletteItemsSource first fires its own callback, which empties the view and
        /// resyncs SelectedItem. The preset is then bound with true as the second argument, while
        /// the header and standard palettes pass false.
        /// </summary>
        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            radColorSelector.MainPaletteItemsSource = null;
            if (radColorSelector != null && radColorSelector.MainPalettesView != null)
            {
                radColorSelector.MainPalettesView.BindItemsSource(radColorSelector.MainPalette, true);
            }
        }

        /// <summary>
        /// Same sequence as the main palette: the custom source is cleared, then the
        /// StandardPalette preset is bound once the view exists.
        /// </summary>
        private static void OnStandartPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            radColorSelector.StandardPaletteItemsSource = null;
            if (radColorSelector != null && radColorSelector.StandartPalettesView != null)
            {
                radColorSelector.StandartPalettesView.BindItemsSource(radColorSelector.StandardPalette, false);
            }
        }

        /// <summary>
        /// Same sequence for the header palette: the custom source is cleared, then the
        /// HeaderPalette preset is bound.
        /// </summary>
        private static void OnHeaderPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            radColorSelector.HeaderPaletteItemsSource = null;
            if (radColorSelector.HeaderPalettesView != null && radColorSelector.HeaderPalettesView != null)
            {
                radColorSelector.HeaderPalettesView.BindItemsSource(radColorSelector.HeaderPalette, false);
            }
        }

        /// <summary>
        /// A null source is replaced with a fresh empty collection, so RecentColorsCollection stays
        /// usable for AddNewRecentColor.
        /// </summary>
        private static void OnRecentColorsItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.RecentColorsPalettesView != null)
            {
                radColorSelector.RecentColorsPalettesView.ItemsSource = e.NewValue == null ? new ObservableCollection<Color>() : (IEnumerable)e.NewValue;
                // After any source swap, a SelectedItem that is in none of the four sources is
                // cleared.
                radColorSelector.SyncSelectedItemOnSourceCollectionChanged();
            }
        }

        private static void OnStandartPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.StandartPalettesView != null)
            {
                // A null source here leaves the view empty; the preset is only rebound when
                // StandardPalette changes.
                radColorSelector.StandartPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                radColorSelector.SyncSelectedItemOnSourceCollectionChanged();
            }
        }

        private static void OnMainPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.MainPalettesView != null)
            {
                // Setting the view's ItemsSource directly bypasses the preset, as BindMainPalette
                // does.
                radColorSelector.MainPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                radColorSelector.SyncSelectedItemOnSourceCollectionChanged();
            }
        }

        private static void OnHeaderPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.HeaderPalettesView != null)
            {
                // Before the template exists the value is only stored, and BindHeaderPalette
                // applies it later.
                radColorSelector.HeaderPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                radColorSelector.SyncSelectedItemOnSourceCollectionChanged();
            }
        }

        /// <summary>
        /// Maps the three Visibility values to two: only Visible shows the button.
        /// </summary>
        private static void OnNoColorVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.HeaderContent != null)
            {
                if (radColorSelector.NoColorVisibility == Visibility.Visible)
                {
                    radColorSelector.HeaderContent.Visibility = Visibility.Visible;
                }
                else
                {
                    radColorSelector.HeaderContent.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Copies the visibility as given, including Hidden, but does not bind items. If
        /// HeaderPaletteVisibility was not Visible when the template was applied, the palette shows
        /// with no items.
        /// </summary>
        private static void OnHeaderPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.HeaderPalettesView != null)
            {
                radColorSelector.HeaderPalettesView.Visibility = (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// standardPaletteBorder is assumed present whenever the standard palette view is.
        /// </summary>
        private static void OnStandardPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.StandartPalettesView != null)
            {
                radColorSelector.StandartPalettesView.Visibility = (Visibility)e.NewValue;
                radColorSelector.standardPaletteBorder.Visibility = (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// The value is not checked here; the palette view receives it unchanged.
        /// </summary>
        private static void OnMainPaletteColumnsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.MainPalettesView != null)
            {
                radColorSelector.MainPalettesView.PaletteColumnsCount = (int)e.NewValue;
            }
        }

        /// <summary>
        /// recentColorsBorder is assumed present whenever the recent palette view is.
        /// </summary>
        private static void OnRecentColorsVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.RecentColorsPalettesView != null)
            {
                radColorSelector.recentColorsBorder.Visibility = (Visibility)e.NewValue;
                radColorSelector.RecentColorsPalettesView.Visibility = (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// The queue is recreated on every change: true gives a new empty queue, false discards any
        /// queued colors.
        /// </summary>
        private static void OnIsRecentColorsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            bool isRecentColorsActive = (bool)e.NewValue;
            radColorSelector.pendingRecentColors = isRecentColorsActive ? new ObservableCollection<Color>() : null;
            if (radColorSelector != null && radColorSelector.RecentColorsPalettesView != null)
            {
                // Maps true to Visible and false to Collapsed for both the border and the palette
                // view.
                var visibility = isRecentColorsActive ? Visibility.Visible : Visibility.Collapsed;
                radColorSelector.recentColorsBorder.Visibility = visibility;
                radColorSelector.RecentColorsPalettesView.Visibility = visibility;
            }
        }

        /// <summary>
        /// Takes effect only after the template is applied; before that, BindMainPalette applies
        /// the stored value.
        /// </summary>
        private static void OnMainPaletteOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.MainPalettesView != null)
            {
                radColorSelector.MainPalettesView.PaletteOrientation = (Orientation)e.NewValue;
            }
        }

        /// <summary>
        /// Only the main palette view's containers are restyled.
        /// </summary>
        private static void OnMainPaletteItemsStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null && radColorSelector.MainPalettesView != null)
            {
                radColorSelector.MainPalettesView.ItemContainerStyle = (Style)e.NewValue;
            }
        }

        /// <summary>
        /// Looks only at the changed property's new value. SetAdditionalContentVisibility, by
        /// contrast, checks both content and template.
        /// </summary>
        private static void OnAdditionalContentOrContentTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector additionalContent = d as RadColorSelector;
            if (additionalContent != null && additionalContent.additionalContentBorder != null)
            {
                additionalContent.additionalContentBorder.Visibility = e.NewValue != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void OnAutomaticColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radColorSelector = d as RadColorSelector;
            if (radColorSelector != null)
            {
                radColorSelector.AutomaticColor = (Color)e.NewValue;
            }
        }

        /// <summary>
        /// Compares with object reference equality, so a match means the same instance, not an
        /// equal value.
        /// </summary>
        private static bool PaletteContainsObjectInSource(RadColorPaletteView palette, object businessItem)
        {
            if (palette != null && palette.ItemsSource != null)
            {
                foreach(object item in palette.ItemsSource)
                {
                    if (item == businessItem)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports false when all three palette sources are null. Otherwise it reports true only
        /// when the main source's type has generic arguments and the first of them is not Color.
        /// For example, List&lt;Item&gt; gives true, ObservableCollection&lt;Color&gt; gives false,
        /// and an array (no generic arguments) gives false.
        /// </summary>
        private bool AreBusinessObjectsUsed()
        {
            if (this.MainPaletteItemsSource == null && this.HeaderPaletteItemsSource == null && this.StandardPaletteItemsSource == null)
            {
                return false;
            }

            if (this.MainPaletteItemsSource != null) 
            {            
                Type[] types = this.MainPaletteItemsSource.GetType().GetGenericArguments();

                if (types.Count() > 0 && types[0] != typeof(Color))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Routed commands go to CommandTarget, or to the selector when that is null. Any other
        /// ICommand gets only the parameter. Either kind runs only if CanExecute returns true for
        /// CommandParameter.
        /// </summary>
        private void ExecuteCommand()
        {
            var routedCommand = this.Command as RoutedCommand;
            if (routedCommand != null)
            {
                if (this.CommandCanExecute(routedCommand))
                {
                    routedCommand.Execute(this.CommandParameter, this.CommandTarget ?? this);
                }
            }
            else
            {
                var command = this.Command;
                if (command != null && this.CommandCanExecute(command))
                {
                    command.Execute(this.CommandParameter);
                }
            }
        }

        private bool CommandCanExecute(ICommand command)
        {
            // Overload for plain commands: CanExecute receives only CommandParameter.
            return command.CanExecute(this.CommandParameter);
        }

        private bool CommandCanExecute(RoutedCommand routedCommand)
        {
            // Overload for routed commands: uses the same target fallback as Execute, so the check
            // and the run address the same element.
            return routedCommand.CanExecute(this.CommandParameter, this.CommandTarget ?? this);
        }

        /// <summary>
        /// Applies NoColorVisibility to the button after the template is applied. The button stays
        /// visible only for Visible.
        /// </summary>
        private void BindHeader()
        {
            bool visibility = (this.NoColorVisibility == Visibility.Visible);
            if (this.HeaderContent != null)
            {
                if (visibility)
                {
                    this.HeaderContent.Visibility = Visibility.Visible;
                }
                else
                {
                    this.HeaderContent.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Called on each template application. MainPalette, HeaderPalette, StandartPalette and
        /// RecentColorsPalette, plus the StandardPaletteBorder and AdditionalContentBorder parts,
        /// are used without null checks. The order matters: the three palettes get their sources
        /// before pending recent colors are replayed against them, and selection sync runs last,
        /// once every source is in place.
        /// </summary>
        private void BindXamlElements()
        {
            this.MainPalettesView = this.GetTemplateChild("MainPalette") as RadColorPaletteView;
            this.StandartPalettesView = this.GetTemplateChild("StandartPalette") as RadColorPaletteView;
            this.HeaderPalettesView = this.GetTemplateChild("HeaderPalette") as RadColorPaletteView;
            this.RecentColorsPalettesView = this.GetTemplateChild("RecentColorsPalette") as RadColorPaletteView;
            this.HeaderContent = this.GetTemplateChild("PaletteHeader") as RadButton;

            if (this.HeaderContent != null)
            {
                // Captured before anything changes the border, so
                // HandleAutomaticColorButtonSelection can restore the template's own brush.
                this.autoColorBorderBrush = this.HeaderContent.BorderBrush;
            }

            this.standardPaletteBorder = this.GetTemplateChild("StandardPaletteBorder") as Border;
            this.recentColorsBorder = this.GetTemplateChild("RecentColorsPaletteBorder") as Border;
            this.additionalContentBorder = this.GetTemplateChild("AdditionalContentBorder") as Border;

            this.BindMainPalette();
            this.BindHeaderPalette();
            this.BindStandardPalette();
            // Adds the current SelectedColor to the pending queue (when one exists) just before
            // BindRecentColorsPalette replays it.
            this.AddPendingRecentColor();
            this.BindRecentColorsPalette();
            this.BindPaletteViewEvents();
            this.BindHeader();
            this.SetAdditionalContentVisibility();
            this.SyncSelectionInPalettes();
            this.HandleAutomaticColorButtonSelection();
        }

        /// <summary>
        /// PaletteColumnsCount and PaletteOrientation are applied before items are bound.
        /// </summary>
        private void BindMainPalette()
        {
            this.MainPalettesView.PaletteColumnsCount = this.MainPaletteColumnsCount;
            this.MainPalettesView.PaletteOrientation = this.MainPaletteOrientation;

            // A custom source wins. The preset is bound only when MainPaletteItemsSource is null.
            if (this.MainPaletteItemsSource == null)
            {              
                this.MainPalettesView.BindItemsSource(this.MainPalette, true);
            }

            if (this.MainPaletteItemsSource != null)
            {
                this.MainPalettesView.ItemsSource = this.MainPaletteItemsSource;
            }
        }

        /// <summary>
        /// When the palette is not Visible, no items are bound, not even the preset.
        /// </summary>
        private void BindHeaderPalette()
        {
            if (this.HeaderPaletteVisibility == Visibility.Visible)
            {
                this.HeaderPalettesView.Visibility = Visibility.Visible;
                if (this.HeaderPaletteItemsSource == null)
                {
                    this.HeaderPalettesView.BindItemsSource(this.HeaderPalette, false);
                }
                if (this.HeaderPaletteItemsSource != null)
                {
                    this.HeaderPalettesView.ItemsSource = this.HeaderPaletteItemsSource;
                }
            }
            else
            {
                this.HeaderPalettesView.Visibility = Visibility.Collapsed;
            }

            if (this.HeaderContent != null)
            {
                // Called after HeaderContent is set in BindXamlElements, so this reads the same
                // template brush as autoColorBorderBrush.
                this.rectangleBorder = HeaderContent.BorderBrush;
            }
        }

        /// <summary>
        /// standardPaletteBorder must exist here, because both branches set its visibility.
        /// </summary>
        private void BindStandardPalette()
        {
            if (this.StandardPaletteVisibility == Visibility.Visible)
            {
                this.StandartPalettesView.Visibility = Visibility.Visible;
                this.standardPaletteBorder.Visibility = Visibility.Visible;
                if (this.StandardPaletteItemsSource == null)
                {
                    this.StandartPalettesView.BindItemsSource(this.StandardPalette, false);
                }
                else
                {
                    this.StandartPalettesView.ItemsSource = this.StandardPaletteItemsSource;
                }
            }
            else
            {
                this.StandartPalettesView.Visibility = Visibility.Collapsed;
                this.standardPaletteBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The recent palette always ends up with a non-null source. A custom
        /// RecentColorsItemsSource is used as given.
        /// </summary>
        private void BindRecentColorsPalette()
        {
            this.RecentColorsPalettesView.ItemsSource = this.RecentColorsItemsSource == null ? new ObservableCollection<Color>() : this.RecentColorsItemsSource;

            // Each queued color is replayed only if no palette holds it, either as an item or by
            // color value. AddNewRecentColor inserts at the front, so the last queued color ends
            // up first. The queue itself is not cleared here.
            if (this.pendingRecentColors != null)
            {
                foreach (Color color in pendingRecentColors)
                {
                    if (this.GetFirstPaletteContainingBusinessObject(color) == null && this.FindPaletteContainingColor(color) == null)
                    {
                        this.AddNewRecentColor(color);
                    }
                }
            }
        }

        /// <summary>
        /// Visible when either the content or the template is set, the same rule as the change
        /// callback.
        /// </summary>
        private void SetAdditionalContentVisibility()
        {
            bool isContentValid = this.AdditionalContent != null || this.AdditionalContentTemplate != null;
            this.additionalContentBorder.Visibility = isContentValid ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Subscribes once per template application, to the button just taken from the new
        /// template.
        /// </summary>
        private void BindPaletteViewEvents()
        {
            if (this.HeaderContent != null)
            {
                this.HeaderContent.Click += this.HeaderContentClick;
            }
        }

        /// <summary>
        /// Restores the brush captured in BindHeaderPalette. The color and command change only if
        /// SelectedColor differs from AutomaticColor. Every palette's selection is cleared (null
        /// excludes none), then NoColorButtonClicked is raised with null event args.
        /// </summary>
        private void HeaderContentClick(object sender, RoutedEventArgs e)
        {
            this.HeaderContent.BorderBrush = this.rectangleBorder as Brush;

            if (this.SelectedColor != this.AutomaticColor)
            {
                this.SelectedColor = this.AutomaticColor;
                this.ExecuteCommand();
            }

            this.ClearSelectionFromOtherPallettes(null);

            if (this.NoColorButtonClicked != null)
            {
                this.NoColorButtonClicked(this, null);
            }
        }

        /// <summary>
        /// Keeps SelectedItem only while some palette source still holds that exact instance.
        /// </summary>
        private void SyncSelectedItemOnSourceCollectionChanged()
        {
            if (this.SelectedItem != null)
            {
                if (PaletteContainsObjectInSource(this.MainPalettesView, this.SelectedItem) ||
                    PaletteContainsObjectInSource(this.HeaderPalettesView, this.SelectedItem) ||
                    PaletteContainsObjectInSource(this.StandartPalettesView, this.SelectedItem) ||
                    PaletteContainsObjectInSource(this.RecentColorsPalettesView, this.SelectedItem))
                {
                    return;
                }

                this.SelectedItem = null;
            }
        }

        /// <summary>
        /// Expects a non-null item. A boxed Color is returned as is. For any other type, the public
        /// property whose name equals ColorPropertyPath is read and cast to Color. The result is
        /// null when no property has that name.
        /// </summary>
        private Color? FindColorInBusinessItem(object businessItem)
        {
            if (businessItem.GetType() == typeof(Color))
            {
                return (Color)businessItem;
            }

            PropertyInfo[] properties = businessItem.GetType().GetProperties();

            if (properties.Length > 0)
            {
                PropertyInfo colorProperty = properties.Where(x => x.Name == this.ColorPropertyPath).FirstOrDefault();

                if (colorProperty != null)
                {
                    return (Color)colorProperty.GetValue(businessItem, null);
                }
            }

            return null;
        }

        /// <summary>
        /// When the selected color equals AutomaticColor, the button regains its template border
        /// and every palette selection is cleared. Otherwise its border is made transparent.
        /// </summary>
        private void HandleAutomaticColorButtonSelection()
        {
            if (this.HeaderContent == null)
            {
                return;
            }

            if (this.AutomaticColor == this.SelectedColor)
            {
                this.HeaderContent.BorderBrush = this.autoColorBorderBrush;
                this.ClearSelectionFromOtherPallettes(null);
            }
            else
            {
                this.HeaderContent.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Selects SelectedItem in the first palette whose Items contain it, searching main,
        /// header, standard, then recent. A null SelectedItem selects nothing.
        /// </summary>
        private void SyncSelectionInPalettes()
        {
            RadColorPaletteView palette = this.GetFirstPaletteContainingBusinessObject(this.SelectedItem);
            if (palette != null)
            {
                palette.SelectedItem = this.SelectedItem;
            }
        }

        /// <summary>
        /// The event is raised first. Then a non-null item's color is pushed into SelectedColor,
        /// but only if it differs, which keeps the two callbacks from triggering each other
        /// endlessly. Finally the item is selected in its palette.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            if (this.SelectedItemChanged != null)
            {
                this.SelectedItemChanged(this, EventArgs.Empty);
            }

            if (this.SelectedItem != null)
            {
                Color? color = this.FindColorInBusinessItem(this.SelectedItem);

                // The comparison lifts SelectedColor to Color?, so an item without a readable
                // color (null) never changes SelectedColor.
                if (color != null && color != this.SelectedColor)
                {
                    this.SelectedColor = (Color)color;
                }

                this.SyncSelectionInPalettes();
            }
        }

        /// <summary>
        /// Looks the item up in each view's Items, not its ItemsSource, searching main, header,
        /// standard, then recent. Unready views are skipped.
        /// </summary>
        private RadColorPaletteView GetFirstPaletteContainingBusinessObject(object businessItem)
        {
            if (this.MainPalettesView != null && this.MainPalettesView.Items.Contains(businessItem))
            {
                return this.MainPalettesView;
            }

            if (this.HeaderPalettesView != null && this.HeaderPalettesView.Items.Contains(businessItem))
            {
                return this.HeaderPalettesView;
            }

            if (this.StandartPalettesView != null && this.StandartPalettesView.Items.Contains(businessItem))
            {
                return this.StandartPalettesView;
            }

            if (this.RecentColorsPalettesView != null && this.RecentColorsPalettesView.Items.Contains(businessItem))
            {
                return this.RecentColorsPalettesView;
            }

            return null;
        }

        /// <summary>
        /// Unlike the item lookup, this matches by color value read from every source item, so two
        /// different objects holding the same color both count.
        /// </summary>
        private RadColorPaletteView FindPaletteContainingColor(Color color)
        {
            if (this.PaletteContainsColorInSource(this.MainPalettesView, color))
            {
                return this.MainPalettesView;
            }

            if (this.PaletteContainsColorInSource(this.HeaderPalettesView, color))
            {
                return this.HeaderPalettesView;
            }

            if (this.PaletteContainsColorInSource(this.StandartPalettesView, color))
            {
                return this.StandartPalettesView;
            }

            if (this.PaletteContainsColorInSource(this.RecentColorsPalettesView, color))
            {
                return this.RecentColorsPalettesView;
            }

            return null;
        }

        /// <summary>
        /// Each item must be non-null, because FindColorInBusinessItem calls GetType on it.
        /// </summary>
        private bool PaletteContainsColorInSource(RadColorPaletteView palette, Color color)
        {
            if (palette != null && palette.ItemsSource != null)
            {
                foreach (object item in palette.ItemsSource)
                {
                    Color? businessItemColor = this.FindColorInBusinessItem(item);
                    if (businessItemColor != null && businessItemColor.Value == color)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All four palette views must exist. The palette passed in keeps its selection, and null
        /// clears them all.
        /// </summary>
        private void ClearSelectionFromOtherPallettes(RadColorPaletteView currentPalette)
        {
            if (currentPalette != this.StandartPalettesView)
            {
                this.StandartPalettesView.SelectedItems.Clear();
            }

            if (currentPalette != this.HeaderPalettesView)
            {
                this.HeaderPalettesView.SelectedItems.Clear();
            }

            if (currentPalette != this.MainPalettesView)
            {
                this.MainPalettesView.SelectedItems.Clear();
            }

            if (currentPalette != this.RecentColorsPalettesView)
            {
                this.RecentColorsPalettesView.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Compared against Color.ToString output in AddNewRecentColor; a color with this string
        /// form is never added to the recent list.
        /// </summary>
        private string nullColorString = "#00000000";

        /// <summary>
        /// Adds only to the internal collection (RecentColorsItemsSource is null), and skips
        /// duplicates, AutomaticColor and colors matching nullColorString. The cap is the recent
        /// palette's column count. For example, with 8 columns the insert brings the count to 9, so
        /// the item at index 8, the oldest, is removed and the count is back to 8.
        /// </summary>
        private void AddNewRecentColor(Color color)
        {
            if (this.RecentColorsItemsSource == null && this.RecentColorsCollection.Contains(color) == false && this.AutomaticColor != color && color.ToString() != this.nullColorString)
            {
                this.RecentColorsCollection.Insert(0, color);
                int palletesColumnNumber = this.RecentColorsPalettesView.PaletteColumnsCount + 1;

                if (this.RecentColorsCollection.Count == palletesColumnNumber)
                {
                    this.RecentColorsCollection.RemoveAt(palletesColumnNumber - 1);
                }

                // Shows the recent palette the first time a color is added, but only when
                // IsRecentColorsActive is true and both parts are still collapsed.
                if (this.recentColorsBorder.Visibility == Visibility.Collapsed &&
                    this.RecentColorsPalettesView.Visibility == Visibility.Collapsed &&
                    this.IsRecentColorsActive == true)
                {
                this.recentColorsBorder.Visibility = Visibility.Visible;
                this.RecentColorsPalettesView.Visibility = Visibility.Visible;
                }

                // The new color sits at index 0, so selecting that index marks it as current when
                // it is the selected color.
                if (this.SelectedColor == color)
                {
                    this.RecentColorsPalettesView.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing unless IsRecentColorsActive has created the queue. A color already queued
        /// is not queued twice.
        /// </summary>
        private void AddPendingRecentColor()
        {
            if (this.pendingRecentColors != null)
            {
                if (!this.pendingRecentColors.Contains(this.SelectedColor))
                {
                    this.pendingRecentColors.Add(this.SelectedColor);
                }
            }
        }

        /// <summary>
        /// Handles a click on any palette item. The original source must be a
        /// RadColorPaletteViewItem. Other palettes are cleared first, so only the clicked palette
        /// keeps a selection. Setting SelectedItem then drives SelectedColor. Finally the button
        /// border turns transparent, the command runs and ItemClicked is raised, even when the
        /// palette had nothing selected.
        /// </summary>
        private void OnSelectionWithClick(object sender, RadRoutedEventArgs e)
        {
            RadColorPaletteView palette = (e.OriginalSource as RadColorPaletteViewItem).ColorPaletteViewControl;

            this.ClearSelectionFromOtherPallettes(palette);

            if (palette != null && palette.SelectedItem != null)
            {
                this.SelectedItem = palette.SelectedItem;
            }

            if (this.HeaderContent != null)
            {
                this.HeaderContent.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }

            this.ExecuteCommand();

            this.OnItemClicked();
        }

        /// <summary>
        /// Raises the ItemClicked event.
        /// </summary>
        protected void OnItemClicked()
        {
            // Raised with null event args, as NoColorButtonClicked is.
            if (this.ItemClicked != null)
            {
                this.ItemClicked(this, null);
            }
        }
    }
}
