namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Diagrams.Core;

    using Extensions.Data;

    /// <summary>
    /// Represents the base class for all settings panes. In addition, this class holds DependencyProperties for all common properties like fill and stroke colors.
    /// </summary>
    public abstract class SettingsPaneBase : Control
    {
        /// <summary>
        /// Identifies the <see cref="Diagram"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register("Diagram", typeof(RadDiagram), typeof(SettingsPaneBase), new PropertyMetadata(null, OnDiagramPropertyChanged));
        
        /// <summary>
        /// Identifies the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(SettingsPaneBase), new PropertyMetadata(false, OnIsActivePropertyChanged));

        /// <summary>
        /// Gets or sets the RadDiagram instance on which this settings pane operates. 
        /// </summary>
        /// <value> RadDiagram instance on which this settings pane operates. </value>
        public RadDiagram Diagram
        {
            get
            {
                return (RadDiagram)this.GetValue(SettingsPaneBase.DiagramProperty);
            }
            set
            {
                this.SetValue(SettingsPaneBase.DiagramProperty, value);
            }
        }

        /// <summary>
        /// Defines whether the settings pane is currently active.
        /// </summary>
        /// <value> Gets or sets a value signaling whether the settings pane is currently active. </value>
        public bool IsActive
        {
            get
            {
                return (bool)this.GetValue(SettingsPaneBase.IsActiveProperty);
            }
            set
            {
                this.SetValue(SettingsPaneBase.IsActiveProperty, value);
            }
        }
  
        /// <summary>
        /// Called when <see cref="IsActiveProperty"/> is changed.
        /// </summary>
        /// <param name="oldValue">Value of <see cref="IsActiveProperty"/> prior to the property update. </param>
        /// <param name="newValue">Value of <see cref="IsActiveProperty"/> after the property update.</param>
        protected virtual void OnIsActivePropertyChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Called when <see cref="DiagramProperty"/> is changed.
        /// </summary>
        /// <param name="oldValue">Value of <see cref="DiagramProperty"/> prior to the property update. </param>
        /// <param name="newValue">Value of <see cref="DiagramProperty"/> after the property update.</param>
        protected virtual void OnDiagramPropertyChanged(RadDiagram oldValue, RadDiagram newValue)
        {
            // Derived overrides must call the base, or the diagram event subscriptions are not
            // moved to the new diagram.
            this.HandleDiagramEvents(oldValue, newValue);
        }

        /// <summary>
        /// Handles the change of the selection of the RadDiagram instance bound to this settings pane.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDiagramSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the activation of additional content of the RadDiagram instance bound to this settings pane.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDiagramAdditionalContentActivated(object sender, AdditionalContentActivatedEventArgs e)
        {
        }
            
        /// <summary>
        /// Handles the change of the bounds of the selection of the RadDiagram instance bound to this settings pane.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDiagramSelectionBoundsChanged(object sender, EventArgs e)
        {
        }
        
        private static void OnDiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var instance = d as SettingsPaneBase;
            // Forwards the change to the instance virtual, so subclasses react without a static
            // callback.
            instance.OnDiagramPropertyChanged(args.OldValue as RadDiagram, args.NewValue as RadDiagram);
        }
           
        private static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var instance = d as SettingsPaneBase;
            // Forwards the change to the instance virtual, so subclasses react without a static
            // callback.
            instance.OnIsActivePropertyChanged((bool)args.OldValue, (bool)args.NewValue);
        }
        
        private void HandleDiagramEvents(RadDiagram oldDiagram, RadDiagram newDiagram)
        {              
            // Handlers are detached from the old diagram first. This stops it from keeping the
            // pane alive or raising events into it.
            if (oldDiagram != null)
            {
                oldDiagram.SelectionChanged -= this.OnDiagramSelectionChanged;
                oldDiagram.SelectionBoundsChanged -= this.OnDiagramSelectionBoundsChanged;
                oldDiagram.AdditionalContentActivated -= this.OnDiagramAdditionalContentActivated;
            }

            if (newDiagram != null)
            {
                newDiagram.SelectionChanged += this.OnDiagramSelectionChanged;
                newDiagram.SelectionBoundsChanged += this.OnDiagramSelectionBoundsChanged;
                newDiagram.AdditionalContentActivated += this.OnDiagramAdditionalContentActivated;
                ((IGraphInternal)newDiagram).UpdateAdorners();
            }
        }
    }
}
