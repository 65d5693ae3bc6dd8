/*
 * Nested helper types for a tree view control live here: a weakly held map from data items to
 * their generated RadTreeViewItem containers, a touch handler that raises a scrolling flag while a
 * simulated touch is down, and a touchable proxy that passes scroll offsets and scroll requests on
 * to the owning tree view's ScrollViewer while declining taps and scaling. The proxy holds its
 * tree view only through a WeakReference given to its base, so each member first checks that the
 * owner still exists. The handler expects a touch-down before the matching touch-up, since the
 * down sets the flag and the up clears it.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    
    using Telerik.Windows.Controls.Input.Touch.HandlerArgs;
    using Telerik.Windows.Controls.Primitives;
    using Telerik.Windows.Input;
    using Telerik.Windows.Input.Touch;
    using Telerik.Windows.Controls.Local;



    /// <summary>
    /// Represents a Rich Interactive User Interface (RIA) component capable of displaying a collection of items in parent-child relationships.
    /// </summary>    
    [ScriptableType]
    [TelerikToolboxCategory("Navigation")]
    [DefaultProperty("SelectedValue")]
    [DefaultEvent("SelectionChanged")]
    [TemplateVisualState(Name = "DropImpossible", GroupName = "DropStates")]
    [TemplateVisualState(Name = "DropPossible", GroupName = "DropStates")]
    [TemplateVisualState(Name = "DropRootPossible", GroupName = "DropStates")]
    [StyleTypedProperty(Property="ItemContainerStyle", StyleTargetType=typeof(RadTreeViewItem))]
    [StyleTypedProperty(Property = "ExpanderStyle", StyleTargetType = typeof(System.Windows.Controls.Primitives.ToggleButton))]
    [Themable]
    public partial class RadTreeView : System.Windows.Controls.ItemsControl, IScrollingServiceCore, IScrollingInfo, IThemable
    {
        /// <summary>
        /// Pairs each data item with its container, holding both through WeakReference so the cache
        /// itself keeps neither alive; entries stay until removed or cleared.
        /// </summary>
        private class InternalGeneratedItemCache
        {
            /// <summary>
            /// WeakReference does not override equality, so a new WeakReference to the same item
            /// would never match an existing key; AddEntry and RemoveEntry therefore scan Keys by
            /// Target, which costs time linear in the entry count.
            /// </summary>
            private readonly Dictionary<WeakReference, WeakReference> generatedItemCache = new Dictionary<WeakReference, WeakReference>(512);

            internal IEnumerable<RadTreeViewItem> GetAllContainers()
            {
                // The Select is lazy, and a container that has been collected yields null, so
                // callers can receive null elements; changing the dictionary while the sequence is
                // being enumerated makes Dictionary throw InvalidOperationException.
                return this.generatedItemCache.Values.Select(value => value.Target as RadTreeViewItem);
            }

            internal void AddEntry(object item, RadTreeViewItem treeViewItem)
            {
                // A null item or a null container is ignored without error.
                if (item != null && treeViewItem != null)
                {
                    // The object == comparison checks reference identity, so adding item A a
                    // second time swaps in the new container on A's existing key instead of adding
                    // a second key.
                    WeakReference weakReference = this.generatedItemCache.Keys.FirstOrDefault(wr => wr.Target == item);
                    if (weakReference != null)
                    {
                        this.generatedItemCache[weakReference] = new WeakReference(treeViewItem);
                    }
                    else
                    {
                        this.generatedItemCache.Add(new WeakReference(item), new WeakReference(treeViewItem));
                    }
                }
            }

            internal void RemoveEntry(object item)
            {
                // With a null item, this matches the first key whose target has already been
                // collected, because its Target reads as null.
                WeakReference weakReference = this.generatedItemCache.Keys.FirstOrDefault(wr => wr.Target == item);
                if (weakReference != null)
                {
                    this.generatedItemCache.Remove(weakReference);
                }
            }

            internal void Clear()
            {
                this.generatedItemCache.Clear();
            }

            internal void Debug()
            {
                foreach (object key in this.generatedItemCache.Keys.Select(key => key.Target))
                {
                }
            }
        }

        internal class TreeViewTouchHandler : TouchHandler
        {
            internal TreeViewTouchHandler(TouchHandlersController controller, TouchableTreeView touchElement)
                : base(controller, touchElement)
            {
            }

            internal bool IsScrollingInProgress { get; private set; }

            public override void RegisterTouchDown(global::Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
            {
                base.RegisterTouchDown(args);

                // A simulated touch is marked handled and starts the scrolling flag; a real touch
                // leaves Handled false and sets the flag to false.
                args.Handled = args.IsSimulated;
                this.IsScrollingInProgress = args.IsSimulated;
            }

            public override void RegisterTouchUp(global::Telerik.Windows.Controls.Input.Touch.HandlerArgs.TouchHandlerArgs args)
            {
                base.RegisterTouchUp(args);
                // The flag is reset on every touch-up, whatever the touch-down set.
                this.IsScrollingInProgress = false;
            }
        }

        /// <summary>
        /// This class is a touchable element for <see cref="RadTreeView"/> control and it acts as a proxy between
        /// the framework and the scrolling provider of the control.
        /// </summary>
        internal class TouchableTreeView : TouchableElementBase
        {
            /// <summary>
            /// The owner is passed as a WeakReference, so Owner can become null once the tree view
            /// is collected; that is why the offset and scroll members check for null.
            /// </summary>
            public TouchableTreeView(RadTreeView treeView)
                : base(new WeakReference(treeView))
            {
            }

            /// <summary>
            /// Scale stays fixed at 1 by 1 and assigned values are discarded, matching CanScale
            /// returning false.
            /// </summary>
            public override Size ScaleFactor
            {
                get
                {
                    return new Size(1, 1);
                }

                set
                {
                }
            }

            public override bool HandleTap
            {
                get
                {
                    return false;
                }
            }

            public override bool HandleTapAndHold
            {
                get
                {
                    return false;
                }
            }

            public override bool CanHorizontallyScroll
            {
                get
                {
                    return true;
                }
            }

            public override bool CanVerticallyScroll
            {
                get
                {
                    return true;
                }
            }

            public override bool CanScale
            {
                get
                {
                    return false;
                }
            }

            public override double HorizontalOffset
            {
                get
                {
                    // Reports 0 once the tree view is gone; otherwise it reads the live offset of
                    // the tree view's ScrollViewer.
                    var owner = this.TreeView;
                    if (owner == null)
                    {
                        return 0d;
                    }

                    return owner.ScrollViewer.HorizontalOffset;
                }
            }

            public override double VerticalOffset
            {
                get
                {
                    var owner = this.TreeView;
                    if (owner == null)
                    {
                        return 0d;
                    }

                    return owner.ScrollViewer.VerticalOffset;
                }
            }

            public override double ExtentWidth
            {
                get
                {
                    // The extent is reported as infinite in both directions, so this element puts
                    // no upper bound on offsets; the ScrollViewer that receives them keeps them
                    // within its own range.
                    return Double.PositiveInfinity;
                }
            }

            public override double ExtentHeight
            {
                get
                {
                    return Double.PositiveInfinity;
                }
            }

            private RadTreeView TreeView
            {
                get
                {
                    return this.Owner as RadTreeView;
                }
            }

            /// <summary>
            /// Tap gestures do nothing here, which matches HandleTap and HandleTapAndHold returning
            /// false.
            /// </summary>
            public override void TapDown(Point position, int taps)
            {
                // NOTE: Not handled gestures
            }

            public override void TapMove(Point position)
            {
                // NOTE: Not handled gestures
            }

            public override void TapUp()
            {
                // NOTE: Not handled gestures
            }

            public override void TapAndHold(Point position)
            {
                // NOTE: Not handled gestures
            }

            public override void ScrollToHorizontalOffset(double offset)
            {
                // The request is forwarded only while the tree view still exists; otherwise the
                // call does nothing.
                var owner = this.TreeView;
                if (owner != null)
                {
                    owner.ScrollViewer.ScrollToHorizontalOffset(offset);
                }
            }

            public override void ScrollToVerticalOffset(double offset)
            {
                var owner = this.TreeView;
                if (owner != null)
                {
                    owner.ScrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// All three parameters are passed by ref, so a method matching this delegate can replace
        /// the caller's current container, data item and owning ItemsControl, and can also return a
        /// bool.
        /// </summary>
        private delegate bool ItemTraversal(ref RadTreeViewItem treeViewItem, ref object item, ref ItemsControl itemOwner);
    }
}
