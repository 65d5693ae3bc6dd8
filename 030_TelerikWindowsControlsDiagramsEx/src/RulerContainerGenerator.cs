/*
 * Wraps the function that picks a container type for a ruler item, and creates containers from
 * those types. After each creation it keeps the new element as the last generated container and
 * raises ContainerGenerated. A listener can then fetch that element with GetGeneratedContainer
 * until Clear forgets it.
 */
using System;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    internal class RulerContainerGenerator
    {
        private readonly Func<RulerScaleItem, ContainerTypeIdentifier> containerTypeResolveAction;

        private UIElement generatedContainer;

        internal RulerContainerGenerator(Func<RulerScaleItem, ContainerTypeIdentifier> containerTypeResolveAction)
        {
            this.containerTypeResolveAction = containerTypeResolveAction;
            if (this.containerTypeResolveAction == null)
            {
                throw new ArgumentNullException("containerTypeResolveAction");
            }
        }

        internal event EventHandler ContainerGenerated;

        internal ContainerTypeIdentifier GetContainerTypeForItem(RulerScaleItem scaleItem)
        {
            return this.containerTypeResolveAction(scaleItem);
        }

        /// <summary>
        /// When the identifier has no factory, Create returns null. That null is stored and the
        /// event is still raised.
        /// </summary>
        internal UIElement CreateContainer(ContainerTypeIdentifier containerType)
        {
            var container = containerType.Create();
            this.generatedContainer = container;
            this.OnContainerGenerated();
            return container;
        }

        internal UIElement GetGeneratedContainer()
        {
            return this.generatedContainer;
        }

        internal void Clear()
        {
            this.generatedContainer = null;
        }

        private void OnContainerGenerated()
        {
            if (this.ContainerGenerated != null)
            {
                this.ContainerGenerated(this, EventArgs.Empty);
            }
        }
    }
}
