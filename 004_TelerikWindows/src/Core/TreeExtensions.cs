/*
 * Extension methods for walking WPF element trees. Upward walks step to the visual parent and fall
 * back to the logical parent and then the templated parent, so they can cross from popup content
 * and template parts to their owners; GetVisualParent is the one upward walk that stays in the
 * visual tree. Downward walks rest on a private depth-first GetDescendants, which applies
 * templates as it goes and steps into a Popup's child; ChildrenOfType filters that walk by type.
 * The items-control helpers and hit testing build on these walks, while the numeric-type check
 * stands apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Walks up the element tree: the visual parent, else the logical parent (so popup content
    /// reaches its owner).
    /// </summary>
    public static class ParentOfTypeExtensions
    {
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            // A null element gives null. The element itself is never returned, because GetParents
            // starts from its parent.
            return element == null ? null : element.GetParents().OfType<T>().FirstOrDefault();
        }

        public static T GetParent<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ParentOfType<T>();
        }

        public static DependencyObject GetParent(this DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            DependencyObject parent = null;
            // VisualTreeHelper.GetParent throws for objects that are neither Visual nor Visual3D,
            // so only those are asked.
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                var frameworkElement = element as FrameworkElement;
                // A FrameworkElement's Parent is its logical parent; any other DependencyObject is
                // asked through LogicalTreeHelper.
                parent = frameworkElement != null ? frameworkElement.Parent : LogicalTreeHelper.GetParent(element);
                if (parent == null && frameworkElement != null)
                {
                    // A template part that has neither a visual nor a logical parent still reaches
                    // the control whose template created it.
                    parent = frameworkElement.TemplatedParent;
                }
            }

            return parent;
        }

        public static IEnumerable<DependencyObject> GetParents(this DependencyObject element)
        {
            // The walk is lazy, so FirstOrDefault in ParentOfType stops climbing at the first
            // match. It ends when GetParent returns null, which also makes a null element yield
            // nothing.
            for (DependencyObject parent = element.GetParent(); parent != null; parent = parent.GetParent())
            {
                yield return parent;
            }
        }

        /// <summary>
        /// Gets the nearest visual ancestor of the type (visual tree only).
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            // A start that is not Visual or Visual3D returns null at once; unlike ParentOfType,
            // there is no logical fallback here.
            for (DependencyObject parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
                parent != null;
                parent = VisualTreeHelper.GetParent(parent))
            {
                var typed = parent as T;
                if (typed != null)
                {
                    return typed;
                }
            }

            return null;
        }

        /// <summary>
        /// Tells whether the property has a local value on the element.
        /// </summary>
        public static bool IsLocalValueSet(this DependencyObject element, DependencyProperty property)
        {
            // ReadLocalValue returns UnsetValue when there is no local value, so values coming
            // only from styles, inheritance or the default count as not set.
            return element.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Walks down the visual tree.
    /// </summary>
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Gets all visual descendants of the type, depth first.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            // The order is pre-order: each child comes before its own descendants, then the next
            // sibling follows, and a Popup's child comes after the Popup's visual children.
            return element.GetDescendants().OfType<T>();
        }

        public static IEnumerable<T> GetChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ChildrenOfType<T>();
        }

        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ChildrenOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Gets the first visual descendant with the given name.
        /// </summary>
        public static FrameworkElement GetChildByName(this DependencyObject element, string name)
        {
            return element.ChildrenOfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// Gets the elements of the type under a point of the element (topmost first).
        /// </summary>
        public static IEnumerable<T> GetElementsInHostCoordinates<T>(this UIElement element, Point point) where T : DependencyObject
        {
            var hits = new List<T>();
            VisualTreeHelper.HitTest(
                element,
                null,
                result =>
                {
                    // Each visual hit and its ancestors are checked. For example, if a TextBlock
                    // inside a Button is hit and T is Button, the Button is added once even when
                    // several of its parts are hit.
                    foreach (var candidate in new[] { result.VisualHit }.Concat(result.VisualHit.GetParents()))
                    {
                        var typed = candidate as T;
                        if (typed != null && !hits.Contains(typed))
                        {
                            hits.Add(typed);
                        }

                        // Climbing stops at the element, so ancestors above it are never
                        // collected; the element itself is still added when it is a T.
                        if (candidate == element)
                        {
                            break;
                        }
                    }

                    // Continue keeps the hit test going, so every visual under the point is
                    // visited, in the order HitTest reports them.
                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(point));
            return hits;
        }

        private static IEnumerable<DependencyObject> GetDescendants(this DependencyObject element)
        {
            // Non-visual objects have no visual children to ask for, and VisualTreeHelper would
            // throw for them.
            if (element == null || !(element is Visual || element is Visual3D))
            {
                yield break;
            }

            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                // Applying the template first makes the template's parts exist before the children
                // are counted. As a side effect, enumerating can build visual trees.
                frameworkElement.ApplyTemplate();
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (var descendant in child.GetDescendants())
                {
                    yield return descendant;
                }
            }

            var popup = element as Popup;
            // A Popup's content is not among its visual children, so the walk steps into it
            // explicitly.
            if (popup != null && popup.Child != null)
            {
                yield return popup.Child;
                foreach (var descendant in popup.Child.GetDescendants())
                {
                    yield return descendant;
                }
            }
        }
    }

    /// <summary>
    /// Helpers for items controls.
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Gets the panel that hosts the items, or null before the template is applied.
        /// </summary>
        public static Panel GetItemsPanel(this ItemsControl itemsControl)
        {
            // The owner check skips items-host panels that belong to nested items controls deeper
            // in the tree.
            return itemsControl.ChildrenOfType<Panel>().FirstOrDefault(p => p.IsItemsHost && ItemsControl.GetItemsOwner(p) == itemsControl);
        }

        /// <summary>
        /// Gets the generated containers of the type, in item order.
        /// </summary>
        public static IEnumerable<T> GetContainers<T>(this ItemsControl itemsControl) where T : DependencyObject
        {
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                // ContainerFromIndex gives null for items without a generated container, for
                // example virtualized ones; those are skipped, so fewer than Items.Count may be
                // yielded.
                var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as T;
                if (container != null)
                {
                    yield return container;
                }
            }
        }
    }

    /// <summary>
    /// Helpers for types.
    /// </summary>
    public static class NumericTypeExtensions
    {
        /// <summary>
        /// char and bool are not listed, so they do not count as numeric.
        /// </summary>
        private static readonly Type[] NumericTypes =
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        /// <summary>
        /// Tells whether the type (or the type under a nullable) is a number type.
        /// </summary>
        public static bool IsNumericType(this Type type)
        {
            // For typeof(int?) the underlying int is found in the list. For typeof(string) there
            // is no underlying type, so string itself is looked up, IndexOf gives -1, and the
            // result is false.
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            return Array.IndexOf(NumericTypes, underlying) >= 0;
        }
    }
}
