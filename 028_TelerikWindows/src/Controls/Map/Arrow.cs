/*
 * Arrow is a templated control whose template provides two RotateTransform parts, and
 * OnApplyTemplate turns the Direction value into one rotation angle set on both parts. Left gives
 * 90, Up 180 and Right 270 degrees, while Down and any other value leave the template's own angles
 * untouched. Direction is read only when the template is applied, because the property has no
 * change callback.
 */
namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Telerik.Windows.Controls.Map;

    /// <summary>
    /// Represents an arrow control that can face one of the four main directions.
    /// </summary>
    [TemplatePart(Name = OuterArrowTransformPartName, Type = typeof(RotateTransform))]
    [TemplatePart(Name = InnerArrowTransformPartName, Type = typeof(RotateTransform))]
    public class Arrow : Control
    {
        /// <summary>
        /// These names must match the names of RotateTransform elements in the control template; a
        /// missing or differently typed part is simply skipped.
        /// </summary>
        private const string OuterArrowTransformPartName = "PART_OuterArrowTransform";
        private const string InnerArrowTransformPartName = "PART_InnerArrowTransform";

        /// <summary>
        /// Identifies the <see cref="Direction"/> property.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(ArrowDirection), typeof(Arrow),
             new PropertyMetadata());

        /// <summary>
        /// Initializes a new instance of the Arrow class.
        /// </summary>
        [Description("Initializes a new instance of the Arrow class.")]
        public Arrow()
        {
            // Lets the framework find the theme style, and with it the template that holds the two
            // transform parts.
            this.DefaultStyleKey = typeof(Arrow);
        }

        /// <summary>
        /// Gets or sets the arrow direction.
        /// </summary>
        [Description("Gets or sets the arrow direction.")]
        public ArrowDirection Direction
        {
            get { return (ArrowDirection)this.GetValue(DirectionProperty); }
            set { this.SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Looked up again on every access through GetTemplateChild, so it is null before a
        /// template is applied or when the part is absent or not a RotateTransform.
        /// </summary>
        private RotateTransform OuterArrowTransform
        {
            get
            {
                return this.GetTemplateChild(OuterArrowTransformPartName) as RotateTransform;
            }
        }

        private RotateTransform InnerArrowTransform
        {
            get
            {
                return this.GetTemplateChild(InnerArrowTransformPartName) as RotateTransform;
            }
        }

        /// <summary>
        /// Builds the visual tree for the System.Windows.Controls.Button when a new template is applied.
        /// </summary>
        [Description("Builds the visual tree for the System.Windows.Controls.Button when a new template is applied.")]
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Example: with Direction set to Right, both the outer and inner transforms get Angle
            // 270, so the two shapes turn together.
            switch (this.Direction)
            {
                default:
                    break;
                case ArrowDirection.Left:
                    // Each part is checked on its own, so a template with only one of the two
                    // transforms still gets that one rotated.
                    if (this.OuterArrowTransform != null)
                    {
                        this.OuterArrowTransform.Angle = 90;
                    }
                    if (this.InnerArrowTransform != null)
                    {
                        this.InnerArrowTransform.Angle = 90;
                    }
                    break;
                case ArrowDirection.Up:
                    if (this.OuterArrowTransform != null)
                    {
                        this.OuterArrowTransform.Angle = 180;
                    }
                    if (this.InnerArrowTransform != null)
                    {
                        this.InnerArrowTransform.Angle = 180;
                    }
                    break;
                case ArrowDirection.Right:
                    if (this.OuterArrowTransform != null)
                    {
                        this.OuterArrowTransform.Angle = 270;
                    }
                    if (this.InnerArrowTransform != null)
                    {
                        this.InnerArrowTransform.Angle = 270;
                    }
                    break;
                // Down sets no angle, so the arrow keeps whatever angle the template gives its
                // transforms.
                case ArrowDirection.Down:
                    break;
            }
        }
    }
}
