/*
 * Converts a diagram's shapes, connections and groups into a SerializationInfo made of XML
 * sections, and rebuilds items from that form. Serialize and SerializeItems write a "Groups"
 * section from SerializeGroups, then the "Shapes" section from SerializeShapes and the
 * "Connections" section from SerializeConnections. Each item element stores a "QN" index into a
 * "QNs" list of assembly names on its section, and raises ItemSerializing plus a graph event.
 * Deserialize applies stored metadata and then calls DeserializeItems, which creates instances by
 * reflection. It handles shapes before connections, so connection endpoints and remapped ids can
 * be resolved, and it fills containers only after both passes. Group names read back are prefixed
 * by the shared copyGroupIndex counter, which moves on after each regrouping.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;
    /// <summary>
    /// The serialization service responsible for serializing and deserializing items.
    /// </summary>
    public sealed class SerializationService : GraphServiceBase, ISerializationService
    {
        /// <summary>
        /// Backs Default. It has no graph, so on it Deserialize returns nothing and Serialize
        /// writes empty sections, while SerializeItems still writes the items passed to it.
        /// </summary>
        private static readonly SerializationService instance = new SerializationService(null);

        /// <summary>
        /// Ends every entry of a "QNs" attribute, so the list always has a trailing separator.
        /// GetAssemblyNames splits with RemoveEmptyEntries, which drops the empty entry after it.
        /// </summary>
        private const string AssemblyQualifyingNameSeparator = ";";
        /// <summary>
        /// Joins container child ids into the "Items" value. DeserializeItems splits it the same
        /// way, and an empty value gives no children.
        /// </summary>
        private const string ContainerItemsSeparator = ";";

        /// <summary>
        /// Feeds CopyGroupName. CheckGroup and DeserializeGroups both read it before
        /// DeserializeItems increments it, so the names they build match each other, while the next
        /// load gets a new prefix.
        /// </summary>
        private int copyGroupIndex;
        /// <summary>
        /// Backing delegate for ItemSerializing. SerializeShapes and SerializeConnections invoke it
        /// directly.
        /// </summary>
        private EventHandler<SerializationEventArgs<IDiagramItem>> itemSerializing;
        /// <summary>
        /// Backing delegate for ItemDeserializing. DeserializeItems invokes it once for each
        /// created shape and connection.
        /// </summary>
        private EventHandler<SerializationEventArgs<IDiagramItem>> itemDeserializing;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationService"/> class.
        /// </summary>
        /// <param name="graph">The graph.</param>
        public SerializationService(IGraphInternal graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Occurs when the <see cref="IDiagramItem"/> is being serialized on save.
        /// </summary>
        public event EventHandler<SerializationEventArgs<IDiagramItem>> ItemSerializing
        {
            // Lock-free add: reads the current delegate and combines the new handler into it.
            // CompareExchange stores the result only if the field still holds the value that was
            // read; otherwise the loop retries with the value another thread stored, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<SerializationEventArgs<IDiagramItem>> handler;
                EventHandler<SerializationEventArgs<IDiagramItem>> originalValue = this.itemSerializing;
                do
                {
                    handler = originalValue;
                    EventHandler<SerializationEventArgs<IDiagramItem>> newValue = (EventHandler<SerializationEventArgs<IDiagramItem>>)Delegate.Combine(handler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<EventHandler<SerializationEventArgs<IDiagramItem>>>(ref this.itemSerializing, newValue, handler);
                }
                while (originalValue != handler);
            }
            // Same compare-and-retry loop as add, using Delegate.Remove. Removing a handler that
            // is not subscribed leaves the delegate unchanged.
            remove
            {
                EventHandler<SerializationEventArgs<IDiagramItem>> handler;
                EventHandler<SerializationEventArgs<IDiagramItem>> originalValue = this.itemSerializing;
                do
                {
                    handler = originalValue;
                    EventHandler<SerializationEventArgs<IDiagramItem>> newValue = (EventHandler<SerializationEventArgs<IDiagramItem>>)Delegate.Remove(handler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<EventHandler<SerializationEventArgs<IDiagramItem>>>(ref this.itemSerializing, newValue, handler);
                }
                while (originalValue != handler);
            }
        }

        /// <summary>
        /// Occurs when the <see cref="IDiagramItem"/> is being deserialized on load.
        /// </summary>
        public event EventHandler<SerializationEventArgs<IDiagramItem>> ItemDeserializing
        {
            // Same lock-free combine loop as ItemSerializing, applied to itemDeserializing.
            add
            {
                EventHandler<SerializationEventArgs<IDiagramItem>> handler;
                EventHandler<SerializationEventArgs<IDiagramItem>> originalValue = this.itemDeserializing;
                do
                {
                    handler = originalValue;
                    EventHandler<SerializationEventArgs<IDiagramItem>> newValue = (EventHandler<SerializationEventArgs<IDiagramItem>>)Delegate.Combine(handler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<EventHandler<SerializationEventArgs<IDiagramItem>>>(ref this.itemDeserializing, newValue, handler);
                }
                while (originalValue != handler);
            }
            // Lock-free removal for itemDeserializing, retried until no other thread changed the
            // field in between.
            remove
            {
                EventHandler<SerializationEventArgs<IDiagramItem>> handler;
                EventHandler<SerializationEventArgs<IDiagramItem>> originalValue = this.itemDeserializing;
                do
                {
                    handler = originalValue;
                    EventHandler<SerializationEventArgs<IDiagramItem>> newValue = (EventHandler<SerializationEventArgs<IDiagramItem>>)Delegate.Remove(handler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<EventHandler<SerializationEventArgs<IDiagramItem>>>(ref this.itemDeserializing, newValue, handler);
                }
                while (originalValue != handler);
            }
        }

        /// <summary>
        /// Gets the single instance of the <see cref="Telerik.Windows.Diagrams.Core.SerializationService"/>
        /// </summary>
        public static SerializationService Default
        {
            get
            {
                // Always the same graph-less instance created in the static field.
                return instance;
            }
        }

        /// <summary>
        /// Deserializes the specified serialization info.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <returns>The items that were contained in the serialization info.</returns>
        public IEnumerable<IDiagramItem> Deserialize(SerializationInfo serializationInfo)
        {
            // A null info throws. A non-null info is still ignored when there is no graph.
            if (serializationInfo == null)
            {
                throw new ArgumentNullException("serializationInfo");
            }

            // Without a graph neither metadata nor items are read, even though DeserializeItems
            // itself could create items without one.
            if (this.Graph == null)
            {
                return Enumerable.Empty<IDiagramItem>();
            }

            // Metadata is applied to the graph before any item is created, so items deserialize
            // against the restored graph settings.
            if (serializationInfo["Metadata"] != null)
            {
                SerializationInfo info = SerializationInfo.CreateMetadataInfo(serializationInfo["Metadata"].ToString());
                this.Graph.SetFromSerializationInfo(info);
            }

            // makeUnique is false here, so loaded items keep their stored ids.
            IEnumerable<IDiagramItem> items = this.DeserializeItems(serializationInfo, false);

            return items;
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns>The serialized items.</returns>
        public SerializationInfo Serialize()
        {
            // With no graph both sequences are empty, and the result holds only empty sections
            // plus the version.
            IEnumerable<IShape> shapes = this.Graph != null ? this.Graph.Shapes : Enumerable.Empty<IShape>();
            IEnumerable<IConnection> connections = this.Graph != null ? this.Graph.Connections : Enumerable.Empty<IConnection>();

            SerializationInfo serializationInfo = new SerializationInfo("RadDiagram");
            serializationInfo["Version"] = GetVersion();

            if (this.Graph != null)
            {
                // Full graph metadata. SerializeItems writes only the basic metadata.
                serializationInfo["Metadata"] = this.Graph.GetSerializationInfo();
            }

            // Union lets an item count once when it appears in both sequences. The new list
            // records the groups already written, so each group is emitted only once.
            serializationInfo["Groups"] = this.SerializeGroups(shapes.OfType<IGroupable>().Union(connections.OfType<IGroupable>()), new List<IGroup>(), null);
            serializationInfo["Shapes"] = this.SerializeShapes(shapes);
            serializationInfo["Connections"] = this.SerializeConnections(connections);

            return serializationInfo;
        }

        /// <summary>
        /// Serializes the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>The serialization information.</returns>
        public SerializationInfo SerializeItems(IEnumerable<IDiagramItem> items)
        {
            // A null sequence is treated as empty, so the three sections are still written.
            items = items ?? Enumerable.Empty<IDiagramItem>();

            SerializationInfo serializationInfo = new SerializationInfo("RadDiagram");

            if (this.Graph != null)
            {
                serializationInfo["Metadata"] = this.Graph.Metadata.GetSerializationInfo(onlyBasicMetadata: true);
            }

            // Any IGroupable item adds its parent groups here. The next two lines keep only shapes
            // and only connections.
            serializationInfo["Groups"] = this.SerializeGroups(items.OfType<IGroupable>(), new List<IGroup>(), null);
            serializationInfo["Shapes"] = this.SerializeShapes(items.OfType<IShape>());
            serializationInfo["Connections"] = this.SerializeConnections(items.OfType<IConnection>());

            return serializationInfo;
        }

        /// <summary>
        /// Serializes the groups.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="serializedGroups">The groups that are already serialized.</param>
        /// <param name="groupsElement">The element that the result with the serialized groups will be appended.</param>
        /// <returns>An XML element that is the root element of the serialized content.</returns>
        public XElement SerializeGroups(IEnumerable<IGroupable> items, IList<IGroup> serializedGroups, XElement groupsElement)
        {
            // Writes the groups of the items, then calls itself with those groups as the items,
            // which walks up the hierarchy one level per call.
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // The recursive calls pass the same element back, so all levels append to a single
            // "Groups" element and the nested return values can be ignored.
            groupsElement = groupsElement ?? new XElement("Groups");

            // Distinct parent groups of the items that are not yet in serializedGroups. For
            // example, a shape in G1 with G1 inside G2 gives G1 on the first call, G2 on the
            // second and nothing on the third.
            var groups = items.Where(i => i.ParentGroup != null).Select(i => i.ParentGroup).Distinct().Except(serializedGroups).ToList();

            foreach (var group in groups)
            {
                SerializationInfo groupInfo = new SerializationInfo("Group");
                groupInfo["Name"] = group.Name;

                // Only the parent's name is stored. Because a child group is written before its
                // parent, DeserializeGroups must accept a parent that has not been seen yet.
                if (group.ParentGroup != null)
                {
                    groupInfo["ParentGroup"] = group.ParentGroup.Name;
                }

                // The group is recorded before recursing, and the caller's list is mutated. This
                // stops a group that is reachable through several items from being written again.
                serializedGroups.Add(group);

                XElement groupElement = groupInfo.GetXml();
                groupsElement.Add(groupElement);
            }

            // Recursion stops when a level adds no new groups.
            if (groups.Count > 0)
            {
                this.SerializeGroups(groups, serializedGroups, groupsElement);
            }

            return groupsElement;
        }

        /// <summary>
        /// Serializes the shapes.
        /// </summary>
        /// <param name="shapes">The shapes that will be serialized.</param>
        /// <returns>An XML element that contains all the serialized value of the specified shapes.</returns>
        public XElement SerializeShapes(IEnumerable<IShape> shapes)
        {
            if (shapes == null)
            {
                throw new ArgumentNullException("shapes");
            }

            var shapesElement = new XElement("Shapes");
            var shapeTypes = new List<string>();

            foreach (var shape in shapes)
            {
                // Null and dynamic shapes are skipped. Their ids are also left out of any
                // container's "Items".
                if (shape == null || shape.IsDynamic)
                {
                    continue;
                }

                // The shape fills its own info. OwnerType below gives the assembly that
                // DeserializeItems uses to recreate the type.
                SerializationInfo shapeInfo = shape.Serialize();

                // Keeps distinct assembly full names in the order first seen. QN is the index into
                // this list; for shapes from assemblies A, B, A the QNs are 0, 1, 0 and "QNs"
                // becomes "A;B;".
                if (!shapeTypes.Contains(shapeInfo.OwnerType.Assembly.FullName))
                {
                    shapeTypes.Add(shapeInfo.OwnerType.Assembly.FullName);
                }

                shapeInfo["QN"] = shapeTypes.IndexOf(shapeInfo.OwnerType.Assembly.FullName);
                var containerShape = shape as IContainerShape;
                if (containerShape != null)
                {
                    // Child ids of a container, excluding dynamic children. DeserializeItems looks
                    // them up among the loaded shapes and connections after both passes.
                    var childrenIds = string.Join(ContainerItemsSeparator, containerShape.Children.Where(i => !i.IsDynamic).Select(s => s.Id));
                    shapeInfo["Items"] = childrenIds;
                }

                // Handlers and the graph event run before GetXml, so changes they make to
                // shapeInfo are part of the written element.
                if (this.itemSerializing != null)
                {
                    this.itemSerializing(this, new SerializationEventArgs<IDiagramItem>(shape, shapeInfo));
                }

                if (this.Graph != null)
                {
                    this.Graph.PublishDiagramEvent(DiagramEvent.ShapeSerialized, new SerializationEventArgs<IShape>(shape, shapeInfo));
                }

                var shapeElement = shapeInfo.GetXml();
                shapesElement.Add(shapeElement);
            }

            // The attribute is written only when at least one shape was serialized. On load, a
            // section without "QNs" yields no shapes at all.
            if (shapeTypes.Count > 0)
            {
                // GetAssemblyName returns its argument unchanged, so this concatenates the full
                // names, each followed by the separator.
                string assemblyNamesString = shapeTypes.Aggregate(string.Empty, (current, item) => current + GetAssemblyName(item) + AssemblyQualifyingNameSeparator);
                shapesElement.SetAttributeValue("QNs", assemblyNamesString);
            }

            return shapesElement;
        }

        /// <summary>
        /// Serializes the connections.
        /// </summary>
        /// <param name="connections">The connections.</param>
        /// <returns>An XML element that contains all the serialized value of the specified connections.</returns>
        public XElement SerializeConnections(IEnumerable<IConnection> connections)
        {
            if (connections == null)
            {
                throw new ArgumentNullException("connections");
            }

            var connectionsElement = new XElement("Connections");

            // Keyed by type, not by assembly. Two connection types from one assembly A give two
            // equal values, so "QNs" reads "A;A;".
            var assemblyNamesTable = new Dictionary<Type, string>();
            foreach (var connection in connections)
            {
                // Null and dynamic connections are not written.
                if (connection == null || connection.IsDynamic)
                {
                    continue;
                }

                SerializationInfo connectionInfo = connection.Serialize();

                if (!assemblyNamesTable.ContainsKey(connectionInfo.OwnerType))
                {
                    assemblyNamesTable.Add(connectionInfo.OwnerType, connectionInfo.OwnerType.Assembly.FullName);
                }

                // QN is the position of the first value equal to this assembly name, in the same
                // Values sequence that is written to "QNs". With duplicates, both types above get
                // QN 0.
                connectionInfo["QN"] = assemblyNamesTable.Values.ToList().IndexOf(connectionInfo.OwnerType.Assembly.FullName);

                // Handlers may still change connectionInfo here, because it is turned into XML
                // afterward.
                if (this.itemSerializing != null)
                {
                    this.itemSerializing(this, new SerializationEventArgs<IDiagramItem>(connection, connectionInfo));
                }

                if (this.Graph != null)
                {
                    this.Graph.PublishDiagramEvent(DiagramEvent.ConnectionSerialized, new SerializationEventArgs<IConnection>(connection, connectionInfo));
                }

                var connectionElement = connectionInfo.GetXml();
                connectionsElement.Add(connectionElement);
            }

            // As for shapes, "QNs" is omitted when no connection was written, and loading then
            // skips the whole section.
            if (assemblyNamesTable.Values.Count > 0)
            {
                string assemblyNamesString = assemblyNamesTable.Values.Aggregate(string.Empty, (current, item) => current + GetAssemblyName(item) + AssemblyQualifyingNameSeparator);
                connectionsElement.SetAttributeValue("QNs", assemblyNamesString);
            }

            return connectionsElement;
        }

        /// <summary>
        /// Gets the metadata id.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <returns>The metadata id.</returns>
        public string GetMetadataId(SerializationInfo serializationInfo)
        {
            // Returns null when there is no "Metadata" entry, when its root element is not named
            // "Metadata", or when that element has no "Id" attribute. Text that is not XML makes
            // Parse throw.
            string id = null;

            if (serializationInfo["Metadata"] != null)
            {
                var metadataElement = XElement.Parse(serializationInfo["Metadata"].ToString());

                if (metadataElement.Name == "Metadata" && metadataElement.Attribute("Id") != null)
                {
                    id = metadataElement.Attribute("Id").Value;
                }
            }

            return id;
        }

        /// <summary>
        /// Deserializes the items contained in the specified serialization info.
        /// </summary>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <param name="makeUnique">If set to <c>true</c> the deserialized items get new ids.</param>
        /// <returns>The deserialized items.</returns>
        public IEnumerable<IDiagramItem> DeserializeItems(SerializationInfo serializationInfo, bool makeUnique = false)
        {
            // Maps each copied group name to the loaded items whose stored ParentGroup resolves to
            // it. GroupItems consumes it after all items exist.
            var groupsMap = new Dictionary<string, List<IGroupable>>();

            var allShapes = new List<IShape>();
            var allConnections = new List<IConnection>();

            // Maps an original id to its new GUID. It is filled only when makeUnique is set, and
            // it is shared by shapes and connections so that references can be rewritten.
            var idMap = new Dictionary<string, string>();

            XElement shapeRoot = serializationInfo["Shapes"] as XElement;
            // Containers are filled only after every shape and connection exists, because their
            // children can be of either kind and can appear later in the XML.
            Dictionary<IContainerShape, SerializationInfo> containerInfoMap = new Dictionary<IContainerShape, SerializationInfo>();

            if (shapeRoot != null)
            {
                var assemblyNamesListElement = shapeRoot.Attribute("QNs");

                // Without "QNs" the element types cannot be resolved, so every shape element is
                // skipped.
                if (assemblyNamesListElement != null)
                {
                    // Names come back without version, culture and key, so types are resolved by
                    // simple assembly name.
                    var assemblyNames = GetAssemblyNames(assemblyNamesListElement.Value);

                    foreach (XElement shapeElement in shapeRoot.Elements())
                    {
                        // Builds a name such as "N.MyShape, MyLib". A missing Type or QN
                        // attribute, or a QN outside the list, throws instead of skipping the
                        // element.
                        var typeName = shapeElement.Attribute("Type").Value + ", " + assemblyNames[int.Parse(shapeElement.Attribute("QN").Value)];
                        // An unresolved type, or one that is not an IShape, is skipped silently.
                        // Activator needs a public parameterless constructor.
                        var type = Type.GetType(typeName);
                        if (type != null && typeof(IShape).IsAssignableFrom(type))
                        {
                            var shape = Activator.CreateInstance(type) as IShape;
                            if (shape != null)
                            {
                                allShapes.Add(shape);
                                var shapeInfo = SerializationInfo.CreateItemsInfo(shapeElement.ToString());
                                // A fresh GUID replaces the id before Deserialize runs. Two
                                // elements with the same original id make idMap.Add throw.
                                if (makeUnique)
                                {
                                    var originalId = shapeInfo["Id"].ToString();
                                    var newId = Guid.NewGuid().ToString();
                                    idMap.Add(originalId, newId);
                                    shapeInfo["Id"] = newId;
                                }

                                shape.Deserialize(shapeInfo);
                                // Records the item under its copied group name. Items with no
                                // stored ParentGroup are not recorded.
                                this.CheckGroup(shapeInfo, ref groupsMap, shape);
                                IContainerShape container = shape as IContainerShape;
                                if (container != null)
                                {
                                    // Keeps the container's info so its "Items" list can be
                                    // resolved later.
                                    containerInfoMap.Add(container, shapeInfo);
                                }

                                // The handler and the graph event see the shape after it has read
                                // its info.
                                if (this.itemDeserializing != null)
                                {
                                    this.itemDeserializing(this, new SerializationEventArgs<IDiagramItem>(shape, shapeInfo));
                                }

                                if (this.Graph != null)
                                {
                                    this.Graph.PublishDiagramEvent(DiagramEvent.ShapeDeserialized, new SerializationEventArgs<IShape>(shape, shapeInfo));
                                }
                            }
                        }
                    }
                }
            }

            // Searches for connections
            XElement connectionRoot = serializationInfo["Connections"] as XElement;

            if (connectionRoot != null)
            {
                var assemblyNamesListElement = connectionRoot.Attribute("QNs");

                // As with shapes, a section without "QNs" contributes no connections.
                if (assemblyNamesListElement != null)
                {
                    var assemblyNames = GetAssemblyNames(assemblyNamesListElement.Value);

                    foreach (var connectionElement in connectionRoot.GetChildElements())
                    {
                        var typeName = connectionElement.Attribute("Type").Value + ", " + assemblyNames[int.Parse(connectionElement.Attribute("QN").Value)];
                        var type = Type.GetType(typeName);
                        if (type != null && typeof(IConnection).IsAssignableFrom(type))
                        {
                            var connection = Activator.CreateInstance(type) as IConnection;
                            if (connection != null)
                            {
                                allConnections.Add(connection);
                                SerializationInfo connectionInfo = SerializationInfo.CreateItemsInfo(connectionElement.ToString());
                                // Polyline stays in place for the two unconvertible names. Any
                                // other stored value, including a missing one, goes through
                                // ToEnum.
                                var type1 = ConnectionType.Polyline;

                                // NOTE: The values 'Straight' and 'RoundedPolyline' are not values of ConnectionType, so they are not converted.
                                var typeString = connectionInfo["ConnectionType"];
                                if (typeString == null || (!"Straight".Equals(typeString.ToString()) && !"RoundedPolyline".Equals(typeString.ToString())))
                                {
                                    type1 = typeString.ToEnum<ConnectionType>();
                                }

                                connection.ConnectionType = type1;

                                // Shapes were processed first, so idMap already holds their new
                                // ids and endpoints can be rewritten to them. An endpoint id that
                                // is not in the map is kept as stored.
                                if (makeUnique)
                                {
                                    var oldId = connectionInfo["Id"].ToString();
                                    var newId = System.Guid.NewGuid().ToString();
                                    idMap.Add(oldId, newId);
                                    connectionInfo["Id"] = newId;

                                    if (connectionInfo["Source"] != null && idMap.ContainsKey(connectionInfo["Source"].ToString()))
                                    {
                                        connectionInfo["Source"] = idMap[connectionInfo["Source"].ToString()];
                                    }

                                    if (connectionInfo["Target"] != null && idMap.ContainsKey(connectionInfo["Target"].ToString()))
                                    {
                                        connectionInfo["Target"] = idMap[connectionInfo["Target"].ToString()];
                                    }
                                }

                                // Endpoints resolve only to shapes loaded in this same call; an id
                                // without a match there leaves the endpoint null. They are set
                                // before connection.Deserialize.
                                connection.Source = allShapes.FirstOrDefault(x => connectionInfo["Source"] != null && x.Id == connectionInfo["Source"].ToString());
                                connection.Target = allShapes.FirstOrDefault(x => connectionInfo["Target"] != null && x.Id == connectionInfo["Target"].ToString());

                                connection.Deserialize(connectionInfo);
                                this.CheckGroup(connectionInfo, ref groupsMap, connection);
                                if (this.itemDeserializing != null)
                                {
                                    this.itemDeserializing(this, new SerializationEventArgs<IDiagramItem>(connection, connectionInfo));
                                }

                                if (this.Graph != null)
                                {
                                    this.Graph.PublishDiagramEvent(DiagramEvent.ConnectionDeserialized, new SerializationEventArgs<IConnection>(connection, connectionInfo));
                                }
                            }
                        }
                    }
                }
            }

            // Take care of containers and items in them
            foreach (var containerInfo in containerInfoMap)
            {
                // Every container element must carry "Items", as SerializeShapes writes it. A
                // container without it fails here.
                string itemsString = containerInfo.Value["Items"].ToString();
                var itemIds = itemsString.Split(new string[] { ContainerItemsSeparator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string originalItemId in itemIds)
                {
                    // Under makeUnique the stored child ids are old ones, so they are translated
                    // to the new ids given to the loaded items.
                    string realId = idMap.ContainsKey(originalItemId) ? idMap[originalItemId] : originalItemId;
                    var itemShape = allShapes.FirstOrDefault(s => s.Id == realId);
                    // Each id is tried as a shape and as a connection; the graph decides which
                    // lookup yields an item. Without a graph the shape or connection itself is
                    // added, as the graph does for an unmapped one.
                    var item = this.Graph != null ? this.Graph.GetItemFromContainer(itemShape) : itemShape;
                    if (item != null)
                    {
                        containerInfo.Key.AddItem(item);
                    }

                    // The same id is also tried among connections, so a child connection is added
                    // through the same path as a child shape.
                    var itemConnection = allConnections.FirstOrDefault(c => c.Id == realId);
                    item = this.Graph != null ? this.Graph.GetItemFromContainer(itemConnection) : itemConnection;
                    if (item != null)
                    {
                        containerInfo.Key.AddItem(item);
                    }
                }

                // Called once per container after all of its children have been added.
                containerInfo.Key.OnContainerItemsDeserialized();
            }

            // Group names here and the keys in groupsMap were built with the same counter value.
            // The increment affects only later loads and must stay after both.
            List<Group> groups = this.DeserializeGroups(serializationInfo);
            if (groups != null && groupsMap.Count > 0)
            {
                this.copyGroupIndex++;
                this.GroupItems(groups, groupsMap);
            }

            // Shapes come first, then connections, with duplicates removed by Union.
            var items = allShapes.OfType<IDiagramItem>().Union(allConnections.OfType<IDiagramItem>());
            return items;
        }

        /// <summary>
        /// Identity mapping. The full assembly name is written unchanged, and the version part is
        /// removed only on read.
        /// </summary>
        private static string GetAssemblyName(string typeString)
        {
            return typeString;
        }

        private static string[] GetAssemblyNames(string assemblyNamesString)
        {
            string[] names = assemblyNamesString.Split(new string[] { AssemblyQualifyingNameSeparator }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < names.Length; i++)
            {
                int versionIndex = names[i].IndexOf(", Version=", StringComparison.Ordinal);
                if (versionIndex != -1)
                {
                    names[i] = names[i].Substring(0, versionIndex);
                }
            }

            return names;
        }

        private static string GetVersion()
        {
            var version = typeof(SerializationService).Assembly.GetName().Version;
            return string.Format("{0}.{1}", version.Major, version.Minor);
        }

        /// <summary>
        /// Each restored group is created on the graph from its child groups plus the loaded items
        /// mapped to its name. A group with no mapped items is still created from its child groups.
        /// </summary>
        private void GroupItems(List<Group> groups, Dictionary<string, List<IGroupable>> groupsMap)
        {
            foreach (var group in groups)
            {
                var groupables = group.Items.OfType<IGroupable>();
                if (groupsMap.ContainsKey(group.Name))
                {
                    groupables = groupables.Union(groupsMap[group.Name]);
                }

                ((IGraph)this.Graph).Group(group.Name, false, groupables.ToArray());
            }
        }

        /// <summary>
        /// Returns null when there is no "Groups" element. Otherwise it returns every named group,
        /// with parent links restored under copied names.
        /// </summary>
        private List<Group> DeserializeGroups(SerializationInfo serializationInfo)
        {
            XElement groupsElement = serializationInfo["Groups"] as XElement;

            if (groupsElement != null)
            {
                List<Group> groups = new List<Group>();
                var elements = groupsElement.Elements().ToList();
                // Names and parent names are both prefixed through CopyGroupName, so links between
                // groups survive the renaming.
                var groupHierarchy = from e in elements select new { Group = this.CopyGroupName(e.Attribute("Name").Value), Parent = e.Attribute("ParentGroup") != null ? this.CopyGroupName(e.Attribute("ParentGroup").Value) : string.Empty };

                foreach (var groupCopy in groupHierarchy)
                {
                    // Reuses a group that an earlier element created as its parent. For elements
                    // G1 (parent G2) and then G2, the first creates both groups and the second
                    // finds G2 already there.
                    var group = groups.FirstOrDefault(g => g.Name == groupCopy.Group);
                    if (group == null)
                    {
                        group = new Group(groupCopy.Group);
                        groups.Add(group);
                    }

                    Group parentGroup = null;
                    // An element without a parent becomes a root group. A parent that has not been
                    // seen yet is created on demand and then linked in both directions.
                    if (!string.IsNullOrEmpty(groupCopy.Parent))
                    {
                        parentGroup = groups.FirstOrDefault(g => g.Name == groupCopy.Parent);
                        if (parentGroup == null)
                        {
                            parentGroup = new Group(groupCopy.Parent);
                            groups.Add(parentGroup);
                        }

                        parentGroup.Items.Add(group);
                        group.ParentGroup = parentGroup;
                    }
                }

                return groups;
            }

            return null;
        }

        /// <summary>
        /// Used for both shapes and connections. The item is added to the list for its copied group
        /// name, and a list is created for the first such item.
        /// </summary>
        private void CheckGroup(SerializationInfo shapeInfo, ref Dictionary<string, List<IGroupable>> groupsMap, IDiagramItem shape)
        {
            if (shapeInfo["ParentGroup"] != null)
            {
                var group = this.CopyGroupName(shapeInfo["ParentGroup"].ToString());
                if (groupsMap.ContainsKey(group))
                {
                    groupsMap[group].Add(shape);
                }
                else
                {
                    groupsMap[group] = new List<IGroupable>(new[] { shape });
                }
            }
        }

        /// <summary>
        /// Builds names such as "Copy 2 of G" when the counter is 2, so groups from successive
        /// loads do not share a name.
        /// </summary>
        private string CopyGroupName(string group)
        {
            return string.Format("Copy {0} of {1}", this.copyGroupIndex, group);
        }
    }
}
