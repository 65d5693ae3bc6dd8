namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Maps items to their containers.
    /// </summary>
    public interface IContainerGenerator
    {
        object ContainerFromItem(object item);

        object ItemFromContainer(object container);
    }

    /// <summary>
    /// Maps items to their containers of a given type.
    /// </summary>
    public interface IContainerGenerator<T> : IContainerGenerator
    {
        event EventHandler StatusChanged;

        GeneratorStatus Status { get; }

        T ContainerFromItem(object item);

        object ItemFromContainer(T container);
    }

    /// <summary>
    /// Generates, maps and removes the containers of a diagram.
    /// </summary>
    public interface IContainerGeneratorInternal : IContainerGenerator
    {
        void RemoveContainer(object container);

        void RemoveItem(object item);

        IEnumerable GenerateContainers(IEnumerable items);

        object GenerateContainer(object item);

        object GenerateConnectionContainer(IShape source, IShape target);

        object GenerateGeometryShapeContainer();

        object GenerateShapeContainer();

        object GenerateTextShapeContainer();

        void MapItemToContainer(object item, IDiagramItem container);

        void MapItemToRecycledContainer(object item, IDiagramItem container);
    }

    /// <summary>
    /// Generates, maps and removes the containers of a given type.
    /// </summary>
    public interface IContainerGeneratorInternal<T> : IContainerGeneratorInternal, IContainerGenerator<T>
    {
        void RemoveContainer(T container);

        IEnumerable<T> GenerateContainers(IEnumerable items);

        T GenerateContainer(object item);

        void MapItemToContainer(object item, T container);

        void MapItemToRecycledContainer(object item, T container);
    }

    /// <summary>
    /// Represents the host that creates and prepares the containers of a container generator.
    /// </summary>
    public interface ISupportContainerGenerator<T>
    {
        IShape GetShapeContainerForItemOverride(object item);

        IShape GetTextShapeContainerForItemOverride(object item);

        IContainerShape GetShapeContainerForItemOverride(IContainerItem item);

        IConnection GetConnectionContainerForItemOverride(object item);

        bool IsItemItsOwnConnectionContainerOverride(object item);

        bool IsItemItsOwnShapeContainerOverride(object item);

        void PrepareShapeContainerForItemOverride(T container, object item);

        void PrepareConnectionContainerForItemOverride(T container, object item);

        void CleanContainerForItemOverride(T container, object item);

        void UpdateDataContext(T container, object item);
    }
}
