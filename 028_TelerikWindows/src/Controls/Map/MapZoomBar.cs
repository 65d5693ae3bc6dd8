using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// Represents the MapZoomBar for <see cref="RadMap"/>
    /// </summary>
    [TemplatePart(Name = ZoomSliderPartName, Type = typeof(RadSlider))]
    [TemplatePart(Name = PresetZoomButtonsPanelPartName, Type = typeof(StackPanel))]
    [TemplatePart(Name = MapNavigationDropDownPartName, Type = typeof(RadDropDownButton))]
    [TemplatePart(Name = MapNavigationDropDownPopupWrapperPartName, Type = typeof(Grid))]
    public class MapZoomBar : MapBaseControl, ISupportInitialize
    {
        /// <summary>
        /// Identifies the DropDownHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownHeightProperty;

        /// <summary>
        /// Identifies the ZoomLevelButtonTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelButtonTemplateProperty;

        /// <summary>
        /// Name of the PresetZoomButtonsPanel template part.
        /// </summary>
        private const string PresetZoomButtonsPanelPartName = "PART_ZoomPresetsPanel";

        /// <summary>
        /// Name of the MapNavigationDropDown template part.
        /// </summary>
        private const string MapNavigationDropDownPartName = "PART_MapNavigationDropDown";

        /// <summary>
        /// Name of the ZoomSlider template part.
        /// </summary>
        private const string ZoomSliderPartName = "PART_ZoomSlider";

        /// <summary>
        /// Name of the MapNavigationDropDownPopupWrapper template part.
        /// </summary>
        private const string MapNavigationDropDownPopupWrapperPartName = "PART_DropDownPopupWrapper";

        /// <summary>
        /// The default Navigation component offset.
        /// </summary>
        private const double DefaultMapZoomBarOffset = 3;

        /// <summary>
        /// Default interval for the CloseActionTimer (in milliseconds).
        /// </summary>
        private const int DefaultCloseActionTimerInterval = 100;

        private bool isMouseOverNavigationComponent;
        private DispatcherTimer closeActionTimer;

        private double lastPresenterHeight;

        //indicates whether control is currently initializing (Begin/EndInit)
        private bool initializing;

        /// <summary>
        /// Gets or sets the commands.
        /// </summary>
        /// <value>The commands.</value>
        public ObservableCollection<CommandDescription> Commands { get; private set; }

        /// <summary>
        /// Gets the zoom level button template.
        /// </summary>
        /// <value>The default zoom button template.</value>
        public DataTemplate DefaultZoomButtonTemplate
        {
            get { return ZoomLevelButtonTemplate; }
        }

        /// <summary>
        /// Gets or sets the data template for the visual element of the map zoom buttons.
        /// </summary>
        /// <value>The zoom level button template.</value>
        public DataTemplate ZoomLevelButtonTemplate
        {
            get { return (DataTemplate)GetValue(ZoomLevelButtonTemplateProperty); }
            set { this.SetValue(ZoomLevelButtonTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the DropDownPopup.
        /// </summary>
        public double DropDownHeight
        {
            get { return (double)GetValue(DropDownHeightProperty); }
            set { this.SetValue(DropDownHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets collection of command bindings.
        /// </summary>
        internal CommandBindingCollection CommandBindingCollection { get; private set; }

        /// <summary>
        /// Gets the zoom level buttons panel.
        /// </summary>
        internal Grid ZoomPresetsPanel
        {
            get { return this.GetTemplateChild(PresetZoomButtonsPanelPartName) as Grid; }
        }

        /// <summary>
        /// Gets the zoom slider.
        /// </summary>
        private RadSlider ZoomSlider
        {
            get { return this.GetTemplateChild(ZoomSliderPartName) as RadSlider; }
        }

        /// <summary>
        /// Gets the maps drop-down presets.
        /// </summary>                   
        private RadDropDownButton MapNavigationDropDown
        {
            get { return this.GetTemplateChild(MapNavigationDropDownPartName) as RadDropDownButton; }
        }

        /// <summary>
        /// Gets the wrapper around the maps drop-down presets (used for position calculations).
        /// </summary>
        private Grid MapNavigationDropDownPopupWrapper
        {
            get { return this.GetTemplateChild(MapNavigationDropDownPopupWrapperPartName) as Grid; }
        }

        /// <summary>
        /// Gets the CloseActionTimer.
        /// </summary>        
        private DispatcherTimer CloseActionTimer
        {
            get
            {
                // The timer is created lazily on first access, with a 100 ms interval, and is only
                // started when the pointer leaves the button or the popup.
                if (closeActionTimer == null)
                {
                    this.closeActionTimer = new DispatcherTimer();
                    this.closeActionTimer.Tick += this.CloseActionTimerTick;
                    this.closeActionTimer.Interval = TimeSpan.FromMilliseconds(DefaultCloseActionTimerInterval);
                }

                return this.closeActionTimer;
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="MapZoomBar"/> class.
        /// </summary>
        static MapZoomBar()
        {
            DropDownHeightProperty = DependencyProperty.Register("DropDownHeight", typeof(double), typeof(MapZoomBar), new PropertyMetadata(200d, DropDownHeightChanged));
            ZoomLevelButtonTemplateProperty = DependencyProperty.Register("ZoomLevelButtonTemplate", typeof(DataTemplate), typeof(MapZoomBar), new PropertyMetadata());
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapZoomBar), new FrameworkPropertyMetadata(typeof(MapZoomBar)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapZoomBar"/> class.
        /// </summary>
        public MapZoomBar()
        {
            this.Commands = new ObservableCollection<CommandDescription>();
            this.CommandBindingCollection = new CommandBindingCollection();

            this.Commands.CollectionChanged += Commands_CollectionChanged;
        }

        /// <summary>
        /// Signals the object that initialization is starting.
        /// </summary>
        public void BeginInit()
        {
            this.initializing = true;
        }

        /// <summary>
        /// Signals the object that initialization is complete.
        /// </summary>
        public void EndInit()
        {
            this.initializing = false;
            this.InitializeUIControls();
        }

        /// <summary>
        /// Applies the control template and synchronizes the drop-down height.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.MapNavigationDropDown != null)
            {
                // The template part is created here, so the height set earlier has to be copied to
                // it now. DropDownHeightChanged only reaches the part once it exists.
                this.MapNavigationDropDown.DropDownHeight = this.DropDownHeight;
            }
        }

        /// <summary>
        /// Registers zoom level command.
        /// </summary>
        /// <param name="zoomLevel">The zoom level.</param>
        /// <param name="text">The text.</param>
        /// <param name="dataTemplate">The visual element of the button.</param>
        /// <param name="imageUri">The image URI.</param>
        public void RegisterSetZoomLevelCommand(int zoomLevel, string text, DataTemplate dataTemplate, Uri imageUri)
        {
            CommandDescription cd = new CommandDescription
            {
                Command = new RoutedUICommand(text, "SetZoomLevelCommand", typeof(MapZoomBar)),
                DataTemplate = dataTemplate,
                ImageUri = imageUri,
                CommandParameter = zoomLevel
            };

            var ceh = new CanExecuteRoutedEventHandler(this.CanExecuteChangeZoomLevelCommand);
            var eeh = new ExecutedRoutedEventHandler(this.ExecuteChangeZoomLevelCommand);

            // The binding is added before the command. Adding the command raises CollectionChanged
            // and rebuilds the UI, and that rebuild copies CommandBindingCollection into
            // CommandBindings.
            this.CommandBindingCollection.Add(new CommandBinding(cd.Command, eeh, ceh));
            this.Commands.Add(cd);
        }

        /// <summary>
        /// Toggles the map zoom bar's visibility.
        /// </summary>
        public void ToggleVisibility()
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The bar is only shown again if the map itself allows zoom bar visibility.
                if (this.MapControl.ZoomBarVisibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Called when MapZoomBar.MouseLeftButtonDown event fires.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The left-button events are marked handled so that clicks on the zoom bar do not
            // reach the map underneath.
            e.Handled = true;
        }

        /// <summary>
        /// Called when the MapZoomBar.MouseLeftButtonUp event fires.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            e.Handled = true;
        }

        /// <summary>
        /// Called when the <see cref="RadMap" /> that the MapZoomBar visualizes has been initialized
        /// </summary>
        /// <param name="oldMapControl">The old map control.</param>
        /// <param name="newMapControl">The new map control.</param>
        protected override void OnMapInitialize(RadMap oldMapControl, RadMap newMapControl)
        {
            // BeginInit suppresses the UI rebuild for each of the five preset registrations.
            // EndInit then builds the slider and the presets panel once.
            this.BeginInit();
            this.AddDefaultZoomCommands();
            this.EndInit();
        }

        /// <summary>
        /// DependencyProperties the changed callback.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="eventArgs">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void DropDownHeightChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            MapZoomBar mapZoomBar = source as MapZoomBar;

            if (mapZoomBar != null && mapZoomBar.MapNavigationDropDown != null)
            {
                mapZoomBar.MapNavigationDropDown.DropDownHeight = (double)eventArgs.NewValue;
            }
        }

        /// <summary>
        /// Adds the default zoom commands.
        /// </summary>
        private void AddDefaultZoomCommands()
        {
            // This flag keeps the five presets from being registered twice if the map is
            // initialized again.
            if (!this.defaultCommandsRegistered)
            {
                // The template is read once, when registration happens, so a template assigned to
                // ZoomLevelButtonTemplate later does not affect the default presets.
                DataTemplate presetTemplate = this.ZoomLevelButtonTemplate;

                this.RegisterSetZoomLevelCommand(2, LocalizationManager.GetString("MapPresetZoomLevelWorld"), presetTemplate, null);
                this.RegisterSetZoomLevelCommand(6, LocalizationManager.GetString("MapPresetZoomLevelState"), presetTemplate, null);
                this.RegisterSetZoomLevelCommand(10, LocalizationManager.GetString("MapPresetZoomLevelRegion"), presetTemplate, null);
                this.RegisterSetZoomLevelCommand(14, LocalizationManager.GetString("MapPresetZoomLevelCity"), presetTemplate, null);
                this.RegisterSetZoomLevelCommand(18, LocalizationManager.GetString("MapPresetZoomLevelNeighborhood"), presetTemplate, null);

                this.defaultCommandsRegistered = true;
            }
        }

        private bool defaultCommandsRegistered;

        /// <summary>
        /// Initializes UI controls.
        /// </summary>
        private void InitializeUIControls()
        {
            // The UI is rebuilt only when a map is attached and no Begin/EndInit batch is in
            // progress.
            if (this.MapControl != null && !initializing)
            {
                this.SliderInitialize();
                this.MapNavigationDropDownInitialize();
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Commands control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Commands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Bindings for removed commands are dropped before the rebuild. Added items need no
            // work here because RegisterSetZoomLevelCommand has already added their bindings.
            this.RemoveCommands(e.OldItems);
            this.InitializeUIControls();
        }

        /// <summary>
        /// Calculates whether the zoom level command can be executed.
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteChangeZoomLevelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.MapControl != null;
        }

        /// <summary>
        /// Executes the zoom level command.
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecuteChangeZoomLevelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is always the boxed int set during registration. The zoom level is
            // written to the internal property, which is also two-way bound to the slider value.
            int zoomLevel = (int)e.Parameter;
            this.MapControl.SetValue(RadMap.InternalZoomLevelProperty, zoomLevel);
        }

        /// <summary>
        /// Called when the mouse enters the DropDown button.        
        /// </summary>
        /// <param name="sender">The source sender.</param>
        /// <param name="e">The event args.</param>
        private void DropDownButtonMouseEnter(object sender, MouseEventArgs e)
        {
            this.isMouseOverNavigationComponent = true;
        }

        /// <summary>
        /// Called when the mouse leaves the DropDown button.        
        /// </summary>
        /// <param name="sender">The source sender.</param>
        /// <param name="e">The event args.</param>
        private void DropDownButtonMouseLeave(object sender, MouseEventArgs e)
        {
            this.isMouseOverNavigationComponent = false;

            // Restart timer whenever mouse leaves the DropDown button                        
            this.CloseActionTimer.Start();
        }

        /// <summary>
        /// Called when the mouse enters the DropDown popup.        
        /// </summary>
        /// <param name="sender">The source sender.</param>
        /// <param name="e">The event args.</param>
        private void DropDownPopupMouseEnter(object sender, MouseEventArgs e)
        {
            this.isMouseOverNavigationComponent = true;
        }

        /// <summary>
        /// Called when the mouse leaves the DropDown popup.        
        /// </summary>
        /// <param name="sender">The source sender.</param>
        /// <param name="e">The event args.</param>
        private void DropDownPopupMouseLeave(object sender, MouseEventArgs e)
        {
            this.isMouseOverNavigationComponent = false;

            // Restart timer whenever mouse leaves the Navigation Presenter            
            this.CloseActionTimer.Start();
        }

        /// <summary>
        /// Calculates the maps drop-down popup horizontal offset.
        /// </summary>
        /// <returns>The horizontal offset.</returns>
        private double CalculateDropDownPopupHorizontalOffset()
        {
            double actualOffset = 0;

            if (this.MapNavigationDropDown != null && this.MapNavigationDropDownPopupWrapper != null)
            {
                // Get the popup required width
                this.MapNavigationDropDownPopupWrapper.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // The wrapper is measured with unbounded space so that DesiredSize holds its
                // natural width. The offset is that width minus the button width and a fixed 3 px
                // gap, and the result can be negative.
                actualOffset = this.MapNavigationDropDownPopupWrapper.DesiredSize.Width - (this.MapNavigationDropDown.ActualWidth + DefaultMapZoomBarOffset);
            }

            return actualOffset;
        }

        /// <summary>
        /// Event handler for the CloseActionTimerTick event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
        private void CloseActionTimerTick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();

            // If the mouse is outside the navigation component when the timer fires, close the drop-down
            if (!this.isMouseOverNavigationComponent)
            {
                // This assumes the drop-down template part exists. The timer is only started by
                // handlers that are attached to that part.
                this.MapNavigationDropDown.IsOpen = false;
            }
        }

        private void MapCommandDropDownOpening(object sender, RoutedEventArgs e)
        {
            RadDropDownButton dropDownButton = sender as RadDropDownButton;

            // When the system aligns menus to the right, the popup is shifted horizontally by a
            // measured amount so it lines up with the drop-down button.
            if (SystemParameters.MenuDropAlignment)
            {
                double horizontalOffset = this.CalculateDropDownPopupHorizontalOffset();
                dropDownButton.DropDownPopup.HorizontalOffset = horizontalOffset;
            }

            HACKS.ForceTransparentPopupBackgroundOnDropDownButton(dropDownButton);
            // This asks WPF to requery CanExecute, so preset commands update their enabled state
            // while the drop-down opens.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Initializes the MapNavigationDropDown UI control.
        /// </summary>
        private void MapNavigationDropDownInitialize()
        {
            if (this.MapNavigationDropDown != null)
            {
                // Each handler is removed before it is added, so running this method again, once
                // per Commands change, never attaches duplicate handlers.
                this.MapNavigationDropDown.DropDownOpening -= MapCommandDropDownOpening;
                this.MapNavigationDropDown.DropDownOpening += MapCommandDropDownOpening;

                // Track whether the mouse is over the navigation component
                this.MapNavigationDropDown.MouseEnter -= this.DropDownButtonMouseEnter;
                this.MapNavigationDropDown.MouseEnter += this.DropDownButtonMouseEnter;
                this.MapNavigationDropDown.MouseLeave -= this.DropDownButtonMouseLeave;
                this.MapNavigationDropDown.MouseLeave += this.DropDownButtonMouseLeave;
            }

            if (this.MapNavigationDropDownPopupWrapper != null)
            {
                // Track whether the mouse is over the navigation component
                this.MapNavigationDropDownPopupWrapper.MouseEnter -= this.DropDownPopupMouseEnter;
                this.MapNavigationDropDownPopupWrapper.MouseEnter += this.DropDownPopupMouseEnter;
                this.MapNavigationDropDownPopupWrapper.MouseLeave -= this.DropDownPopupMouseLeave;
                this.MapNavigationDropDownPopupWrapper.MouseLeave += this.DropDownPopupMouseLeave;
            }
        }

        /// <summary>
        /// Initializes zoom slider.
        /// </summary>
        private void SliderInitialize()
        {
            if (this.MapControl != null)
            {
                if (this.ZoomSlider != null)
                {
                    // The values are assigned directly before the bindings are set up, so that the
                    // slider's range and value are already correct.
                    ZoomSlider.Minimum = MapControl.MinZoomLevel;
                    ZoomSlider.Maximum = MapControl.MaxZoomLevel;
                    ZoomSlider.Value = MapControl.ZoomLevel;

                    Binding binding = new Binding("MinZoomLevel");
                    binding.Source = MapControl;
                    binding.Mode = BindingMode.OneWay;
                    BindingOperations.SetBinding(ZoomSlider, RangeBase.MinimumProperty, binding);

                    binding = new Binding("MaxZoomLevel");
                    binding.Source = MapControl;
                    binding.Mode = BindingMode.OneWay;
                    BindingOperations.SetBinding(ZoomSlider, RangeBase.MaximumProperty, binding);

                    binding = new Binding("Value");
                    binding.Source = ZoomSlider;
                    binding.Mode = BindingMode.TwoWay;
                    // The map's internal zoom level follows the slider in both directions, while
                    // the minimum and maximum flow one way only, from the map to the slider.
                    BindingOperations.SetBinding(MapControl, RadMap.InternalZoomLevelProperty, binding);
                }

                if (this.ZoomPresetsPanel != null)
                {
                    ZoomPresetsPanel.Visibility = this.MapControl.ZoomBarPresetsVisibility;
                    var presetsPanel = ZoomPresetsPanel;
                    presetsPanel.Children.Clear();
                    presetsPanel.RowDefinitions.Clear();

                    // If MinZoomLevel equals MaxZoomLevel this is zero, and the ratios below
                    // divide by zero and produce NaN or infinite star heights. This only matters
                    // when at least one command falls inside that single-level range.
                    var totalZoomLevels = this.MapControl.MaxZoomLevel - this.MapControl.MinZoomLevel;

                    int got = this.MapControl.MaxZoomLevel;
                    double ratio;
                    RowDefinition rd;

                    var firstRow = true;
                    CommandDescription lastLowerCmd = null;

                    // Commands are sorted ascending by zoom level and then walked from the highest
                    // level down, so grid rows are added top to bottom in descending zoom order,
                    // with the highest level at the top of the panel.
                    CommandDescription[] allCmds = this.Commands.OrderBy(description => (int)description.CommandParameter).ToArray();
                    for (int index = allCmds.Length - 1; index >= 0; index--)
                    {
                        CommandDescription cmd = allCmds[index];
                        int level = (int)cmd.CommandParameter;
                        // Commands that are not allowed, or whose level falls outside the map's
                        // current zoom range, get no row and no button.
                        if (!cmd.IsAllowed ||
                            level < this.MapControl.MinZoomLevel ||
                            level > this.MapControl.MaxZoomLevel)
                        {
                            continue;
                        }

                        if (firstRow)
                        {
                            // The first allowed command gets a spacer row covering the gap between
                            // MaxZoomLevel and its own level. For example, with Min 1, Max 20 and
                            // a top preset at 18, the ratio is (20 - 18) / 19, about 0.105, which
                            // gives a star height of about 10.5.
                            ratio = (got - level) / (double)totalZoomLevels;
                            rd = new RowDefinition();
                            rd.Height = new GridLength(ratio * 100, GridUnitType.Star);
                            presetsPanel.RowDefinitions.Add(rd);
                            firstRow = false;
                        }

                        got = level;
                        lastLowerCmd = null;

                        // traverse down the zoom levels to find the next lower allowed level
                        int lowerLevel;
                        for (int i = index - 1; i >= 0; i--)
                        {
                            lowerLevel = (int)allCmds[i].CommandParameter;
                            if (allCmds[i].IsAllowed && lowerLevel >= this.MapControl.MinZoomLevel && lowerLevel <= this.MapControl.MaxZoomLevel)
                            {
                                level = lowerLevel;
                                lastLowerCmd = allCmds[i];
                                break;
                            }
                        }

                        // if there is no such level, set the level to MinZoomLevel
                        if (lastLowerCmd == null)
                        {
                            level = this.MapControl.MinZoomLevel;
                        }

                        ContentPresenter commandPresenter = new ContentPresenter() { Content = cmd, ContentTemplate = cmd.DataTemplate };
                        commandPresenter.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        // This keeps the height of the most recently measured presenter, which is
                        // the lowest preset. CoomandPanelSizeChanged uses it to resize the last
                        // and first rows once the panel has a real height.
                        lastPresenterHeight = commandPresenter.DesiredSize.Height;

                        // Each row spans from this preset down to the next allowed lower preset,
                        // or down to MinZoomLevel if there is none. For example, 14 down to 10
                        // over a range of 19 gives 4 / 19 * 100, about 21 stars, so each preset's
                        // share of the panel height matches its share of the zoom range.
                        ratio = (got - level) / (double)totalZoomLevels;
                        rd = new RowDefinition();
                        rd.Height = new GridLength(ratio * 100, GridUnitType.Star);
                        presetsPanel.RowDefinitions.Add(rd);
                        commandPresenter.VerticalAlignment = VerticalAlignment.Top;
                        // The negative top margin of half the measured height lifts the button so
                        // its centre sits on the row's top edge. That edge is the point matching
                        // the preset's zoom level on the slider.
                        commandPresenter.Margin = new Thickness(0, -commandPresenter.DesiredSize.Height / 2, 0, 0);
                        Grid.SetRow(commandPresenter, presetsPanel.RowDefinitions.Count - 1);
                        presetsPanel.Children.Add(commandPresenter);

                        // No lower allowed preset remains, so this row already reaches
                        // MinZoomLevel and the loop ends. Any commands left at lower indices were
                        // already found not allowed or out of range.
                        if (lastLowerCmd == null)
                        {
                            got = level;
                            break;
                        }
                    }

                    // The handler removes itself the first time it runs on a grid with more than
                    // one row. A grid with zero or one row keeps the handler attached, and each
                    // new call to this method attaches another one.
                    presetsPanel.SizeChanged += CoomandPanelSizeChanged;

                    // The control's CommandBindings are replaced with the current set, so bindings
                    // for commands that were removed stop routing to this control.
                    this.CommandBindings.Clear();
                    this.CommandBindings.AddRange(CommandBindingCollection);
                }
            }
        }

        private void CoomandPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null && grid.RowDefinitions.Count > 1)
            {
                grid.SizeChanged -= CoomandPanelSizeChanged;

                RowDefinition lastriw = grid.RowDefinitions[grid.RowDefinitions.Count - 1];
                // The last row is resized from the lowest button's height relative to the panel's
                // actual height, scaled by 50. For example, a 20 px presenter in a 400 px panel
                // gives 2.5 stars, so this row is sized relative to the button instead of the zoom
                // range.
                lastriw.Height = new GridLength(lastPresenterHeight / grid.ActualHeight * 50.0, GridUnitType.Star);

                RowDefinition topriw = grid.RowDefinitions[0];
                // A zero-height top row means the highest preset sits exactly at MaxZoomLevel.
                // Giving that row half a button height in pixels keeps the button, which is lifted
                // by half its height, from being clipped at the top.
                if (topriw.Height.Value == 0)
                {
                    topriw.Height = new GridLength(lastPresenterHeight / 2, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Removes routed commands.
        /// </summary>
        /// <param name="commandDefs">The command defs.</param>
        private void RemoveCommands(IList commandDefs)
        {
            if (commandDefs != null)
            {
                foreach (CommandDescription desc in commandDefs)
                {
                    // Each binding is matched by reference to the command instance, since every
                    // registration creates its own RoutedUICommand.
                    CommandBinding cmdBinding = this.CommandBindingCollection.Cast<CommandBinding>().Where(cmd => cmd.Command == desc.Command).FirstOrDefault();

                    if (cmdBinding != null)
                    {
                        this.CommandBindingCollection.Remove(cmdBinding);
                    }
                }
            }
        }
    }
}
