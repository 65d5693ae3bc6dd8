/*
 * Maps data items to diagram containers of type T, creating them through the host's override
 * methods and keeping two lookups. The first holds prepared containers keyed by item, and every
 * lookup, removal and link update reads it; the second holds recycled containers, each used once
 * when its item is generated again. Generation checks in turn for an existing prepared mapping, an
 * item that is its own container and a recycled container, and only then asks the host for a new
 * one; each resulting pair is recorded and prepared through MapItemToContainer. Links that raise
 * PropertyChanged are watched so their connection endpoints follow Source and Target changes, and
 * Status reports progress through StatusChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Diagrams.Core.Properties;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Generates containers meant for the specified mapping host. 
    /// Maps items to containers.
    /// Prepares a container for an item.
    /// The items are represented as simple objects, no wrapping logic is used. 
    /// When an item is a shape or a container and not a business object it is mapped directly without extra work.
    /// </summary>
    /// <typeparam name="T">The type of the containers for the specified host.</typeparam>
    public class GenericContainerGenerator<T> : IContainerGeneratorInternal<T>
    {
        /// <summary>
        /// Creates, prepares, updates and cleans containers; every decision about whether an item
        /// is its own shape or connection container is delegated to it.
        /// </summary>
        private readonly ISupportContainerGenerator<T> host;
        /// <summary>
        /// Live item-to-container mappings keyed by item, so lookups by item are direct while
        /// lookups by container scan every entry.
        /// </summary>
        private readonly Dictionary<object, T> preparedContainers = new Dictionary<object, T>();
        /// <summary>
        /// Containers handed in for reuse; an entry is removed the first time
        /// GenerateContainerInternal uses it for its item.
        /// </summary>
        private readonly Dictionary<object, T> recycledContainers = new Dictionary<object, T>();
        private GeneratorStatus status;
        public event EventHandler StatusChanged;

        public GenericContainerGenerator(ISupportContainerGenerator<T> host)
        {
            this.host = host;
        }

        public GeneratorStatus Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                // The event is raised only when the value actually changes, so setting the same
                // status twice in a row notifies once.
                if (this.status != value)
                {
                    this.status = value;
                    this.OnStatusChanged();
                }
            }
        }

        public object ItemFromContainer(T container)
        {
            // Linear scan over all mappings comparing with Equals; returns null when the container
            // is not mapped, and the first match if several items share one container.
            return preparedContainers.Keys
                .Select(item => new { item, preparedContainer = preparedContainers[item] })
                .Where(a => a.preparedContainer.Equals(container))
                .Select(a => a.item)
                .FirstOrDefault();
        }

        public T ContainerFromItem(object item)
        {

            // Items that are their own shape or connection are returned as the container without
            // consulting the dictionary, so they are found even if they were never mapped.
            if (host.IsItemItsOwnShapeContainerOverride(item))
            {
                return (T)item;
            }

            if (this.host.IsItemItsOwnConnectionContainerOverride(item))
            {
                return (T)item;
            }

            if (item != null && this.preparedContainers.ContainsKey(item))
            {
                return this.preparedContainers[item];
            }

            // Unmapped items and null give default(T), which is null for reference-type
            // containers.
            return default(T);
        }

        public void RemoveContainer(T container)
        {
            // An unmapped container yields a null item, which makes the removal do nothing.
            object item = this.ItemFromContainer(container);
            this.RemoveItem(item);
        }

        public void RemoveItem(object item)
        {
            // Resolved before removal so the host's clean-up receives the container that was
            // mapped.
            T container = this.ContainerFromItem(item);
            this.RemoveItem(item, container);
        }

        /// <summary>
        /// Generates containers for the specified items. 
        /// </summary>
        /// <param name="items">The items to generate containers for.</param>
        /// <returns>The containers created.</returns>
        public IEnumerable<T> GenerateContainers(IEnumerable items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            // Status is set once for the whole batch; each item is generated with changeStatus
            // false so no per-item status changes fire.
            this.Status = GeneratorStatus.GeneratingContainers;
            try
            {
                // The sequence is enumerated twice, once to size the array and once to fill it, so
                // it must yield the same items both times; a null item or a creation failure
                // inside GenerateContainerInternal leaves its slot as default(T) without setting
                // Error.
                T[] generatedContainers = new T[items.Cast<object>().Count()];
                int i = 0;
                foreach (object item in items)
                {
                    generatedContainers[i] = this.GenerateContainerInternal(item, false);
                    i++;
                }

                return generatedContainers;
            }
            catch (Exception)
            {
                // Any exception that escapes per-item generation, for example from the host's
                // UpdateDataContext or prepare methods, discards the whole batch: status becomes
                // Error and an empty array is returned.
                this.Status = GeneratorStatus.Error;
                return new T[0];
            }
            finally
            {
                // Runs after both the normal return and the catch; because the catch has already
                // set Error, only a successful batch ends in ContainersGenerated, so starting from
                // ContainersGenerated a successful batch raises StatusChanged twice.
                if (this.Status != GeneratorStatus.Error)
                {
                    this.Status = GeneratorStatus.ContainersGenerated;
                }

            }
        }

        public T GenerateContainer(object item)
        {
            // Passing true lets a newly created container move Status through GeneratingContainers
            // to ContainersGenerated or Error; reused, recycled or self-contained items leave
            // Status untouched.
            T container = this.GenerateContainerInternal(item, true);
            return container;
        }

        public T GenerateConnectionContainer(IShape source, IShape target)
        {
            // The host is asked for a container with no data item; its endpoints are set first,
            // then it goes through the same generation path as a data item.
            T item = (T)(object)this.host.GetConnectionContainerForItemOverride(null);
            IConnection connectionContainer = item as IConnection;
            if (connectionContainer != null)
            {
                connectionContainer.Source = source;
                connectionContainer.Target = target;
            }

            return this.GenerateContainer(item);
        }

        public T GenerateGeometryShapeContainer()
        {
            // Throws before anything is mapped when the host's shape container is not a geometry
            // shape.
            T item = (T)(object)this.host.GetShapeContainerForItemOverride(null);
            IGeometryShape geometryShape = item as IGeometryShape;
            if (geometryShape == null)
            {
                throw new InvalidOperationException(ExceptionResources.GeometryShapeRequired);
            }
            return this.GenerateContainer(item);
        }

        public void MapItemToContainer(object item, T container)
        {
            if (item != null)
            {
                // Self-container checks take precedence over the ILink test, so an item that is
                // its own container never gets the link property subscription here.
                bool isShapeContainer = this.host.IsItemItsOwnShapeContainerOverride(item);
                bool isConnectionContainer = this.host.IsItemItsOwnConnectionContainerOverride(item);

                Action<T, object> prepareContainer;
                if (isShapeContainer)
                {
                    prepareContainer = this.host.PrepareShapeContainerForItemOverride;
                }
                else if (isConnectionContainer)
                {
                    prepareContainer = this.host.PrepareConnectionContainerForItemOverride;
                }
                else
                {
                    // Data items: links are prepared as connections and, when they raise
                    // PropertyChanged, subscribed so OnLinkPropertyChanged can follow endpoint
                    // changes; any other item is prepared as a shape.
                    var link = item as ILink;
                    if (link != null)
                    {
                        var notifyPropertyChanged = link as INotifyPropertyChanged;
                        if (notifyPropertyChanged != null)
                        {
                            notifyPropertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.OnLinkPropertyChanged);
                        }
                        prepareContainer = this.host.PrepareConnectionContainerForItemOverride;
                    }
                    else
                    {
                        prepareContainer = this.host.PrepareShapeContainerForItemOverride;
                    }
                }

                // An existing mapping for the item is replaced rather than duplicated, and the
                // mapping is stored before the host's prepare method runs.
                if (this.preparedContainers.ContainsKey(item))
                {
                    this.preparedContainers[item] = container;
                }
                else
                {
                    this.preparedContainers.Add(item, container);
                }

                prepareContainer(container, item);
            }
        }

        public void MapItemToRecycledContainer(object item, T container)
        {
            if (item == null)
            {
                return;
            }
            // A later recycled container for the same item overwrites the earlier one.
            if (this.recycledContainers.ContainsKey(item))
            {
                this.recycledContainers[item] = container;
                return;
            }
            this.recycledContainers.Add(item, container);
        }

        /// <summary>
        /// The non-generic interface members below cast their object arguments to T, so a container
        /// of another type throws InvalidCastException.
        /// </summary>
        void IContainerGeneratorInternal.RemoveContainer(object container)
        {
            this.RemoveContainer((T)container);
        }

        IEnumerable IContainerGeneratorInternal.GenerateContainers(IEnumerable items)
        {
            return this.GenerateContainers(items);
        }

        object IContainerGeneratorInternal.GenerateContainer(object item)
        {
            return this.GenerateContainer(item);
        }

        object IContainerGeneratorInternal.GenerateConnectionContainer(IShape source, IShape target)
        {
            return this.GenerateConnectionContainer(source, target);
        }

        object IContainerGeneratorInternal.GenerateGeometryShapeContainer()
        {
            return this.GenerateGeometryShapeContainer();
        }

        /// <summary>
        /// Unlike the generic generation methods, the shape and text shape requests return the
        /// host's new container without mapping it or changing Status.
        /// </summary>
        object IContainerGeneratorInternal.GenerateShapeContainer()
        {
            return this.host.GetShapeContainerForItemOverride(null);
        }

        object IContainerGeneratorInternal.GenerateTextShapeContainer()
        {
            return this.host.GetTextShapeContainerForItemOverride(null);
        }

        object IContainerGenerator.ContainerFromItem(object item)
        {
            return ContainerFromItem(item);
        }

        void IContainerGeneratorInternal.MapItemToContainer(object item, IDiagramItem container)
        {
            this.MapItemToContainer(item, (T)(object)container);
        }

        object IContainerGenerator.ItemFromContainer(object container)
        {
            return this.ItemFromContainer((T)container);
        }

        void IContainerGeneratorInternal.MapItemToRecycledContainer(object item, IDiagramItem container)
        {
            this.MapItemToRecycledContainer(item, (T)(object)container);
        }

        protected virtual void OnStatusChanged()
        {
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The internal class method responsible for generating containers
        /// </summary>
        /// <param name="item">The item to which the container should correspond</param>
        /// <param name="changeStatus">True if we want to change the status to GeneratingContainers</param>
        /// <returns>The container for the given item</returns>
        private T GenerateContainerInternal(object item, bool changeStatus)
        {
            // A missing host or a null item yields default(T) without touching Status.
            if (item == null || this.host == null)
            {
                return default(T);
            }

            T container;
            // An already prepared item keeps its container; only its data context is refreshed and
            // MapItemToContainer is not called again.
            if (this.preparedContainers.ContainsKey(item))
            {
                container = this.preparedContainers[item];
                this.host.UpdateDataContext(container, item);
            }
            else
            {
                bool isShapeContainer = this.host.IsItemItsOwnShapeContainerOverride(item);
                bool isConnectionContainer = this.host.IsItemItsOwnConnectionContainerOverride(item);

                if (isShapeContainer || isConnectionContainer)
                {
                    // Self-container items are used directly and then mapped to themselves below.
                    container = (T)item;
                }
                else
                {
                    // A recycled container is taken out of the recycled lookup, refreshed with the
                    // item and then moved into the prepared mapping below.
                    if (this.recycledContainers.ContainsKey(item))
                    {
                        container = this.recycledContainers[item];
                        this.recycledContainers.Remove(item);
                        this.host.UpdateDataContext(container, item);
                    }
                    else
                    {
                        try
                        {
                            if (changeStatus)
                            {
                                this.Status = GeneratorStatus.GeneratingContainers;
                            }

                            // Endpoints are resolved through ContainerFromItem, so a link gets its
                            // source and target shapes only if those were generated first or are
                            // their own containers; otherwise that end stays null until a Source
                            // or Target change reaches OnLinkPropertyChanged.
                            var link = item as ILink;
                            if (link != null)
                            {
                                container = (T)(object)this.host.GetConnectionContainerForItemOverride(item);
                                var connectionContainer = container as IConnection;
                                if (connectionContainer != null)
                                {
                                    connectionContainer.Source = this.ContainerFromItem(link.Source) as IShape;
                                    connectionContainer.Target = this.ContainerFromItem(link.Target) as IShape;
                                }
                            }
                            else
                            {
                                // Container items get the host's shape container with ItemsSource
                                // set to the item's Items collection.
                                var containerItem = item as IContainerItem;
                                if (containerItem != null)
                                {
                                    IContainerShape shapeContainer = this.host.GetShapeContainerForItemOverride(containerItem);
                                    shapeContainer.ItemsSource = containerItem.Items;
                                    container = (T)(object)shapeContainer;
                                }
                                else
                                {
                                    container = (T)(object)this.host.GetShapeContainerForItemOverride(item);
                                }
                            }

                        }
                        catch (Exception)
                        {
                            // Creation failures are swallowed: default(T) is returned and never
                            // mapped, and Error is reported only when called with changeStatus
                            // true.
                            if (changeStatus)
                            {
                                this.Status = GeneratorStatus.Error;
                            }
                            return default(T);
                        }
                        finally
                        {
                            // Skipped after a failure so the Error status set in the catch
                            // survives.
                            if (changeStatus && this.Status != GeneratorStatus.Error)
                            {
                                this.Status = GeneratorStatus.ContainersGenerated;
                            }
                        }
                    }
                }

                // Comparing through object allows a null check on the unconstrained T; a null
                // container leaves the item unmapped.
                if ((object)container != null)
                {
                    this.MapItemToContainer(item, container);
                }
            }
            return container;
        }

        private void RemoveItem(object item, T container)
        {
            // Unmapped and null items are ignored, so a second removal of the same item does
            // nothing.
            if (item == null || !this.preparedContainers.ContainsKey(item))
            {
                return;
            }
            // The link handler is detached from any item that raises PropertyChanged before the
            // mapping is dropped and the host cleans the container.
            INotifyPropertyChanged notifyPropertyChanged = item as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                notifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.OnLinkPropertyChanged);
            }

            this.preparedContainers.Remove(item);
            this.host.CleanContainerForItemOverride(container, item);
        }

        private void OnLinkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ILink link = sender as ILink;
            // Only links that are still mapped to a connection container are handled; property
            // names other than Source and Target are ignored.
            if (link == null || !this.preparedContainers.ContainsKey(link))
            {
                return;
            }

            IConnection container = this.preparedContainers[link] as IConnection;
            if (container == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Source":
                    IShape source = null;
                    // Endpoints here are looked up only in the prepared mapping; a null or
                    // unmapped endpoint disconnects that end by setting it to null.
                    if (link.Source != null && this.preparedContainers.ContainsKey(link.Source))
                    {
                        source = this.preparedContainers[link.Source] as IShape;
                    }
                    container.Source = source;
                    break;

                case "Target":
                    IShape target = null;
                    if (link.Target != null && this.preparedContainers.ContainsKey(link.Target))
                    {
                        target = this.preparedContainers[link.Target] as IShape;
                    }
                    container.Target = target;
                    break;
            }
        }
    }
}
