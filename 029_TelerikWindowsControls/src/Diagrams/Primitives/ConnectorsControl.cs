using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// Represents the items control of connectors.
    /// </summary>
    public class ConnectorsControl : ItemsControl, IThemable
    {
        /// <summary>
        /// Initializes static members of the <see cref="ConnectorsControl"/> class. 
        /// </summary>
        static ConnectorsControl()
        {
            // This points the control at its own default style in the theme, so the connector
            // template is picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectorsControl), new FrameworkPropertyMetadata(typeof(ConnectorsControl)));
        }

        /// <summary>
        /// Occurs when a connector measure is requested.
        /// </summary>
        public event EventHandler MeasureRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorsControl"/> class.
        /// </summary>
        public ConnectorsControl()
        {
        }

        /// <summary>
        /// Resets the theme to the default one.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        internal virtual void SetDefaultStyleKey()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(ConnectorsControl));
        }

        /// <summary>
        /// Handler for the <see cref="FrameworkElement.Initialize"/> method. This method is invoked whenever <see cref="FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The theme style key is applied again once initialization finishes, so theme changes
            // made through StyleManager take effect.
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Handler for the <see cref="ItemsControl.PrepareContainerForItemOverride"/>. This method is invoked whenever a container is initialized.
        /// </summary>
        /// <param name="element">RadDiagramConnector to prepare.</param>
        /// <param name="item">The item to use as the RadDiagramConnector.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            RadDiagramConnector connector = element as RadDiagramConnector;
            if (connector != null)
            {
                // Each generated connector container is subscribed here.
                // ClearContainerForItemOverride must undo it, or recycled or removed connectors
                // would keep raising measure requests.
                connector.OffsetChanged += this.OnConnectorOffsetChanged;
            }
        }

        /// <summary>
        /// Handler for the <see cref="ItemsControl.ClearContainerForItemOverride"/>. This method is invoked when a container is cleard.
        /// </summary>
        /// <param name="element">RadDiagramConnector to clear.</param>
        /// <param name="item">The cleared item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            RadDiagramConnector connector = element as RadDiagramConnector;
            if (connector != null)
            {
                // Mirrors the subscription in PrepareContainerForItemOverride, so a container can
                // be reused without collecting duplicate handlers.
                connector.OffsetChanged -= this.OnConnectorOffsetChanged;
            }
        }

        private void OnConnectorOffsetChanged(object sender, OffsetEventArgs e)
        {
            // Any move of a connector offset asks listeners to measure again. The event args carry
            // no detail about which connector moved.
            if (this.MeasureRequest != null)
            {
                this.MeasureRequest(this, EventArgs.Empty);
            }
        }
    }
}
