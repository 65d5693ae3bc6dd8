namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Service containing behavior related to dropping <see cref="IContainerShape"/> items.
    /// </summary>
    public static class ContainerService
    {
        /// <summary>
        /// Static, so this is shared by all diagrams. Start bounds persist until
        /// CompleteManipulation is called and hold the pre-drag size used for undo.
        /// </summary>
        private static readonly Dictionary<IContainerShape, Rect> containerToStartBoundsMap = new Dictionary<IContainerShape, Rect>();
        /// <summary>
        /// Cleared on every OnChildrenBoundsChange call, so growth is measured from the start
        /// bounds each time rather than accumulating.
        /// </summary>
        private static readonly Dictionary<IContainerShape, Rect> containerToCurrentBoundsMap = new Dictionary<IContainerShape, Rect>();

        /// <summary>
        /// Handles a container drop operations - changes container's children, and updates the parent containers of the current container.
        /// </summary>
        /// <param name="containerShape">The <see cref="IContainerShape"/> on which items are dropped.</param>
        /// <param name="droppedItems">The objects that are dropped in the container.</param>
        /// <param name="currentCommand">The composite command that encapsulates the container command.</param>
        public static void OnContainerDrop(IContainerShape containerShape, IEnumerable<object> droppedItems, CompositeAsyncStateCommand currentCommand)
        {
            // Snapshot taken before the command runs, so items that were already children are
            // never added, or removed on undo, by this drop.
            List<object> currentItems = containerShape.Items.ToList();
            // Captured now and restored by the resize undo below.
            var currentBounds = containerShape.ContentBounds;

            Action<object> doAction;
            Action<object> undoAction;
            if (droppedItems != null)
            {
                doAction = o => containerShape.AddItems(droppedItems.Except(currentItems));
                undoAction = o => containerShape.RemoveItems(droppedItems.Except(currentItems));
            }
            else
            {
                // A null droppedItems marks a recursive ancestor step, which only regrows the
                // layout in both directions.
                doAction = o => UpdateContainerLayout(containerShape);
                undoAction = o => UpdateContainerLayout(containerShape);
            }

            var dropCommand = new AsyncStateCommand("Drop Into Container", doAction, undoAction);
            currentCommand.AddCommand(dropCommand);

            // update
            var resizeCommand = new UndoableDelegateCommand(
                "Resize Item",
                o => UpdateContainerLayout(containerShape),
                o => containerShape.ContentBounds = currentBounds);
            currentCommand.AddCommand(resizeCommand);

            if (containerShape.ParentContainer != null)
            {
                // Each ancestor appends its own drop and resize commands after those of its child,
                // so inner containers are updated first.
                OnContainerDrop(containerShape.ParentContainer, null, currentCommand);
            }
        }

        /// <summary>
        /// Returns all parent containers recursively.
        /// </summary>
        /// <param name="shape">The given shape.</param>
        /// <returns>Enumeration of all its parent containers.</returns>
        public static IEnumerable<object> GetParentContainersRecursively(IContainerChild shape)
        {
            // The result always contains one null, taken from the top-most container's missing
            // parent.
            IEnumerable<object> result = new List<object>() { shape.ParentContainer };
            if (shape.ParentContainer != null)
            {
                result = result.Union(GetParentContainersRecursively(shape.ParentContainer));
            }

            return result;
        }

        /// <summary>
        /// Returns recursively all childrens of the given container.
        /// </summary>
        /// <param name="containerShape">The given container.</param>
        /// <returns>Enumeration of all its children.</returns>
        public static IEnumerable<object> GetContainerChildrenRecursively(IContainerShape containerShape)
        {
            // Items are read before the null check, so a null container throws there.
            IEnumerable<object> result = containerShape.Items.ToList();
            if (containerShape != null)
            {
                result = result
                    .Union(containerShape.Children.OfType<IContainerShape>()
                    .SelectMany(c => GetContainerChildrenRecursively(c)));
            }

            return result;
        }

        /// <summary>
        /// Detaches given objects from the given container.
        /// </summary>
        /// <param name="container">The container to detach from.</param>
        /// <param name="items">Items to detach.</param>
        /// <param name="currentCommand">The current command.</param>
        public static void DetachItemsFromContainer(IContainerShape container, IEnumerable<object> items, CompositeAsyncStateCommand currentCommand)
        {
            Action<object> redo = o => container.RemoveItems(items);
            Action<object> undo = o => container.AddItems(items);

            var command = new AsyncStateCommand("Remove Item From Container", redo, undo);
            currentCommand.AddCommand(command);
        }

        /// <summary>
        /// Computes the floating children of the given <see cref="IContainerShape"/>.
        /// </summary>
        /// <param name="container">The given <see cref="IContainerShape"/>.</param>
        /// <returns>Enumeration of <see cref="IDiagramItem"/> floating children.</returns>
        public static IEnumerable<IDiagramItem> GetFloatingChildren(this IContainerShape container)
        {
            var floatingChildren = container.Children.OfType<IShape>().Cast<IDiagramItem>();
            var floatingConnections = container.Children
                .OfType<IConnection>()
                .Where(c => (c.Source == null && c.Target == null) || c.ConnectionPoints.Any())
                .Cast<IDiagramItem>();

            return floatingChildren.Union(floatingConnections);
        }

        /// <summary>
        /// Gets the enclosing bounds of the children of the given <see cref="IContainerShape"/>.
        /// </summary>
        /// <param name="container">The given <see cref="IContainerShape"/> specified.</param>
        /// <returns>The enclosing bounds.</returns>
        public static Rect GetChildrenBounds(this IContainerShape container)
        {
            return container.GetFloatingChildren().GetEnclosingBounds(false, true);
        }

        /// <summary>
        /// Updates the <see cref="IContainerShape"/> children.
        /// </summary>
        /// <param name="container">The <see cref="IContainerShape"/> to update.</param>
        public static void UpdateContainerLayout(IContainerShape container)
        {
            // The result is a union with the current bounds, so a container only ever grows here
            // and never shrinks to fit its children.
            container.ContentBounds = Utils.Union(container.GetChildrenBounds(), container.ContentBounds);
        }

        /// <summary>
        /// Called when the bounds of a given <see cref="IDiagramItem"/> are changing.
        /// </summary>
        /// <param name="selectedItems">The <see cref="IDiagramItem"/>s whose bounds are changing.</param>
        public static void OnChildrenBoundsChange(IEnumerable<IDiagramItem> selectedItems)
        {
            containerToCurrentBoundsMap.Clear();
            var groups = selectedItems.GroupBy(i => i.ParentContainer);
            foreach (var group in groups)
            {
                if (group.Key != null)
                {
                    Rect enclosingBounds = Rect.Empty;
                    // Rect is a struct, and the lambda captures the local variable, so Union
                    // updates enclosingBounds in place.
                    group.ForEach(i => enclosingBounds.Union(i.GetActualBounds(true)));

                    OnChildBoundsChange(group.Key, enclosingBounds);
                }
            }
        }

        /// <summary>
        /// Called when the bounds of a given <see cref="IContainerShape"/> must be updated.
        /// </summary>
        /// <param name="parentContainer">The parent container that must be resized.</param>
        /// <param name="newChildrenBounds">The new children bounds.</param>
        public static void OnChildBoundsChange(IContainerShape parentContainer, Rect newChildrenBounds)
        {
            // The first time a container is seen during a manipulation, its original bounds are
            // recorded for undo.
            if (!containerToStartBoundsMap.ContainsKey(parentContainer))
            {
                containerToStartBoundsMap.Add(parentContainer, parentContainer.ContentBounds);
            }

            var currentBounds = containerToCurrentBoundsMap.ContainsKey(parentContainer) ? containerToCurrentBoundsMap[parentContainer] : containerToStartBoundsMap[parentContainer];

            var newBounds = Utils.Union(newChildrenBounds, currentBounds);
            parentContainer.ContentBounds = newBounds;
            containerToCurrentBoundsMap[parentContainer] = newBounds;
            if (parentContainer.ParentContainer != null)
            {
                // The grown bounds spread to every ancestor, so outer containers keep enclosing
                // inner ones.
                OnChildBoundsChange(parentContainer.ParentContainer, newBounds);
            }
        }

        /// <summary>
        /// Should be called after all manipulations are complete.
        /// </summary>
        public static void CompleteManipulation(CompositeAsyncStateCommand compositeCommand)
        {
            var commands = new List<ICommand>();
            if (containerToStartBoundsMap.Count > 0)
            {
                foreach (var item in containerToStartBoundsMap)
                {
                    // Each command captures the current bounds as its redo value and the recorded
                    // start as its undo value.
                    var currentBounds = item.Key.ContentBounds;
                    var oldBounds = item.Value;
                    commands.Add(new AsyncStateCommand(
                        "Resize Item",
                        o => item.Key.ContentBounds = currentBounds,
                        o => item.Key.ContentBounds = oldBounds));
                }
            }

            commands.ForEach(c => compositeCommand.AddCommand(c));

            // Only the start map is reset here. The current map is reset by the next
            // OnChildrenBoundsChange call.
            containerToStartBoundsMap.Clear();
        }

        /// <summary>
        /// Gets the root <see cref="IDiagramItem"/>s from a given list of items - items that are children of containers in the list
        /// are not returned.
        /// </summary>
        /// <param name="items">The given items.</param>
        /// <returns>Enumeration containing the root items.</returns>
        public static IEnumerable<IDiagramItem> GetRootItems(IEnumerable<IDiagramItem> items)
        {
            var containers = items.OfType<IContainerShape>();
            // Drops any item that is a direct child of another listed container. Deeper
            // descendants are dropped only if their own container is also in the list.
            var differents = items.Where(i => containers.Any(c => c.Children.Contains(i)));

            var seconds = items.Except(differents);
            return seconds;
        }
    }
}
