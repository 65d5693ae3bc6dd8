/*
 * Hands out display elements for ruler items and reuses them across refreshes. A pass starts with
 * Begin, which moves the containers of items missing from the new set onto per-type marked stacks.
 * GetContainerForItem then returns the item's existing container, else a marked one, else a
 * collapsed one from the virtualized stacks, else a new one from the generator. Complete collapses
 * and detaches whatever is still marked and moves it to the virtualized stacks. Both pools are
 * keyed by ContainerTypeIdentifier, so an element is only reused for items of the same container
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    internal class RulerContainerRecycler
    {
        private readonly RulerContainerGenerator generator;

        /// <summary>
        /// Maps each item currently shown to its container. RulerScaleItem equality uses value,
        /// position and label flag, so an item recomputed with the same values finds the container
        /// it had before.
        /// </summary>
        private readonly Dictionary<RulerScaleItem, UIElement> realizedContainersMap;

        private readonly Dictionary<ContainerTypeIdentifier, Stack<UIElement>> virtualizedContainersMap;

        /// <summary>
        /// Holds containers released in the current pass that are still visible and bound; it is
        /// emptied at each Begin.
        /// </summary>
        private readonly Dictionary<ContainerTypeIdentifier, Stack<UIElement>> markedContainersMap;

        internal RulerContainerRecycler(RulerContainerGenerator generator)
        {
            if (generator == null)
            {
                throw new ArgumentNullException("generator");
            }

            this.generator = generator;
            this.realizedContainersMap = new Dictionary<RulerScaleItem, UIElement>();
            this.virtualizedContainersMap = new Dictionary<ContainerTypeIdentifier, Stack<UIElement>>();
            this.markedContainersMap = new Dictionary<ContainerTypeIdentifier, Stack<UIElement>>();
        }

        internal IEnumerable<UIElement> RealizedContainers
        {
            get { return this.realizedContainersMap.Values; }
        }

        /// <summary>
        /// newItems must not be null. An item equal to an already realized one keeps its container
        /// untouched during the pass.
        /// </summary>
        internal void Begin(HashSet<RulerScaleItem> newItems)
        {
            this.markedContainersMap.Clear();
            var unusedItems = this.realizedContainersMap.Keys
                .Where(item => !newItems.Contains(item))
                .ToArray();

            this.MarkContainersForVirtualization(unusedItems);
        }

        /// <summary>
        /// Containers popped by GetContainerForItem during the pass are no longer on the marked
        /// stacks, so only the unused ones are collapsed. The marked map is not emptied here; the
        /// next Begin empties it.
        /// </summary>
        internal void Complete()
        {
            foreach (var markedType in this.markedContainersMap.Keys)
            {
                foreach (var container in this.markedContainersMap[markedType])
                {
                    this.VirtualizeContainer(container, markedType);
                }
            }
        }

        /// <summary>
        /// Forgets every container without collapsing or detaching any of them.
        /// </summary>
        internal void Clear()
        {
            this.realizedContainersMap.Clear();
            this.virtualizedContainersMap.Clear();
            this.markedContainersMap.Clear();
        }
        
        internal UIElement GetContainerForItem(RulerScaleItem item)
        {
            var container = this.GetRealizedContainerFromItem(item);

            if (container == null)
            {
                var containerType = this.generator.GetContainerTypeForItem(item);
                var markedContainers = this.GetMarkedContainersForType(containerType);
                var virtualizedContainers = this.GetVirtualizedContainersForType(containerType);

                // Marked containers come first because they are still visible and need no
                // visibility reset. Virtualized ones were collapsed by ClearContainer; clearing
                // the local value lets Visibility fall back to its style or inherited value.
                if (markedContainers.Count > 0)
                {
                    container = markedContainers.Pop();
                }
                else if (virtualizedContainers.Count > 0)
                {
                    container = virtualizedContainers.Pop();
                    container.ClearValue(UIElement.VisibilityProperty);
                }
                else
                {
                    var newContainerType = this.generator.GetContainerTypeForItem(item);
                    container = this.generator.CreateContainer(newContainerType);
                }

                // A null container, which comes from an identifier without a factory, is not
                // recorded, so the generator is asked again the next time that item is requested.
                if (container != null)
                {
                    PrepareContainerForItem(container, item);
                    this.realizedContainersMap.Add(item, container);
                }
            }

            return container;
        }

        private static void PrepareContainerForItem(UIElement container, RulerScaleItem item)
        {
            var itemContainer = container as IRulerItemContainer;
            if (itemContainer != null)
            {
                itemContainer.DataItem = item;
            }
        }

        /// <summary>
        /// Collapses the element and drops its data item, so a pooled container keeps no reference
        /// to an old item.
        /// </summary>
        private static void ClearContainer(UIElement container)
        {
            if (container != null)
            {
                container.Visibility = Visibility.Collapsed;
                
                var itemContainer = container as IRulerItemContainer;
                if (itemContainer != null)
                {
                    itemContainer.DataItem = null;
                }
            }
        }

        private UIElement GetRealizedContainerFromItem(RulerScaleItem item)
        {
            UIElement container;
            this.realizedContainersMap.TryGetValue(item, out container);
            return container;
        }

        private Stack<UIElement> GetMarkedContainersForType(ContainerTypeIdentifier typeIdentifier)
        {
            if (!this.markedContainersMap.ContainsKey(typeIdentifier))
            {
                this.markedContainersMap.Add(typeIdentifier, new Stack<UIElement>());
            }

            return this.markedContainersMap[typeIdentifier];
        }

        private Stack<UIElement> GetVirtualizedContainersForType(ContainerTypeIdentifier containerType)
        {
            Stack<UIElement> containers;
            if (!this.virtualizedContainersMap.TryGetValue(containerType, out containers))
            {
                containers = new Stack<UIElement>();
                this.virtualizedContainersMap.Add(containerType, containers);
            }

            return containers;
        }

        /// <summary>
        /// Each container goes onto the stack for the type its item resolves to now. The item
        /// leaves the realized map, so GetContainerForItem no longer returns this container for it.
        /// </summary>
        private void MarkContainersForVirtualization(RulerScaleItem[] unusedItems)
        {
            foreach (var item in unusedItems)
            {
                UIElement container;
                if (this.realizedContainersMap.TryGetValue(item, out container))
                {
                    var containerType = this.generator.GetContainerTypeForItem(item);
                    Stack<UIElement> containersOfType;
                    if (!this.markedContainersMap.TryGetValue(containerType, out containersOfType))
                    {
                        containersOfType = new Stack<UIElement>();
                        this.markedContainersMap.Add(containerType, containersOfType);
                    }
                    
                    containersOfType.Push(container);
                    
                    this.realizedContainersMap.Remove(item);
                }
            }
        }

        private void VirtualizeContainer(UIElement container, ContainerTypeIdentifier containerType)
        {
            ClearContainer(container);
            this.GetVirtualizedContainersForType(containerType).Push(container);
        }
    }
}
