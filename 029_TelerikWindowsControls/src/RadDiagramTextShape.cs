/*
 * Defines a text diagram shape control with the same theming and interface forwarding as
 * RadDiagramShape, but without a geometry property or serialization overrides of its own.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The explicit IShape and IDiagramItem members below forward to the inherited control
    /// properties.
    /// </summary>
    public class RadDiagramTextShape : RadDiagramShapeBase, ITextShape
    {
        /// <summary>
        /// Registers RadDiagramTextShape as the default style key so its own template is looked up
        /// rather than the base class's.
        /// </summary>
        static RadDiagramTextShape()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramTextShape), new FrameworkPropertyMetadata(typeof(RadDiagramTextShape)));          
        }

        public RadDiagramTextShape()
        {
        }

        /// <summary>
        /// Resets the style to this instance to the values defined in the theme dictionary.
        /// </summary>
        public void ResetTheme()
        {
            // Reapplies the same theme key that OnInitialized sets.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramTextShape));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Set after base initialization so StyleManager resolves the RadDiagramTextShape theme
            // style.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramTextShape));
        }

        /// <summary>
        /// Reads and writes go straight to MinHeight, so the interface and the control share one
        /// value; the other three size limits follow the same pattern.
        /// </summary>
        double IShape.MinHeight
        {
            get
            {
                return this.MinHeight;
            }

            set
            {
                this.MinHeight = value;
            }
        }

        double IShape.MinWidth
        {
            get
            {
                return this.MinWidth;
            }

            set
            {
                this.MinWidth = value;
            }
        }

        double IShape.MaxHeight
        {
            get
            {
                return this.MaxHeight;
            }

            set
            {
                this.MaxHeight = value;
            }
        }

        double IShape.MaxWidth
        {
            get
            {
                return this.MaxWidth;
            }

            set
            {
                this.MaxWidth = value;
            }
        }

        bool IDiagramItem.IsEnabled
        {
            get { return this.IsEnabled; }
            set
            {
                this.IsEnabled = value;
            }
        }

        Visibility IDiagramItem.Visibility
        {
            get
            {
                return this.Visibility;
            }

            set
            {
                this.Visibility = value;
            }
        }
    }
}
