using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Contains common framework element extensions.
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// NaN or infinite coordinates are skipped, so the existing Canvas.Left or Canvas.Top value
        /// stays in place.
        /// </summary>
        public static void SetLocation(this UIElement element, double x, double y)
        {
            if (!Utils.IsNanOrInfinity(x))
            {
                element.SetValue(Canvas.LeftProperty, x);
            }

            if (!Utils.IsNanOrInfinity(y))
            {
			    element.SetValue(Canvas.TopProperty, y);
            }
        }

        public static void SetLayout(this FrameworkElement element, Rect rect)
        {
            SetLocation(element, rect.X, rect.Y);
            element.Width = rect.Width;
            element.Height = rect.Height;
        }

        public static void SetLocation(this UIElement element, Point point)
        {
            SetLocation(element, point.X, point.Y);
        }

        /// <summary>
        /// Clears the local value of the supplied property unless it is unset or is a binding.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <returns>True if the local value has been cleared.</returns>
        public static bool ClearIfNoBindingAndSet(this DependencyObject dependencyObject, DependencyProperty dependencyProperty)
        {
            object localValue = dependencyObject.ReadLocalValue(dependencyProperty);

            // Unset values and bindings are left alone, so a binding is never wiped out by
            // clearing.
            if (localValue == DependencyProperty.UnsetValue || localValue is BindingExpression)
            {
                return false;
            }

            dependencyObject.ClearValue(dependencyProperty);
            return true;
        }

	    /// <summary>
        /// Tries to find supremum for two items in supplied diagram.
        /// </summary>
        /// <param name="item1">The item1.</param>
        /// <param name="item2">The item2.</param>
        public static RadDiagramContainerShape GetSupremumContainer(this IShape item1, IShape item2)
        {
            if (item1 is DependencyObject && item2 is DependencyObject)
            {
                Func<IShape, RadDiagramContainerShape> getParentContainer = item => RadDiagramContainerShape.GetParentContainer(item as DependencyObject);

                if (getParentContainer(item1) == null || getParentContainer(item2) == null)
                {
                    return null;
                }

                // Shapes in the same container get that container, even when neither is nested
                // deeper.
                if (object.Equals(getParentContainer(item1), getParentContainer(item2)))
                {
                    return getParentContainer(item1);
                }

                var item1Parent = getParentContainer(item1);

                // The loop ends at the top of the container chain, where the parent is null.
                while (true)
                {
                    if (item1Parent.Contains(item2))
                    {
                        return item1Parent;
                    }

                    var parent = getParentContainer(item1Parent);
                    
                    if (parent == null)
                    {
                        return null;
                    }

                    if (parent.Contains(item2))
                    {
                        return parent;
                    }

                    item1Parent = parent;
                }
            }

            return null;
        }

        /// <summary>
        /// A container contains all items of some kind.   
        /// 
        /// NOTE It's not enough that an item is within the bounds of the container, it must belongs to its visual tree.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="item">The item.</param>
        /// <returns>True if item is in the item collection of the container.</returns>
        public static bool Contains(this IContainerShape container, IDiagramItem item)
        {
            return container.GetItemsRecursively().Contains(item);
        }

        /// <summary>
        /// Union removes duplicates and is evaluated lazily, so every Contains call walks the
        /// nested containers again. A null container yields an empty sequence.
        /// </summary>
        public static IEnumerable<IDiagramItem> GetItemsRecursively(this IContainerShape container)
        {
            if (container != null)
            {
                return container.Children.Union(
                    container.Children.OfType<IContainerShape>().SelectMany(g => g.GetItemsRecursively()));
            }

            return Enumerable.Empty<IDiagramItem>();
        }

        /// <summary>
        /// Interprets supplied padding as directions and resizes supplied rectangle to site of that direction relative to it.
        /// Left direction value is position of left rectangle side,
        /// Top direction is top side position,
        /// Right direction position will be right side of rectangle,
        /// Bottom direction will produce new position for bottom rectangle side.
        /// </summary>
        /// <param name="rect">The rectangle that should be resized.</param>
        /// <param name="padding">The padding that specifies new position of rectangle sides.</param>
        internal static Rect InflateRect(this Rect rect, Thickness padding)
        {
	        // Each side moves by its own value: for example, padding (1,2,3,4) moves the left side
	        // by 1, the top by 2, the right by 3 and the bottom by 4.
	        return rect.InflateRect(padding.Left, padding.Top, padding.Right, padding.Bottom);
        }

        /// <summary>
        /// Is the inverse of the corresponding <see cref="InflateRect(Rect, Thickness)"/> method.
        /// </summary>
        internal static Rect DeflateRect(this Rect rect, Thickness padding)
        {
            return rect.InflateRect(-padding.Left, -padding.Top, -padding.Right, -padding.Bottom);
        }
    }

    /// <summary>
    /// DiagramAnimations class.
    /// </summary>
    public static class DiagramAnimations
    {
        /// <summary>
        /// Identifies the <see cref="AnimationDuration"/> property.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.RegisterAttached("AnimationDuration", typeof(double), typeof(DiagramAnimations), new PropertyMetadata(0.3, AnimationDurationPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IsZoomAnimationEnabled"/> property.
        /// </summary>
        public static readonly DependencyProperty IsZoomAnimationEnabledProperty =
            DependencyProperty.RegisterAttached("IsZoomAnimationEnabled", typeof(bool), typeof(DiagramAnimations), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsPanAnimationEnabled"/> property.
        /// </summary>
        public static readonly DependencyProperty IsPanAnimationEnabledProperty =
            DependencyProperty.RegisterAttached("IsPanAnimationEnabled", typeof(bool), typeof(DiagramAnimations), new PropertyMetadata(false));

        /// <summary>
        /// Gets the length of time for which an animation should run in seconds.
        /// </summary>
        /// <param name="obj">The depndency object of which to set the property.</param>
        /// <returns>The value of AnimationDurationProperty.</returns>
        public static double GetAnimationDuration(DependencyObject obj)
        {
            return Convert.ToDouble(obj.GetValue(AnimationDurationProperty));
        }

        /// <summary>
        /// Sets the length of time for which an animation should run in seconds.
        /// </summary>
        /// <param name="obj">The depndency object of which to set the property.</param>
        /// <param name="value">The value to set AnimationDurationProperty.</param>
        public static void SetAnimationDuration(DependencyObject obj, double value)
        {
            obj.SetValue(AnimationDurationProperty, value);
        }

        /// <summary>
        /// Gets whether diagram zoom animation is enabled or disabled.
        /// </summary>
        /// <param name="obj">The depndency object of which to set the property.</param>
        public static bool GetIsZoomAnimationEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsZoomAnimationEnabledProperty);
        }

        /// <summary>
        /// Sets whether diagram zoom animation is enabled or disabled.
        /// </summary>
        /// <param name="obj">The depndency object of which to set the property.</param>
        public static void SetIsZoomAnimationEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsZoomAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Gets whether diagram pan animation is enabled or disabled.
        /// </summary>
        public static bool GetIsPanAnimationEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPanAnimationEnabledProperty);
        }

        /// <summary>
        /// Sets whether diagram pan animation is enabled or disabled.
        /// </summary>
        public static void SetIsPanAnimationEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPanAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Sets new diagram animation duration for each zoom animation.
        /// </summary>
        /// <param name="d">Current diagram instance.</param>
        /// <param name="e">Event Agrs.</param>
        private static void AnimationDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = d as RadDiagram;

            if (diagram != null)
            {
                // The value is read back from the diagram instead of e.NewValue, which gives the
                // same effective value converted to double.
                double duration = Convert.ToDouble(diagram.GetValue(e.Property));
                diagram.UpdateAnimationDuration(duration);
            }
        }
    }
}
