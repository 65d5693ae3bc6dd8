/*
 * Lets the user pick a color from up to four palette views (main, header, standard and recent)
 * plus an automatic-color button, and keeps the SelectedColor and SelectedItem properties in step
 * with whichever palette item is selected. OnApplyTemplate finds the named template parts, fills
 * each view from a preset or a supplied items source, and wires every view's SelectionChanged to
 * one shared handler. A user's pick flows from that handler into SelectedItem, then SelectedColor,
 * then the command and the events. A color set from code is instead looked up in the palettes,
 * selected there or pushed into the recent list. Colors set before the template exists are queued
 * and replayed into the recent list when the template is applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    [TelerikToolboxCategoryAttribute("Input")]
    public partial class RadColorSelector : ContentControl, IThemable
    {
        #region Dependency Properties and Fields

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(RadColorSelector),
            null);

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(RadColorSelector),
            null);

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.CommandTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
            "CommandTarget",
            typeof(UIElement),
            typeof(RadColorSelector),
            null);

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.PaletteItemsTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteItemsTemplateProperty = DependencyProperty.Register(
            "PaletteItemsTemplate",
            typeof(DataTemplate),
            typeof(RadColorSelector),
            null);

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPaletteColumnsCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteColumnsCountProperty = DependencyPropertyExtensions.Register("MainPaletteColumnsCount",
            typeof(int),
            typeof(RadColorSelector),
            new PropertyMetadata(10, OnMainPaletteColumnsCountPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPaletteOrientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteOrientationProperty = DependencyPropertyExtensions.Register("MainPaletteOrientation",
           typeof(Orientation),
           typeof(RadColorSelector),
           new PropertyMetadata(Orientation.Horizontal, OnMainPaletteOrientationPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.StandardPalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteProperty = DependencyProperty.Register(
            "StandardPalette",
            typeof(ColorPreset),
            typeof(RadColorSelector),
            new PropertyMetadata(ColorPreset.Standard, OnStandartPalettePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.HeaderPalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteProperty = DependencyProperty.Register(
            "HeaderPalette",
            typeof(ColorPreset),
            typeof(RadColorSelector),
            new PropertyMetadata(ColorPreset.Office, OnHeaderPalettePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteProperty = DependencyProperty.Register(
            "MainPalette",
            typeof(ColorPreset),
            typeof(RadColorSelector),
            new PropertyMetadata(ColorPreset.Office, OnPalettePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.SelectedColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyPropertyExtensions.Register("SelectedColor",
            typeof(Color),
            typeof(RadColorSelector),
            new PropertyMetadata(Colors.Black, OnSelectedColorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.StandardPaletteHeaderText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteHeaderTextProperty = DependencyProperty.Register(
            "StandardPaletteHeaderText",
            typeof(string),
            typeof(RadColorSelector),
            new PropertyMetadata(LocalizationManager.GetString("ColorSelectorStandardPaletteHeaderText"), null));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPaletteHeaderText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteHeaderTextProperty = DependencyProperty.Register(
            "MainPaletteHeaderText",
            typeof(string),
            typeof(RadColorSelector),
            new PropertyMetadata(LocalizationManager.GetString("ColorSelectorMainPaletteHeaderText"), null));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.NoColorText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NoColorTextProperty = DependencyProperty.Register(
            "NoColorText",
            typeof(string),
            typeof(RadColorSelector),
            new PropertyMetadata(LocalizationManager.GetString("ColorSelectorAutomaticColorText"), null));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.RecentColorsHeaderText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RecentColorsHeaderTextProperty = DependencyProperty.Register(
            "RecentColorsHeaderText",
            typeof(string),
            typeof(RadColorSelector),
            new PropertyMetadata(LocalizationManager.GetString("ColorSelectorRecentColorsHeaderText"), null));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.NoColorVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NoColorVisibilityProperty = DependencyProperty.Register(
            "NoColorVisibility",
            typeof(Visibility),
            typeof(RadColorSelector),
            new PropertyMetadata(Visibility.Visible, OnNoColorVisibilityChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.HeaderPaletteVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteVisibilityProperty = DependencyProperty.Register(
            "HeaderPaletteVisibility",
            typeof(Visibility),
            typeof(RadColorSelector),
            new PropertyMetadata(Visibility.Visible, OnHeaderPaletteVisibilityChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.StandardPaletteVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteVisibilityProperty = DependencyProperty.Register(
            "StandardPaletteVisibility",
            typeof(Visibility),
            typeof(RadColorSelector),
            new PropertyMetadata(Visibility.Visible, OnStandardPaletteVisibilityChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.HeaderPaletteItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaletteItemsSourceProperty = DependencyProperty.Register("HeaderPaletteItemsSource",
            typeof(IEnumerable),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnHeaderPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.RecentColorsVisibility"/> dependency property.
        /// </summary>
        [Obsolete("This property is obsolete. Use the IsRecentColorsActive property.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public static readonly DependencyProperty RecentColorsVisibilityProperty = DependencyProperty.Register("RecentColorsVisibility",
            typeof(Visibility),
            typeof(RadColorSelector),
            new PropertyMetadata(Visibility.Collapsed, OnRecentColorsVisibilityPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.IsRecentColorsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRecentColorsActiveProperty = DependencyProperty.Register(
            "IsRecentColorsActive",
            typeof(bool),
            typeof(RadColorSelector),
            new PropertyMetadata(false, OnIsRecentColorsActivePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.RecentColorsItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RecentColorsItemsSourceProperty = DependencyProperty.Register("RecentColorsItemsSource",
            typeof(IEnumerable),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnRecentColorsItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPaletteItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteItemsSourceProperty = DependencyProperty.Register("MainPaletteItemsSource",
            typeof(IEnumerable),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnMainPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.StandardPaletteItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardPaletteItemsSourceProperty = DependencyProperty.Register("StandardPaletteItemsSource",
            typeof(IEnumerable),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnStandartPaletteItemsSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.MainPaletteItemsStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainPaletteItemsStyleProperty = DependencyProperty.Register(
            "MainPaletteItemsStyle",
            typeof(Style),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnMainPaletteItemsStylePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.AutomaticColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutomaticColorProperty = DependencyProperty.Register(
            "AutomaticColor",
            typeof(Color),
            typeof(RadColorSelector),
            new PropertyMetadata(Colors.Black, OnAutomaticColorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.AdditionalContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            "AdditionalContent",
            typeof(object),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnAdditionalContentOrContentTemplatePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.AdditionalContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentTemplateProperty = DependencyProperty.Register(
            "AdditionalContentTemplate",
            typeof(DataTemplate),
            typeof(RadColorSelector),
            new PropertyMetadata(null, OnAdditionalContentOrContentTemplatePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.ColorPropertyPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorPropertyPathProperty = DependencyProperty.Register(
            "ColorPropertyPath",
            typeof(string),
            typeof(RadColorSelector),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="RadColorSelector.SelectedItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", 
            typeof(object), 
            typeof(RadColorSelector), 
            new PropertyMetadata(null, OnSelectedItemPropertyChnaged));
        #endregion

        #region Fields and properties
        /// <summary>
        /// Border around the standard palette, shown and hidden together with StandartPalettesView
        /// by BindStandardPalette and OnStandardPaletteVisibilityChanged.
        /// </summary>
        private Border standardPaletteBorder;
        /// <summary>
        /// Border around the recent-colors palette; the recent-colors callbacks and
        /// AddNewRecentColor toggle it together with RecentColorsPalettesView.
        /// </summary>
        private Border recentColorsBorder;
        /// <summary>
        /// Border that wraps the additional content; it is visible only while AdditionalContent or
        /// AdditionalContentTemplate is non-null.
        /// </summary>
        private Border additionalContentBorder;
        /// <summary>
        /// Border brush the automatic-color button had when the template was applied.
        /// HandleAutomaticColorButtonSelection restores it while SelectedColor equals
        /// AutomaticColor and swaps in a transparent brush for any other color.
        /// </summary>
        private Brush autoColorBorderBrush;
        /// <summary>
        /// Also holds the automatic-color button's template border brush, captured in
        /// BindHeaderPalette; HeaderContentClick puts it back as soon as the button is pressed.
        /// </summary>
        private object rectangleBorder;
        /// <summary>
        /// Backing field of IsUserInitiatedSelection, which tells OnSelectedColorChanged whether to
        /// skip its palette syncing.
        /// </summary>
        private bool isUserInitiatedSelection;
        /// <summary>
        /// Colors selected while no template is applied, waiting for BindRecentColorsPalette to
        /// replay them into the recent palette. The queue is non-null only while
        /// IsRecentColorsActive is true, and that non-null value is what lets AddPendingRecentColor
        /// queue anything.
        /// </summary>
        private ObservableCollection<Color> pendingRecentColors;
        /// <summary>
        /// Set by any left press inside the control and cleared on every release, so ItemClicked
        /// fires only for a release that followed a press inside this control.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// AddNewRecentColor compares a color's ToString form with this string and never adds a
        /// color whose form is equal to it.
        /// </summary>
        private string nullColorString = "#00000000";

        /// <summary>
        /// Points the default style lookup at this type, so the theme's RadColorSelector style and
        /// template are the ones applied.
        /// </summary>
        static RadColorSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorSelector), new FrameworkPropertyMetadata(typeof(RadColorSelector)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadColorSelector"/> class.
        /// </summary>    
        public RadColorSelector()
        {
            // Passing true registers the handlers for handled events too, so presses and releases
            // on palette items still reach OnMouseDown and OnMouseUp even when the item marks them
            // handled.
            this.AddHandler(RadColorSelector.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
            this.AddHandler(RadColorSelector.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
        }

        /// <summary>
        /// Occurs when SelectedColor of <see cref="RadColorSelector"/> changes.
        /// </summary>        
        public event System.EventHandler SelectedColorChanged;
        
        /// <summary>
        /// Occurs when SelectedItem of <see cref="RadColorSelector"/> changes.
        /// </summary>        
        public event System.EventHandler SelectedItemChanged;
        
        /// <summary>
        /// Occurs when the Automatic Color Rectangle in the header of  <see cref="RadColorSelector"/> is clicked.
        /// </summary>        
        public event RoutedEventHandler NoColorButtonClicked;
        
        /// <summary>
        /// Occurs when any of the palettes <see cref="RadColorSelector"/> is clicked.
        /// </summary>        
        public event RoutedEventHandler ItemClicked;
        #endregion

        /// <summary>
        /// Gets or sets a value that describes which property path to be used to find the color of the items bound to the palettes.
        /// </summary>
        public string ColorPropertyPath
        {
            get
            {
                // FindColorInBusinessItem matches this value against the public property names of
                // each palette item, exactly and as a single name, not as a dotted path.
                return (string)this.GetValue(RadColorSelector.ColorPropertyPathProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.ColorPropertyPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that will be invoked when any of the palettes is clicked.
        /// </summary>

        [TypeConverter(typeof(CommandConverter))]
        public ICommand Command
        {
            get
            {
                // Run through ExecuteCommand after a user picks a palette item, and after the
                // automatic-color button actually changes SelectedColor.
                return (ICommand)this.GetValue(RadColorSelector.CommandProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the parameter that will be passed to the command.
        /// </summary>        
        public object CommandParameter
        {
            get
            {
                // Passed to both CanExecute and Execute; Execute is skipped whenever CanExecute
                // returns false for this parameter.
                return this.GetValue(CommandParameterProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a UI element on which to raise the command.
        /// </summary>        
        public UIElement CommandTarget
        {
            get
            {
                // Used only for routed commands; when it is null the selector itself is the target
                // for CanExecute and Execute.
                return (UIElement)this.GetValue(RadColorSelector.CommandTargetProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.CommandTargetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the content to display in a dropdown for additional options.
        /// </summary>
        public object AdditionalContent
        {
            get
            {
                return this.GetValue(RadColorSelector.AdditionalContentProperty);
            }
            set
            {
                // A change re-evaluates additionalContentBorder through
                // OnAdditionalContentOrContentTemplatePropertyChanged, which looks only at the new
                // value of the property that changed.
                this.SetValue(RadColorSelector.AdditionalContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the data template that will be used to visualize the content for the additional items.
        /// </summary>
        public DataTemplate AdditionalContentTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(RadColorSelector.AdditionalContentTemplateProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.AdditionalContentTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the data template that will be used to visualize the the items in the palette.
        /// </summary>        
        public DataTemplate PaletteItemsTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(RadColorSelector.PaletteItemsTemplateProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.PaletteItemsTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of columns used in the main palette.
        /// </summary>
        public int MainPaletteColumnsCount
        {
            get
            {
                return (int)this.GetValue(RadColorSelector.MainPaletteColumnsCountProperty);
            }
            set
            {
                // Once the template is applied, the change callback forwards the value to
                // MainPalettesView.PaletteColumnsCount; before that, BindMainPalette copies it
                // when the template arrives. Defaults to 10.
                this.SetValue(RadColorSelector.MainPaletteColumnsCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating main palette Orientation.
        /// </summary>
        public Orientation MainPaletteOrientation
        {
            get
            {
                return (Orientation)this.GetValue(RadColorSelector.MainPaletteOrientationProperty);
            }
            set
            {
                // Forwarded to MainPalettesView.PaletteOrientation by the change callback, or
                // copied by BindMainPalette when the template is applied.
                this.SetValue(RadColorSelector.MainPaletteOrientationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Style"/> that will be used for the items of the main palette.
        /// </summary>
        public Style MainPaletteItemsStyle
        {
            get
            {
                // A change is copied to MainPalettesView.ItemContainerStyle, but only when the
                // template has already been applied.
                return (Style)this.GetValue(RadColorSelector.MainPaletteItemsStyleProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.MainPaletteItemsStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected Color in the <see cref="RadColorSelector"/>.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return (Color)this.GetValue(RadColorSelector.SelectedColorProperty);
            }
            set
            {
                // Each change runs OnSelectedColorChanged: a user's pick only focuses the control
                // and notifies, while a value set from code also syncs the palettes and the recent
                // list. Defaults to black.
                this.SetValue(RadColorSelector.SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text for the RecentColors title.
        /// </summary>
        public string RecentColorsHeaderText
        {
            get
            {
                return (string)this.GetValue(RadColorSelector.RecentColorsHeaderTextProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.RecentColorsHeaderTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the recent colors palette is active.
        /// </summary>
        public bool IsRecentColorsActive
        {
            get
            {
                return (bool)this.GetValue(RadColorSelector.IsRecentColorsActiveProperty);
            }
            set
            {
                // Switching it on also starts a fresh pending-colors queue, and switching it off
                // drops that queue; see OnIsRecentColorsActivePropertyChanged.
                this.SetValue(RadColorSelector.IsRecentColorsActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text which the standard palette title will contain.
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
        /// Gets or sets The text which the main palette title will contain.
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
        /// Gets or sets the text on the automatic button.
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
        /// Gets or sets the visibility of the Automatic Color button.
        /// </summary>
        public Visibility NoColorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadColorSelector.NoColorVisibilityProperty);
            }
            set
            {
                // Any value other than Visible, Hidden included, collapses the automatic-color
                // button.
                this.SetValue(RadColorSelector.NoColorVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility for the recent colors palette.
        /// </summary>
        [Obsolete("This property is obsolete. Use the IsRecentColorsActive property.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public Visibility RecentColorsVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadColorSelector.RecentColorsVisibilityProperty);
            }
            set
            {
                // Shows or hides the recent palette and its border much like IsRecentColorsActive,
                // but leaves the pending-colors queue untouched.
                this.SetValue(RadColorSelector.RecentColorsVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility for the standard palette.
        /// </summary>
        public Visibility StandardPaletteVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadColorSelector.StandardPaletteVisibilityProperty);
            }
            set
            {
                // A value other than Visible hides the standard palette and its border and
                // detaches the shared selection handler from that view.
                this.SetValue(RadColorSelector.StandardPaletteVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility for the top palette.
        /// </summary>
        public Visibility HeaderPaletteVisibility
        {
            get
            {
                return (Visibility)this.GetValue(RadColorSelector.HeaderPaletteVisibilityProperty);
            }
            set
            {
                // A value other than Visible hides the header palette and detaches the shared
                // selection handler from it.
                this.SetValue(RadColorSelector.HeaderPaletteVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the colors to be displayed in the main palette of <see cref="RadColorSelector"/>.
        /// </summary>
        public ColorPreset MainPalette
        {
            get
            {
                return (ColorPreset)this.GetValue(RadColorSelector.MainPaletteProperty);
            }
            set
            {
                // Changing the preset clears MainPaletteItemsSource and rebinds the view from the
                // preset, so the later of the two settings is the one shown.
                this.SetValue(RadColorSelector.MainPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the colors to be displayed in the top palette of <see cref="RadColorSelector"/>.
        /// </summary>
        public ColorPreset HeaderPalette
        {
            get
            {
                return (ColorPreset)this.GetValue(RadColorSelector.HeaderPaletteProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.HeaderPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the colors to be displayed in the standard palette of <see cref="RadColorSelector"/>.
        /// </summary>
        public ColorPreset StandardPalette
        {
            get
            {
                return (ColorPreset)this.GetValue(RadColorSelector.StandardPaletteProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.StandardPaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Standard Palette Items Source.
        /// </summary>
        public IEnumerable StandardPaletteItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(RadColorSelector.StandardPaletteItemsSourceProperty);
            }
            set
            {
                // Once the template is applied, the view shows this source directly, and
                // SelectedItem is dropped if no palette source still holds it.
                this.SetValue(RadColorSelector.StandardPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Recent Colors Items Source.
        /// </summary>
        public IEnumerable RecentColorsItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(RadColorSelector.RecentColorsItemsSourceProperty);
            }
            set
            {
                // While this is non-null AddNewRecentColor adds nothing; setting it back to null
                // gives the view a new, empty internal collection to fill.
                this.SetValue(RadColorSelector.RecentColorsItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Header Palette Items Source.
        /// </summary>
        public IEnumerable HeaderPaletteItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(RadColorSelector.HeaderPaletteItemsSourceProperty);
            }
            set
            {
                this.SetValue(RadColorSelector.HeaderPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Main Palette Items Source.
        /// </summary>
        public IEnumerable MainPaletteItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(RadColorSelector.MainPaletteItemsSourceProperty);
            }
            set
            {
                // Besides filling the main view, its element type decides AreBusinessObjectsUsed,
                // ahead of the header and standard sources.
                this.SetValue(RadColorSelector.MainPaletteItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Automatic Color.
        /// </summary>
        public Color AutomaticColor
        {
            get
            {
                return (Color)this.GetValue(RadColorSelector.AutomaticColorProperty);
            }
            set
            {
                // Compared with SelectedColor to decide the automatic-color button's border, and
                // never added to the recent list. Defaults to black, the same as SelectedColor.
                this.SetValue(RadColorSelector.AutomaticColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected Item. It can be a color or any type of object.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return this.GetValue(RadColorSelector.SelectedItemProperty);
            }
            set
            {
                // Can be a Color or any item exposing a Color property named by ColorPropertyPath;
                // a non-null item with a readable color drives SelectedColor through
                // OnSelectedItemChanged.
                this.SetValue(RadColorSelector.SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Gets reference to header palette view.
        /// </summary>
        internal RadColorPaletteView HeaderPalettesView { get; set; }

        /// <summary>
        /// Gets reference to standard palette view.
        /// </summary>
        internal RadColorPaletteView StandartPalettesView { get; set; }

        /// <summary>
        /// Gets reference to main palette view.
        /// </summary>
        internal RadColorPaletteView MainPalettesView { get; set; }

        /// <summary>
        /// Gets reference to Recent Colors palette view.
        /// </summary>
        internal RadColorPaletteView RecentColorsPalettesView { get; set; }

        internal ObservableCollection<Color> RecentColorsCollection
        {
            get
            {
                // Returns null when the recent view's source is not an
                // ObservableCollection<Color>. AddNewRecentColor reads it only while
                // RecentColorsItemsSource is null, which is when this class has installed its own
                // collection.
                return RecentColorsPalettesView.ItemsSource as ObservableCollection<Color>;
            }
        }

        /// <summary>
        /// Gets reference to automatic color button.
        /// </summary>
        internal RadButton HeaderContent
        {
            // Null when the template has no PaletteHeader part. Callers check for that, and
            // HeaderContentClick is attached only when the part exists.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the current color selection has been made by a mouse action by the user.
        /// </summary>
        internal bool IsUserInitiatedSelection
        {
            get
            {
                // True only between PaletteViewSelectedItemChanged setting SelectedItem for a
                // user's pick and the end of OnSelectedItemChanged. While it is true,
                // OnSelectedColorChanged focuses the control and skips its palette syncing.
                return this.isUserInitiatedSelection;
            }
            set
            {
                this.isUserInitiatedSelection = value;
            }
        }
             
        /// <summary>
        /// Invokes when the automatic theme is changed in application runtime.
        /// </summary>
        void IThemable.ResetTheme()
        {
            // Reapplies this type's default style key so the newly active theme's style for
            // RadColorSelector is looked up.
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorSelector));
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call 
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Resolves the template parts afresh on every template application, then rebinds
            // sources, handlers and selection.
            this.BindXamlElements();
        }

        /// <summary>
        /// Invokes the ItemClicked event.
        /// </summary>
        protected void OnItemClicked()
        {
            if (ItemClicked != null)
            {
                // Raised from OnMouseUp with null event args, after a press and release that land
                // on a list box item.
                ItemClicked(this, null);
            }
        }

        /// <summary>
        /// Returns class-specific System.Windows.Automation.Peers.AutomationPeer subclass to be used by the Silverlight automation infrastructure.
        /// </summary>
        /// <returns> RadColorSelectorAutomationPeer object</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the UI automation peer for this control.
            return new RadColorSelectorAutomationPeer(this);
        }

        /// <summary>
        /// Follows one of two paths. For a user's palette pick it only focuses the control and
        /// raises SelectedColorChanged, since the clicked item is already selected. For a color set
        /// from code it also finds a palette item with that color, grows the recent list, updates
        /// the automatic button and drops selections that no longer match.
        /// </summary>
        protected virtual void OnSelectedColorChanged()
        {
            if (this.IsUserInitiatedSelection)
            {
                // Focus moves only for mouse-driven picks, never for colors assigned in code.
                this.Focus();
            }

            if (this.SelectedColorChanged != null)
            {
                // Raised before the palettes are synced, so handlers see the new color alongside
                // the old palette selection.
                this.SelectedColorChanged(this, EventArgs.Empty);
            }

            if (!this.IsUserInitiatedSelection)
            {
                // Searches the main, header, standard and recent views, in that order, by each
                // item's color, so the first palette in that order wins when several of them hold
                // the color.
                RadColorPaletteView paletteContainingColor = this.FindPaletteContainingColor(this.SelectedColor);

                // MainPalettesView stays null until the template is applied, so in that case the
                // color is queued instead of looked up.
                if (this.MainPalettesView != null)
                {
                    if (paletteContainingColor == null)
                    {
                        // A color found in no palette becomes a recent color, unless
                        // AddNewRecentColor rejects it as a duplicate, the automatic color or
                        // nullColorString.
                        this.AddNewRecentColor(this.SelectedColor);
                    }
                    else
                    {
                        if (paletteContainingColor == this.RecentColorsPalettesView)
                        {
                            // When the color is found only among the recent colors, it is selected
                            // there directly.
                            this.RecentColorsPalettesView.SelectedItem = this.SelectedColor;
                        }
                        else if (!this.AreBusinessObjectsUsed())
                        {
                            // With plain Color sources SelectedItem can be the color itself.
                            // Setting it runs OnSelectedItemChanged, which leaves SelectedColor
                            // alone because the colors already match and then selects the item in
                            // its palette.
                            this.SelectedItem = this.SelectedColor;
                        }
                    }
                }
                else
                {
                    // Queued only if IsRecentColorsActive created the queue; BindXamlElements
                    // replays it once the template is applied.
                    this.AddPendingRecentColor();
                }

                if (this.HeaderContent != null)
                {
                    // Puts the template border on the automatic button if the new color equals
                    // AutomaticColor, and a transparent border otherwise.
                    this.HandleAutomaticColorButtonSelection();
                }

                if (this.SelectedItem != null)
                {
                    // A SelectedItem with no readable color, or with a color other than the new
                    // one, is cleared. For example, with a red item selected and blue set from
                    // code, SelectedItem becomes null and the main, header and standard selections
                    // are cleared.
                    var selectedColor = this.FindColorInBusinessItem(this.SelectedItem);
                    if (selectedColor == null || selectedColor.Value != this.SelectedColor)
                    {
                        this.SelectedItem = null;
                        if (this.MainPalettesView != null)
                        {
                            // Passing the recent view exempts it from the clear; its selection is
                            // checked separately just below.
                            this.ClearSelectionFromOtherPallettes(this.RecentColorsPalettesView);
                        }
                    }
                }

                if (this.RecentColorsPalettesView != null)
                {
                    // The recent palette keeps its selection only if that item shows the new
                    // color, such as the color AddNewRecentColor has just selected at index 0.
                    object selectedRecentItem = this.RecentColorsPalettesView.SelectedItem;
                    if (selectedRecentItem != null)
                    {
                        var selectedColor = this.FindColorInBusinessItem(selectedRecentItem);
                        if (selectedColor == null || selectedColor.Value != this.SelectedColor)
                        {
                            this.RecentColorsPalettesView.SelectedItem = null;
                        }
                    }
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the default style key through StyleManager once initialization is done, as
            // ResetTheme does on a theme change.
            StyleManager.SetDefaultStyleKey(this, typeof(RadColorSelector));
        }

        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector colorSelector = d as RadColorSelector;
            if (colorSelector != null)
            {
                // Every SelectedColor change, from code or from a palette pick, goes through this
                // one method.
                colorSelector.OnSelectedColorChanged();
            }
        }

        private static void OnSelectedItemPropertyChnaged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                // Forwards every SelectedItem change, null included, to the instance method.
                rcs.OnSelectedItemChanged();
            }
        }

        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            // Clearing the items source first runs its own callback, which empties the view when a
            // source was set, before the preset is rebound.
            rcs.MainPaletteItemsSource = null;
            if (rcs != null)
            {
                if (rcs.MainPalettesView != null)
                {
                    // Rebinds only once the template is applied; otherwise BindMainPalette reads
                    // the preset later. The true argument is the one BindMainPalette passes for
                    // this view too.
                    rcs.MainPalettesView.BindItemsSource(rcs.MainPalette, true);
                }
            }
        }

        private static void OnStandartPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            // Same sequence as for the main palette: drop the custom source, then fill the
            // standard view from the new preset.
            rcs.StandardPaletteItemsSource = null;
            if (rcs != null)
            {
                if (rcs.StandartPalettesView != null)
                {
                    rcs.StandartPalettesView.BindItemsSource(rcs.StandardPalette, false);
                }
            }
        }

        private static void OnHeaderPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            // Drops any custom header source so that the header view is filled from the new
            // preset.
            rcs.HeaderPaletteItemsSource = null;
            if (rcs != null)
            {
                if (rcs.HeaderPalettesView != null)
                {
                    if (rcs.HeaderPalettesView != null)
                    {
                        rcs.HeaderPalettesView.BindItemsSource(rcs.HeaderPalette, false);
                    }
                }
            }
        }

        private static void OnRecentColorsItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector colorSelector = d as RadColorSelector;
            if (colorSelector != null)
            {
                if (colorSelector.RecentColorsPalettesView != null)
                {
                    // A null source becomes a new empty internal collection, so that
                    // RecentColorsCollection and AddNewRecentColor have a list to fill.
                    colorSelector.RecentColorsPalettesView.ItemsSource = e.NewValue == null ? new ObservableCollection<Color>() : (IEnumerable)e.NewValue;
                    // Clears SelectedItem if no palette source still holds that exact instance
                    // after the swap.
                    colorSelector.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnStandartPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector colorSelector = d as RadColorSelector;
            if (colorSelector != null)
            {
                if (colorSelector.StandartPalettesView != null)
                {
                    // A null value leaves the view without a source; the StandardPalette preset is
                    // not re-read here.
                    colorSelector.StandartPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                    colorSelector.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnMainPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector colorSelector = d as RadColorSelector;
            if (colorSelector != null)
            {
                if (colorSelector.MainPalettesView != null)
                {
                    // Assigns the new source directly, without re-reading the MainPalette preset,
                    // and then prunes SelectedItem.
                    colorSelector.MainPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                    colorSelector.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnHeaderPaletteItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.HeaderPalettesView != null)
                {
                    // Assigns the new header source, then clears SelectedItem if it no longer
                    // appears in any palette.
                    rcs.HeaderPalettesView.ItemsSource = (IEnumerable)e.NewValue;
                    rcs.SyncSelectedItemOnSourceCollectionChanged();
                }
            }
        }

        private static void OnNoColorVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.HeaderContent != null)
                {
                    // Visible shows the button; Hidden and Collapsed both collapse it, so the
                    // space it took is released either way.
                    if (rcs.NoColorVisibility == Visibility.Visible)
                    {
                        rcs.HeaderContent.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        rcs.HeaderContent.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private static void OnHeaderPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.HeaderPalettesView != null)
                {
                    rcs.HeaderPalettesView.Visibility = (Visibility)e.NewValue;
                    // Removing the handler before re-adding it keeps at most one subscription of
                    // the shared handler, however often the value toggles.
                    rcs.HeaderPalettesView.SelectionChanged -= rcs.PaletteViewSelectedItemChanged;
                    if ((Visibility)e.NewValue == Visibility.Visible)
                    {
                        rcs.HeaderPalettesView.SelectionChanged += rcs.PaletteViewSelectedItemChanged;
                    }
                }
            }
        }

        private static void OnStandardPaletteVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.StandartPalettesView != null)
                {
                    rcs.StandartPalettesView.Visibility = (Visibility)e.NewValue;
                    // The standard palette's border follows the view's visibility, so both appear
                    // and disappear together.
                    rcs.standardPaletteBorder.Visibility = (Visibility)e.NewValue;
                    rcs.StandartPalettesView.SelectionChanged -= rcs.PaletteViewSelectedItemChanged;
                    if ((Visibility)e.NewValue == Visibility.Visible)
                    {
                        rcs.StandartPalettesView.SelectionChanged += rcs.PaletteViewSelectedItemChanged;
                    }
                }
            }
        }

        private static void OnMainPaletteColumnsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.MainPalettesView != null)
                {
                    // Passed straight to the view; AddNewRecentColor reads the recent view's own
                    // column count, not this value.
                    rcs.MainPalettesView.PaletteColumnsCount = (int)e.NewValue;
                }
            }
        }

        private static void OnRecentColorsVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.RecentColorsPalettesView != null)
                {
                    // Shows or hides the recent palette and its border together; the
                    // pending-colors queue is left as it is.
                    rcs.recentColorsBorder.Visibility = (Visibility)e.NewValue;
                    rcs.RecentColorsPalettesView.Visibility = (Visibility)e.NewValue;

                    if ((Visibility)e.NewValue == Visibility.Visible)
                    {
                        rcs.RecentColorsPalettesView.SelectionChanged += rcs.PaletteViewSelectedItemChanged;
                    }
                }
            }
        }

        private static void OnIsRecentColorsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector recentColorsPalette = d as RadColorSelector;
            bool isRecentColorsActive = (bool)e.NewValue;
            // Switching on starts an empty queue for colors chosen before the template exists;
            // switching off drops any colors queued so far.
            recentColorsPalette.pendingRecentColors = isRecentColorsActive ? new ObservableCollection<Color>() : null;
            if (recentColorsPalette != null)
            {
                if (recentColorsPalette.RecentColorsPalettesView != null)
                {
                    recentColorsPalette.recentColorsBorder.Visibility = isRecentColorsActive ? Visibility.Visible : Visibility.Collapsed;
                    recentColorsPalette.RecentColorsPalettesView.Visibility = isRecentColorsActive ? Visibility.Visible : Visibility.Collapsed;
                    // As with the other palettes, the handler is removed first and re-added only
                    // when the palette becomes active.
                    recentColorsPalette.RecentColorsPalettesView.SelectionChanged -= recentColorsPalette.PaletteViewSelectedItemChanged;
                    if (isRecentColorsActive)
                    {
                        recentColorsPalette.RecentColorsPalettesView.SelectionChanged += recentColorsPalette.PaletteViewSelectedItemChanged;
                    }
                }
            }
        }

        private static void OnMainPaletteOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.MainPalettesView != null)
                {
                    // Passed straight to the main view; the other palettes keep their own
                    // orientation.
                    rcs.MainPalettesView.PaletteOrientation = (Orientation)e.NewValue;
                }
            }
        }

        private static void OnMainPaletteItemsStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.MainPalettesView != null)
                {
                    // Only the main view receives this style; the other palettes keep their
                    // template's item containers.
                    rcs.MainPalettesView.ItemContainerStyle = (Style)e.NewValue;
                }
            }
        }

        private static void OnAdditionalContentOrContentTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector rcs = d as RadColorSelector;
            if (rcs != null)
            {
                if (rcs.additionalContentBorder != null)
                {
                    // Only the new value of whichever of the two properties changed is checked
                    // here.
                    rcs.additionalContentBorder.Visibility = e.NewValue != null ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private static void OnAutomaticColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadColorSelector radSelector = d as RadColorSelector;
            if (radSelector != null)
            {
                radSelector.AutomaticColor = (Color)e.NewValue;
            }
        }

        private static bool PaletteContainsObjectInSource(RadColorPaletteView palette, object businessItem)
        {
            // Compares with object ==, that is by reference, so a business object matches only the
            // identical instance and a boxed Color matches only the same box.
            if (palette != null && palette.ItemsSource != null)
            {
                foreach (var item in palette.ItemsSource)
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
        /// Returns false when none of the three custom sources is set; otherwise the first set
        /// source decides, by its element type.
        /// </summary>
        private bool AreBusinessObjectsUsed()
        {
            if (this.MainPaletteItemsSource == null && this.HeaderPaletteItemsSource == null && this.StandardPaletteItemsSource == null)
            {
                return false;
            }

            // The first source set (main, then header, then standard) decides whether business
            // objects are in use, by its array element type or its first generic argument; a
            // source with neither counts as plain colors.
            IEnumerable paletteItemsSource = this.MainPaletteItemsSource ?? this.HeaderPaletteItemsSource ?? this.StandardPaletteItemsSource;
            Type paletteItemsSourceType = paletteItemsSource.GetType();
            // For example, Color[] gives Color and List<Color> gives Color, both false; a List of
            // a custom item class gives true; an ArrayList has no generic argument, so it gives
            // null and false.
            Type genericParameterOfPaletteItemsSource = paletteItemsSourceType.IsArray ? paletteItemsSourceType.GetElementType() : paletteItemsSourceType.GetGenericArguments().FirstOrDefault();
            if (genericParameterOfPaletteItemsSource != null && genericParameterOfPaletteItemsSource != typeof(Color))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs nothing when Command is null or when CanExecute refuses; routed commands take the
        /// first branch, every other ICommand the second.
        /// </summary>
        private void ExecuteCommand()
        {
            ICommand command = this.Command;
            var routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                if (this.CommandCanExecute(routedCommand))
                {
                    // A routed command needs an element to route from, so the selector itself
                    // stands in when CommandTarget is null.
                    routedCommand.Execute(this.CommandParameter, this.CommandTarget ?? ((IInputElement)this));
                }
            }
            else if ((command != null) && this.CommandCanExecute(command))
            {
                command.Execute(this.CommandParameter);
            }
        }

        private bool CommandCanExecute(ICommand command)
        {
            // Chosen for non-routed commands; passes only the parameter.
            return command.CanExecute(this.CommandParameter);
        }

        private bool CommandCanExecute(RoutedCommand routedCommand)
        {
            // This overload is picked in ExecuteCommand because the argument's static type there
            // is RoutedCommand; it checks with the same target Execute will use.
            return routedCommand.CanExecute(this.CommandParameter, this.CommandTarget ?? ((IInputElement)this));
        }

        private void BindHeader()
        {
            // Applies NoColorVisibility to the automatic-color button at template time, since
            // OnNoColorVisibilityChanged does nothing while that part is missing.
            bool isAutomaticColorButtonVisible = this.NoColorVisibility == Visibility.Visible;

            if (this.HeaderContent != null)
            {
                this.HeaderContent.Visibility = isAutomaticColorButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Re-resolves all template parts and rebuilds their state. Handlers come off the previous
        /// views before new ones are looked up, so reapplying the template leaves no old view
        /// feeding SelectedItem. The four palettes and the three borders are used below without
        /// null checks and must exist; PaletteHeader is optional.
        /// </summary>
        private void BindXamlElements()
        {
            if (this.MainPalettesView != null)
            {
                this.MainPalettesView.SelectionChanged -= this.PaletteViewSelectedItemChanged;
            }

            this.MainPalettesView = this.GetTemplateChild("MainPalette") as RadColorPaletteView;

            if (this.StandartPalettesView != null)
            {
                this.StandartPalettesView.SelectionChanged -= this.PaletteViewSelectedItemChanged;
            }

            this.StandartPalettesView = this.GetTemplateChild("StandartPalette") as RadColorPaletteView;

            if (this.HeaderPalettesView != null)
            {
                this.HeaderPalettesView.SelectionChanged -= this.PaletteViewSelectedItemChanged;
            }

            this.HeaderPalettesView = this.GetTemplateChild("HeaderPalette") as RadColorPaletteView;

            if (this.RecentColorsPalettesView != null)
            {
                this.RecentColorsPalettesView.SelectionChanged -= this.PaletteViewSelectedItemChanged;
            }

            this.RecentColorsPalettesView = this.GetTemplateChild("RecentColorsPalette") as RadColorPaletteView;
            this.HeaderContent = this.GetTemplateChild("PaletteHeader") as RadButton;

            if (this.HeaderContent != null)
            {
                // Remembers the button's template border so HandleAutomaticColorButtonSelection
                // can restore it after replacing it with a transparent one.
                this.autoColorBorderBrush = this.HeaderContent.BorderBrush;
            }

            this.standardPaletteBorder = this.GetTemplateChild("StandardPaletteBorder") as Border;
            this.recentColorsBorder = this.GetTemplateChild("RecentColorsPaletteBorder") as Border;
            this.additionalContentBorder = this.GetTemplateChild("AdditionalContentBorder") as Border;

            // Palettes are filled first because the pending replay below skips colors that any
            // palette already shows.
            this.BindMainPalette();
            this.BindHeaderPalette();
            this.BindStandardPalette();
            // Adds the current SelectedColor to the queue as well, so it too is replayed into the
            // recent list.
            this.AddPendingRecentColor();
            this.BindRecentColorsPalette();
            // Handlers are attached only after every view has its source.
            this.BindPaletteViewEvents();
            this.BindHeader();
            this.SetAdditionalContentVisibility();
            // Selection sync and the automatic-button border come last, once every view holds its
            // items.
            this.SyncSelectionInPalettes();
            this.HandleAutomaticColorButtonSelection();
        }

        /// <summary>
        /// A supplied MainPaletteItemsSource wins over the MainPalette preset; BindItemsSource runs
        /// only when no source is set.
        /// </summary>
        private void BindMainPalette()
        {
            this.MainPalettesView.PaletteColumnsCount = this.MainPaletteColumnsCount;
            this.MainPalettesView.PaletteOrientation = this.MainPaletteOrientation;
            if (this.MainPaletteItemsSource == null)
            {
                this.MainPalettesView.BindItemsSource(this.MainPalette, true);
            }

            if (this.MainPaletteItemsSource != null)
            {
                this.MainPalettesView.ItemsSource = this.MainPaletteItemsSource;
            }
        }

        private void BindHeaderPalette()
        {
            // A header palette that is not Visible is collapsed and left unfilled here.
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
                // Second capture of the button's template border, used by HeaderContentClick to
                // mark the automatic color as chosen at once.
                this.rectangleBorder = this.HeaderContent.BorderBrush;
            }
        }

        private void BindStandardPalette()
        {
            // Fills the standard view from the custom source when one is set, else from the
            // StandardPalette preset, and hides view and border together when not Visible.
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
        /// Gives the recent view its source, then replays queued colors that no palette holds,
        /// either as the item itself or by color. The queue is not emptied afterwards;
        /// AddNewRecentColor rejects colors already in the list.
        /// </summary>
        private void BindRecentColorsPalette()
        {
            // With no custom source, a new empty collection is installed, which AddNewRecentColor
            // fills through RecentColorsCollection.
            this.RecentColorsPalettesView.ItemsSource = this.RecentColorsItemsSource == null ? new ObservableCollection<Color>() : this.RecentColorsItemsSource;
            if (this.pendingRecentColors != null)
            {
                foreach (var pendingRecentColor in this.pendingRecentColors)
                {
                    if (this.GetFirstPaletteContainingBusinessObject(pendingRecentColor) == null
                        && this.FindPaletteContainingColor(pendingRecentColor) == null)
                    {
                        this.AddNewRecentColor(pendingRecentColor);
                    }
                }
            }
        }

        private void SetAdditionalContentVisibility()
        {
            // Shown when either property is non-null.
            bool showAdditionalContent = this.AdditionalContent != null || this.AdditionalContentTemplate != null;
            this.additionalContentBorder.Visibility = showAdditionalContent ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Palettes hidden when the template is applied get no selection handler. Showing them
        /// later through the visibility properties or IsRecentColorsActive attaches one.
        /// </summary>
        private void BindPaletteViewEvents()
        {
            if (this.StandardPaletteVisibility == Visibility.Visible)
            {
                this.StandartPalettesView.SelectionChanged += this.PaletteViewSelectedItemChanged;
            }

            if (this.HeaderPaletteVisibility == Visibility.Visible)
            {
                this.HeaderPalettesView.SelectionChanged += this.PaletteViewSelectedItemChanged;
            }

            if (this.IsRecentColorsActive)
            {
                this.RecentColorsPalettesView.SelectionChanged += this.PaletteViewSelectedItemChanged;
            }

            // The main palette is always wired, since it has no visibility property of its own.
            this.MainPalettesView.SelectionChanged += this.PaletteViewSelectedItemChanged;

            if (this.HeaderContent != null)
            {
                // The automatic-color button gets its click handler only when the PaletteHeader
                // part exists.
                this.HeaderContent.Click += this.HeaderContentClick;
            }
        }

        #region Event handlers

        /// <summary>
        /// Every click restores the captured border, clears all palette selections and raises
        /// NoColorButtonClicked, but SelectedColor and the command change only when the color
        /// actually differs from AutomaticColor.
        /// </summary>
        private void HeaderContentClick(object sender, RoutedEventArgs e)
        {
            this.HeaderContent.BorderBrush = this.rectangleBorder as Brush;

            if (this.SelectedColor != this.AutomaticColor)
            {
                // IsUserInitiatedSelection is false here, so OnSelectedColorChanged takes its full
                // sync path for this change.
                this.SelectedColor = this.AutomaticColor;
                this.ExecuteCommand();
            }

            // Passing null exempts no palette, so all four views lose their selection.
            this.ClearSelectionFromOtherPallettes(null);

            if (this.NoColorButtonClicked != null)
            {
                this.NoColorButtonClicked(this, null);
            }
        }

        #endregion

        #region Selection Manipulation

        private void SyncSelectedItemOnSourceCollectionChanged()
        {
            // Called after any palette's items source is replaced; SelectedItem survives only if
            // some palette source still holds that exact instance.
            if (this.SelectedItem != null)
            {
                bool selectedColorInSource = RadColorSelector.PaletteContainsObjectInSource(this.MainPalettesView, this.SelectedItem)
                    || RadColorSelector.PaletteContainsObjectInSource(this.HeaderPalettesView, this.SelectedItem)
                    || RadColorSelector.PaletteContainsObjectInSource(this.StandartPalettesView, this.SelectedItem)
                    || RadColorSelector.PaletteContainsObjectInSource(this.RecentColorsPalettesView, this.SelectedItem);
                if (!selectedColorInSource)
                {
                    this.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Returns the item itself for a boxed Color; otherwise reads the public property whose
        /// name equals ColorPropertyPath. An item with no such property gives null. A property
        /// value that is not a Color makes the cast throw, and a null item throws at GetType, so
        /// callers check for null first.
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
                // For an item class with a Color property named Tint and ColorPropertyPath set to
                // Tint, this finds that property and returns its value.
                PropertyInfo colorProperty = properties.Where(x => x.Name == this.ColorPropertyPath).FirstOrDefault();
                if (colorProperty != null)
                {
                    return (Color)colorProperty.GetValue(businessItem, null);
                }
            }

            return null;
        }

        private void HandleAutomaticColorButtonSelection()
        {
            // Nothing to highlight while the template has no PaletteHeader part.
            if (this.HeaderContent == null)
            {
                return;
            }

            // With both colors at their default black, the button keeps its template border and
            // all four palette selections are cleared, since the automatic color is the current
            // choice.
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

        private void SyncSelectionInPalettes()
        {
            // Selects SelectedItem in the first of the main, header, standard and recent views
            // whose Items contain it; the other views are left as they are.
            RadColorPaletteView paletteContainingBusinessObject = this.GetFirstPaletteContainingBusinessObject(this.SelectedItem);
            if (paletteContainingBusinessObject != null)
            {
                paletteContainingBusinessObject.SelectedItem = this.SelectedItem;
            }
        }

        /// <summary>
        /// Example: a user clicks a red item, PaletteViewSelectedItemChanged sets the flag and
        /// SelectedItem, and here SelectedColor becomes red while the flag is still true, so
        /// OnSelectedColorChanged only focuses and notifies.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            if (this.SelectedItemChanged != null)
            {
                this.SelectedItemChanged(this, EventArgs.Empty);
            }

            if (this.SelectedItem != null)
            {
                var color = this.FindColorInBusinessItem(this.SelectedItem);
                // Skipped when the color already matches, for instance when OnSelectedColorChanged
                // itself has just set SelectedItem to that color.
                if (color != null && color.Value != this.SelectedColor)
                {
                    this.SelectedColor = color.Value;
                }
                this.SyncSelectionInPalettes();
            }

            // Reset last, so that the SelectedColor change above still counts as user-initiated.
            this.IsUserInitiatedSelection = false;
        }

        private void PaletteViewSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselections carry no added items and are ignored; this also ends the
            // SelectionChanged raised by the other views when they are cleared just below.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            RadColorPaletteView palettesView = sender as RadColorPaletteView;
            // Keeps the selection in one palette only, by clearing the other three views.
            this.ClearSelectionFromOtherPallettes(palettesView);

            // Only selections the palette flags as user-initiated update SelectedItem; other
            // selections stay local to that view.
            if (palettesView != null && palettesView.SelectedItem != null && palettesView.IsUserInitiatedSelection)
            {
                this.IsUserInitiatedSelection = true;
                this.SelectedItem = palettesView.SelectedItem;
            }

            if (this.HeaderContent != null)
            {
                // Any palette selection takes the highlight off the automatic-color button.
                this.HeaderContent.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }

            // The palette's flag is reset here, so the command runs once per pick.
            if (palettesView.IsUserInitiatedSelection)
            {
                palettesView.IsUserInitiatedSelection = false;
                this.ExecuteCommand();
            }
        }

        /// <summary>
        /// Membership is tested with each view's Items, in the order main, header, standard,
        /// recent; the first hit is returned.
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
        /// Same order as GetFirstPaletteContainingBusinessObject, but matching by color value
        /// instead of by item.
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
        /// Each item's color comes from FindColorInBusinessItem, so items with no readable color
        /// never match and the ColorPropertyPath rule applies.
        /// </summary>
        private bool PaletteContainsColorInSource(RadColorPaletteView palette, Color color)
        {
            if (palette != null && palette.ItemsSource != null)
            {
                foreach (var item in palette.ItemsSource)
                {
                    var foundColor = this.FindColorInBusinessItem(item);
                    if (foundColor != null && foundColor.Value == color)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the selection of every view except currentPalette, or of all four when it is
        /// null. All four views must exist, as none of them is null-checked here.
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
        /// Adds only while the internal collection is in use, that is while RecentColorsItemsSource
        /// is null, and skips colors already listed, the automatic color and nullColorString.
        /// </summary>
        private void AddNewRecentColor(Color color)
        {
            if (this.RecentColorsItemsSource == null)
            {
                if (!this.RecentColorsCollection.Contains(color) && this.AutomaticColor != color && color.ToString() != this.nullColorString)
                {
                    // The newest color always goes to the front, so the list runs from newest to
                    // oldest.
                    this.RecentColorsCollection.Insert(0, color);

                    // With PaletteColumnsCount 8 the limit is 9: inserting a ninth color makes
                    // Count 9, and the item at index 8, the oldest, is removed, so at most 8
                    // remain.
                    int paletteColumnsCount = this.RecentColorsPalettesView.PaletteColumnsCount + 1;
                    if (this.RecentColorsCollection.Count == paletteColumnsCount)
                    {
                        this.RecentColorsCollection.RemoveAt(paletteColumnsCount - 1);
                    }

                    // The first added color reveals the recent palette, but only while
                    // IsRecentColorsActive is true and both view and border are collapsed.
                    if (this.recentColorsBorder.Visibility == Visibility.Collapsed && this.RecentColorsPalettesView.Visibility == Visibility.Collapsed)
                    {
                        if (this.IsRecentColorsActive)
                        {
                            this.recentColorsBorder.Visibility = Visibility.Visible;
                            this.RecentColorsPalettesView.Visibility = Visibility.Visible;
                        }
                    }

                    if (this.SelectedColor == color)
                    {
                        // The new color sits at index 0, so selecting that index marks it as the
                        // current color in the recent palette.
                        this.RecentColorsPalettesView.SelectedIndex = 0;
                    }
                }
            }
        }
      
        private void AddPendingRecentColor()
        {
            // Queues the current color once, and only while IsRecentColorsActive has created the
            // queue.
            if (this.pendingRecentColors != null && !this.pendingRecentColors.Contains(this.SelectedColor))
            {
                this.pendingRecentColors.Add(this.SelectedColor);
            }
        }

        private void OnMouseDown(object sender, RoutedEventArgs e)
        {
            // Marks that a press began inside the control, which OnMouseUp requires before raising
            // ItemClicked.
            this.isMouseDown = true;
        }

        private void OnMouseUp(object sender, RoutedEventArgs e)
        {
            // ItemClicked fires only when the release's original source has a RadListBoxItem
            // ancestor, as found by ParentOfType, and a press was recorded first.
            bool isPartOfListBoxItem = false;
            var originalSource = e.OriginalSource as FrameworkElement;
            if (originalSource != null)
            {
                isPartOfListBoxItem = originalSource.ParentOfType<RadListBoxItem>() != null;
            }

            if (this.isMouseDown)
            {
                if (isPartOfListBoxItem)
                {
                    this.OnItemClicked();
                }
            }

            // Cleared on every release, whether or not an item was hit, so the next click needs a
            // fresh press.
            this.isMouseDown = false;
        }
        #endregion
    }
}
