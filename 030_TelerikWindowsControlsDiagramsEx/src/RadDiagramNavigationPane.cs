namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    using Telerik.Windows.Automation.Peers;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a RadDiagramNavigationPane.
    /// </summary>
    public class RadDiagramNavigationPane : Control
    {
        #region Properties

        /// <summary>
        /// Identifies the Diagram dependency property.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty;

        /// <summary>
        /// Identifies the ThumbnailProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbnailStyleProperty;

        /// <summary>
        /// Identifies the SliderStyleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty SliderStyleProperty;

        /// <summary>
        /// Identifies the AutofitButtonStyleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty AutofitButtonStyleProperty;

        /// <summary>
        /// Identifies the ExpandButtonStyleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandButtonStyleProperty;

        /// <summary>
        /// Identifies the IsAutofitButtonVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAutofitButtonVisibleProperty;

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty;

        /// <summary>
        /// Template part "ZoomSlider". It is null if the template has no matching RadSlider.
        /// </summary>
        private RadSlider slider;
        /// <summary>
        /// Template part "Thumbnail". RefreshThumbnail does nothing while this is null.
        /// </summary>
        private RadDiagramThumbnail thumbnail;

        /// <summary>
        /// All properties are registered before the default style key is overridden. Each style
        /// property defaults to null, meaning the template's own style applies.
        /// </summary>
        static RadDiagramNavigationPane()
        {
            DiagramProperty = DependencyProperty.Register("Diagram", typeof(RadDiagram), typeof(RadDiagramNavigationPane), new PropertyMetadata(null));
            ThumbnailStyleProperty = DependencyProperty.Register("ThumbnailStyle", typeof(Style), typeof(RadDiagramNavigationPane), new PropertyMetadata(null));            
            SliderStyleProperty = DependencyProperty.Register("SliderStyle", typeof(Style), typeof(RadDiagramNavigationPane), new PropertyMetadata(null));
            AutofitButtonStyleProperty = DependencyProperty.Register("AutofitButtonStyle", typeof(Style), typeof(RadDiagramNavigationPane), new PropertyMetadata(null));
            ExpandButtonStyleProperty = DependencyProperty.Register("ExpandButtonStyle", typeof(Style), typeof(RadDiagramNavigationPane), new PropertyMetadata(null));
            // The autofit button is visible by default.
            IsAutofitButtonVisibleProperty = DependencyProperty.Register("IsAutofitButtonVisible", typeof(bool), typeof(RadDiagramNavigationPane), new PropertyMetadata(true));
            // The pane starts collapsed.
            IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(RadDiagramNavigationPane), new PropertyMetadata(false));
                        
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramNavigationPane), new FrameworkPropertyMetadata(typeof(RadDiagramNavigationPane)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramNavigationPane" /> class.
        /// </summary>
        public RadDiagramNavigationPane()
        {
        }

        /// <summary>
        /// Gets or sets the thumbnail style.
        /// </summary>
        /// <value>The thumbnail style.</value>
        public Style ThumbnailStyle
        {
            get
            {
                return (Style)this.GetValue(ThumbnailStyleProperty);
            }

            set
            {
                this.SetValue(ThumbnailStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the slider style.
        /// </summary>
        /// <value>The slider.</value>
        public Style SliderStyle
        {
            get
            {
                return (Style)this.GetValue(SliderStyleProperty);
            }

            set
            {
                this.SetValue(SliderStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the autofit button.
        /// </summary>
        /// <value>The autofit button.</value>
        public Style AutofitButtonStyle
        {
            get
            {
                return (Style)this.GetValue(AutofitButtonStyleProperty);
            }

            set
            {
                this.SetValue(AutofitButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the expand button.
        /// </summary>
        /// <value>The expand button.</value>
        public Style ExpandButtonStyle
        {
            get
            {
                return (Style)this.GetValue(ExpandButtonStyleProperty);
            }

            set
            {
                this.SetValue(ExpandButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the diagram.
        /// </summary>
        /// <value>The diagram.</value>
        public RadDiagram Diagram
        {
            get
            {
                return (RadDiagram)this.GetValue(DiagramProperty);
            }

            set
            {
                this.SetValue(DiagramProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsAutofitButtonVisible property.
        /// </summary>
        public bool IsAutofitButtonVisible
        {
            get
            {
                return (bool)this.GetValue(IsAutofitButtonVisibleProperty);
            }

            set
            {
                this.SetValue(IsAutofitButtonVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }

            set
            {
                this.SetValue(IsExpandedProperty, value);
            }
        }
        #endregion        

        #region Methods
        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void RefreshThumbnail()
        {
            if (this.thumbnail != null)
            {
                this.thumbnail.RefreshThumbnail();
            }
        }

        /// <summary>
        /// Refreshes the zoom slider.
        /// </summary>
        public void RefreshZoomSlider()
        {
            if (this.slider != null)
            {
                // Bounds the slider to the diagram's allowed zoom range, so it cannot request a
                // zoom outside those limits.
                this.slider.Minimum = DiagramConstants.MinimumZoom;
                this.slider.Maximum = DiagramConstants.MaximumZoom;
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout
        /// pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays
        /// in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {   
            // The slider limits are set as soon as the part is found. The call is a no-op if the
            // part is missing.
            this.slider = this.GetTemplateChild("ZoomSlider") as RadSlider;
            this.RefreshZoomSlider();
            
            // The reference is replaced each time the template is applied, so refresh calls always
            // reach the current thumbnail.
            this.thumbnail = this.GetTemplateChild("Thumbnail") as RadDiagramThumbnail;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Registers the default style key with the library's style manager, so themed styles
            // resolve for this type.
            Telerik.Windows.Controls.StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramNavigationPane));
        }

        /// <summary>
        /// Creates the automation peer.
        /// </summary>
        /// <returns>The automation peer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the pane-specific peer to UI automation clients.
            return new DiagramNavigationPaneAutomationPeer(this);
        }
        #endregion
    }
}
