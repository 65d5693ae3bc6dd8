using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Collections.Generic;

    /// <summary>
    /// The <see cref="RulerVirtualizingPanel"/> is a <see cref="Panel"/> that positions and sizes child UIElements values.
    /// </summary>
    public class RulerVirtualizingPanel : Panel
    {
        /// <summary>
        /// Fixed order: 0 scale, 1 skew, 2 rotate, 3 translate. ApplyPlacement and ApplyTranslation
        /// look these up by index, so reordering or inserting children breaks both.
        /// </summary>
        private readonly TransformGroup transform;
        private RulerContainerGenerator containerGenerator;
        private RulerContainerRecycler recyclingContext;
        private RulerScale rulerScale = RulerScale.Empty;

        /// <summary>
        /// Initializes a new instance of <see cref="RulerVirtualizingPanel"/>.
        /// </summary>
        public RulerVirtualizingPanel()
        {
            // The whole panel is rotated and flipped for each placement, so every child can be
            // laid out as if the ruler were horizontal.
            this.transform = CreateTransform();

            this.RenderTransform = this.transform;
            // The rotation pivots on the top-left corner, which is what the offsets set in
            // ApplyPlacement assume.
            this.RenderTransformOrigin = new Point(0, 0);
        }

        /// <summary>
        /// Refreshes the measurement and visible items of the control.
        /// </summary>
        /// <param name="viewport">Visible area to set.</param>
        /// <param name="zoom">Zoom to set.</param>
        /// <param name="placement">Placement to set.</param>
        /// <param name="measurementUnit">Measurement unit to use internally.</param>
        /// <param name="scaleDefinitions">Scale definitions.</param>
        public void Refresh(Rect viewport, double zoom, Dock placement, MeasurementUnit measurementUnit, IEnumerable<DiagramScaleDefinition> scaleDefinitions)
        {
            // Min and max are the visible range along the ruler axis, in the chosen measurement
            // unit rather than DIPs.
            double min = 0d;
            double max = 0d;

            // Horizontal rulers follow the viewport's X range and vertical rulers its Y range.
            if (IsHorizontal(placement))
            {
                min = MeasurementUnitConverter.FromDip(viewport.Left, measurementUnit);
                max = MeasurementUnitConverter.FromDip(viewport.Right, measurementUnit);
            }
            else
            {
                min = MeasurementUnitConverter.FromDip(viewport.Top, measurementUnit);
                max = MeasurementUnitConverter.FromDip(viewport.Bottom, measurementUnit);
            }

            this.rulerScale.Min = min;
            this.rulerScale.Max = max;
            this.rulerScale.Zoom = zoom;
            this.rulerScale.Placement = placement;
            this.rulerScale.MeasurementUnit = measurementUnit;
            this.rulerScale.ScaleDefinitions = scaleDefinitions;

            // The placement transform is updated before measuring. Right and Bottom use
            // ActualWidth and ActualHeight from the last layout pass.
            this.ApplyPlacement();

            this.InvalidateMeasure();
        }

        /// <summary>
        /// Removes the visual children first, then drops the recycled and generated containers so
        /// none are reused after unload.
        /// </summary>
        internal void Clear()
        {
            this.Children.Clear();

            this.recyclingContext.Clear();
            this.containerGenerator.Clear();
        }

        /// <summary>
        /// Must run before Refresh or any layout pass, because measure and arrange use the recycler
        /// and scale created here.
        /// </summary>
        internal void Initialize(RulerContainerGenerator rulerContainerGenerator)
        {
            if (rulerContainerGenerator == null)
            {
                throw new ArgumentNullException("rulerContainerGenerator");
            }

            this.containerGenerator = rulerContainerGenerator;

            // Each newly generated container becomes a visual child as soon as it is produced.
            this.containerGenerator.ContainerGenerated += (_, __) =>
            {
                var container = this.containerGenerator.GetGeneratedContainer();

                if (container != null)
                {
                    this.Children.Add(container);
                }
            };

            this.recyclingContext = new RulerContainerRecycler(this.containerGenerator);

            // Replaces the shared Empty scale with an instance this panel owns, since Refresh
            // writes into it.
            this.rulerScale = new RulerScale();

            // On unload all containers are released, and the next load starts from nothing.
            this.Unloaded += (_, __) => this.Clear();
        }

        #region overriden

        /// <summary>
        /// Measures the child elements of a <see cref="Panel"/> in anticipation of arranging them during the <see cref="M:System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size)"/> pass.
        /// </summary>
        /// <param name="availableSize">The size that the <see cref="Panel"/> can give to the child elements. Infinity can be specified as a value to indicate that the element will size to whatever content is available.</param>
        /// <returns>The size that the <see cref="Panel"/> determines it needs during layout, based on its calculations of child element sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var availableSizeResult = this.MeasureContainers(availableSize);

            return availableSizeResult;
        }

        /// <summary>
        /// When implemented in a derived class, positions child elements and determines a size for a <see cref="P:System.Windows.FrameworkElement.Panel"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double vertical = 0d;

            bool isHorizontal = IsHorizontal(this.rulerScale.Placement);

            // Only containers the recycler realized in the last measure are arranged. Children
            // that are not realized keep their previous arrangement.
            foreach (UIElement element in this.recyclingContext.RealizedContainers)
            {
                RulerScaleItem data = ExtractData(element);

                if (data != null)
                {
                    element.Arrange(new Rect(0, 0, 0, 0));

                    if (isHorizontal)
                    {
                        // Aligns each item to the far edge of the band. For example, a height of
                        // 30 and an item 10 high puts the item at y = 20.
                        vertical = finalSize.Height - element.DesiredSize.Height;
                    }
                    else
                    {
                        // For side rulers the panel is rotated, so its width is the ruler's
                        // thickness. Item height is still used because items are laid out
                        // unrotated.
                        vertical = finalSize.Width - element.DesiredSize.Height;
                    }

                    var desiredSize = element.DesiredSize;
                    // X is the item position in ruler units. The panel translation shifts it into
                    // view.
                    element.Arrange(new Rect(data.Position, vertical, desiredSize.Width, desiredSize.Height));
                }
            }

            return finalSize;
        }

        #endregion overriden

        #region private methods

        /// <summary>
        /// Extracts the data item from the container.
        /// </summary>
        /// <param name="container">The UI item container.</param>
        private static RulerScaleItem ExtractData(UIElement container)
        {
            var item = container as IRulerItemContainer;
            if (item != null)
            {
                return item.DataItem;
            }

            return null;
        }

        private static TransformGroup CreateTransform()
        {
            return new TransformGroup()
            {
                Children =
                {
                    /*0*/new ScaleTransform(),
                    /*1*/new SkewTransform(),
                    /*2*/new RotateTransform(),
                    /*3*/new TranslateTransform()
                }
            };
        }

        private static bool IsHorizontal(Dock placement)
        {
            return placement == Dock.Top || placement == Dock.Bottom;
        }

        private Size MeasureContainers(Size availableSize)
        {
            // Only items inside the current min/max range get containers.
            var items = this.rulerScale.GetVisibleData(); // Gets all visible ruler scale items

            HashSet<RulerScaleItem> inViewport = new HashSet<RulerScaleItem>(items); // Hash set items for faster Contains

            bool isHorizontal = IsHorizontal(this.rulerScale.Placement);

            var maxOffeset = 0d;

            // Begin and Complete bracket the loop. Containers whose items are not in inViewport
            // are recycled at Complete.
            this.recyclingContext.Begin(inViewport);

            foreach (var item in items)
            {
                var container = this.recyclingContext.GetContainerForItem(item);

                //// measure twice to get the correct size when text is changed
                container.Measure(new Size(0d, 0d));

                if (isHorizontal)
                {
                    container.Measure(availableSize);
                }
                else
                {
                    // Width and height are swapped for side rulers, because the rotated panel's
                    // height runs along the ruler.
                    container.Measure(new Size(availableSize.Height, availableSize.Width));
                }

                // In the unrotated layout, height is always the thickness across the ruler. The
                // largest value sets the band size.
                var currentOffset = container.DesiredSize.Height;

                if (!Utils.IsNanOrInfinity(currentOffset))
                {
                    maxOffeset = Math.Max(maxOffeset, currentOffset);
                }
            }

            this.recyclingContext.Complete();

            // The translation depends on Min and Zoom, which Refresh may just have changed.
            this.ApplyTranslation();

            // When the size is unbounded, the ruler's thickness becomes the tallest item, and the
            // other dimension falls back to the minimum size.
            if (Utils.IsNanOrInfinity(availableSize.Height))
            {
                availableSize.Height = isHorizontal ? maxOffeset : this.MinHeight;
            }

            if (Utils.IsNanOrInfinity(availableSize.Width))
            {
                availableSize.Width = !isHorizontal ? maxOffeset : this.MinWidth;
            }

            return availableSize;
        }
    
        private void ApplyTranslation()
        {
            var translateTransform = this.transform.Children[3] as TranslateTransform;

            // Shifts the content so Min lands at the panel edge. For example, Min 100 at zoom 2
            // gives -200 units, converted to DIPs and rounded to a whole pixel so ticks stay
            // sharp.
            var value = MeasurementUnitConverter.ToDip(-rulerScale.Min * rulerScale.Zoom, rulerScale.MeasurementUnit);

            double newValue = Math.Round(value, 0);

            if (IsHorizontal(this.rulerScale.Placement))
            {
                translateTransform.X = newValue;
            }
            else
            {
                translateTransform.Y = newValue;
            }
        }

        /// <summary>
        /// Sets the flip, rotation and base offset for the dock side. Dock values other than these
        /// four leave the transform unchanged.
        /// </summary>
        private void ApplyPlacement()
        {
            var scale = this.transform.Children[0] as ScaleTransform;
            var rotate = this.transform.Children[2] as RotateTransform;
            var translate = this.transform.Children[3] as TranslateTransform;

            switch (this.rulerScale.Placement)
            {
                case Dock.Top:
                    {
                        scale.ScaleY = 1;
                        rotate.Angle = 0;
                        translate.X = 0;
                        translate.Y = 0;
                    }
                    break;
                case Dock.Left:
                    {
                        // Rotating 90° and flipping Y turns the horizontal layout into a left
                        // ruler whose ticks face the content.
                        scale.ScaleY = -1;
                        rotate.Angle = 90;
                        translate.X = 0;
                        translate.Y = 0;
                    }
                    break;
                case Dock.Right:
                    {
                        scale.ScaleY = 1;
                        rotate.Angle = 90;
                        // After a 90° rotation the content swings left of the origin, so it is
                        // moved back by the panel width.
                        translate.X = this.ActualWidth;
                        translate.Y = 0;
                    }
                    break;
                case Dock.Bottom:
                    {
                        // Flipping Y makes the ticks grow upward from the bottom edge. Shifting by
                        // the height brings the flipped content back into view.
                        scale.ScaleY = -1;
                        rotate.Angle = 0;
                        translate.X = 0;
                        translate.Y = this.ActualHeight;
                    }
                    break;
            }
        }

        #endregion
    }
}
