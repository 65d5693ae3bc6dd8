/*
 * Converts diagram items, shapes, connections, diagram metadata and graph settings to and from
 * SerializationInfo key/value bags. The GetSerializationInfo overloads build a bag. The shape and
 * connection versions start from the item bag, set OwnerType and add their own keys. The
 * SetFromSerializationInfo overloads read those keys back, and the shape and connection versions
 * first call the item version. Points and sizes are written with ToInvariant and read back through
 * Utils.ToPoint and Utils.ToSize, while numbers and booleans are parsed with the invariant
 * culture. Most keys are checked for null before reading, so a missing key leaves the target's
 * current value unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Extensions to the existing classes needed for serialization and deserialization.
    /// </summary>
    public static class SerializationExtensions
    {

        /// <summary>
        /// Gets the base serialization information.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static SerializationInfo GetSerializationInfo(this IDiagramItem item)
        {
            // The bag's owner type is the item's runtime type, not the interface it was passed as.
            SerializationInfo s = new SerializationInfo(item.GetType());
            s["Id"] = item.Id;
            s["ZIndex"] = item.ZIndex;
            // Written as invariant text so that Utils.ToPoint in SetFromSerializationInfo can
            // parse it back whatever the current culture is.
            s["Position"] = item.Position.ToInvariant();
            // Each permission flag is written only when it is false. A bag for an item with every
            // flag left true holds just Id, ZIndex and Position, plus ParentGroup when grouped. On
            // reading, a missing flag key leaves the property as it is.
            if (!item.IsDraggingEnabled)
            {
                s["IsDraggingEnabled"] = item.IsDraggingEnabled;
            }
            if (!item.IsRotationEnabled) {
                s["IsRotationEnabled"] = item.IsRotationEnabled;
            }
            if (!item.IsResizingEnabled)
            {
                s["IsResizingEnabled"] = item.IsResizingEnabled;
            }
            if (!item.IsConnectorsManipulationEnabled)
            {
                s["IsConnectorsManipulationEnabled"] = item.IsConnectorsManipulationEnabled;
            }
            if (!item.IsManipulationAdornerVisible)
            {
                s["IsManipulationAdornerVisible"] = item.IsManipulationAdornerVisible;
            }
            if (!item.AllowDelete)
            {
                s["AllowDelete"] = item.AllowDelete;
            }
            if (!item.AllowCut)
            {
                s["AllowCut"] = item.AllowCut;
            }
            if (!item.AllowCopy)
            {
                s["AllowCopy"] = item.AllowCopy;
            }
            if (!item.AllowPaste)
            {
                s["AllowPaste"] = item.AllowPaste;
            }
            // The group is recorded by its Name, while items themselves and connection endpoints
            // are recorded by Id.
            if (item.ParentGroup != null) {
                s["ParentGroup"] = item.ParentGroup.Name;
            }
            return s;
        }

        /// <summary>
        /// Gets the serialization information of the shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static SerializationInfo GetSerializationInfo(this IShape shape)
        {
            // The cast to IDiagramItem selects the item overload, so it supplies the base keys
            // instead of calling this method again.
            SerializationInfo s = ((IDiagramItem)shape).GetSerializationInfo();
            s.OwnerType = shape.GetType();
            // Width and Height are stored together as one invariant Size value under "Size", which
            // the shape reader splits back into the two properties.
            s["Size"] = new Size(shape.Width, shape.Height).ToInvariant();
            s["RotationAngle"] = shape.RotationAngle;
            s["MinWidth"] = shape.MinWidth;
            s["MinHeight"] = shape.MinHeight;
            s["MaxWidth"] = shape.MaxWidth;
            s["MaxHeight"] = shape.MaxHeight;
            return s;
        }

        /// <summary>
        /// Gets the serialization information of the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public static SerializationInfo GetSerializationInfo(this IConnection connection)
        {
            SerializationInfo s = ((IDiagramItem)connection).GetSerializationInfo();
            s.OwnerType = connection.GetType();
            s["SourceConnectorPosition"] = connection.SourceConnectorPosition;
            s["TargetConnectorPosition"] = connection.TargetConnectorPosition;

            // serialize caps
            s["SourceCapType"] = connection.SourceCapType;
            s["TargetCapType"] = connection.TargetCapType;
            // Cap sizes use the same invariant Size text as the shape "Size" key, because the
            // reader parses them with Utils.ToSize.
            s["SourceCapSize"] = connection.SourceCapSize.ToInvariant();
            s["TargetCapSize"] = connection.TargetCapSize.ToInvariant();

            s["StartPoint"] = connection.StartPoint.ToInvariant();

            // Source and Target are written only when the connection is attached to an item, and
            // they hold that item's Id. StartPoint and EndPoint are always written, so a loose end
            // still has a location.
            if (connection.Source != null) {
                s["Source"] = connection.Source.Id;
            }

            s["EndPoint"] = connection.EndPoint.ToInvariant();
            
            if (connection.Target != null) {
                s["Target"] = connection.Target.Id;
            }

            s["ConnectionType"] = connection.ConnectionType;

            return s;
        }

        /// <summary>
        /// Gets the serialization information of the diagram.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns></returns>
        public static SerializationInfo GetSerializationInfo(this DiagramMetadata metadata, bool onlyBasicMetadata = false) {
            // Unlike item bags, this bag is named "Metadata". With onlyBasicMetadata set to true
            // it holds only Id, and Title and Description are left out.
            SerializationInfo s = new SerializationInfo("Metadata", metadata.GetType());
            s["Id"] = metadata.Id;
            if (!onlyBasicMetadata) {
                // Title and Description are stored as XElement values, not plain strings.
                s["Title"] = new XElement("Title", metadata.Title);
                s["Description"] = new XElement("Description", metadata.Description);
            }
            return s;
        }


        /// <summary>
        /// Sets the set of an element from serialization information
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="info">The info.</param>
        public static void SetFromSerializationInfo(this IDiagramItem item, SerializationInfo info)
        {
            
            // Unlike the flags below, ZIndex and Position are read without a null check, so the
            // bag is expected to contain both. ZIndex is parsed as invariant integer text, for
            // example "3" becomes 3. Id is not restored here.
            item.ZIndex = Convert.ToInt32(info["ZIndex"].ToString(), CultureInfo.InvariantCulture);
                        
            // Utils.ToPoint returns a nullable point. When it yields no value, the item keeps its
            // current position and no exception is raised.
            var position = Utils.ToPoint(info["Position"].ToString());
            if (position.HasValue) {
                item.Position = position.Value;
            }

            // Each flag is applied only when its key is present. This mirrors the writer, which
            // emits a flag only when it is false. Convert.ToBoolean accepts "True" or "False" in
            // any letter case and throws FormatException for any other text.
            if (info["IsDraggingEnabled"] != null)
            {
                item.IsDraggingEnabled = Convert.ToBoolean(info["IsDraggingEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsResizingEnabled"] != null) {
                item.IsResizingEnabled = Convert.ToBoolean(info["IsResizingEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsRotationEnabled"] != null) {
                item.IsRotationEnabled = Convert.ToBoolean(info["IsRotationEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsConnectorsManipulationEnabled"] != null) {
                item.IsConnectorsManipulationEnabled = Convert.ToBoolean(info["IsConnectorsManipulationEnabled"].ToString(), CultureInfo.InvariantCulture);

            }

            if (info["IsManipulationAdornerVisible"] != null) {
                item.IsManipulationAdornerVisible = Convert.ToBoolean(info["IsManipulationAdornerVisible"].ToString(), CultureInfo.InvariantCulture);
            }

            if (info["AllowDelete"] != null) {
                item.AllowDelete = Convert.ToBoolean(info["AllowDelete"].ToString(), CultureInfo.InvariantCulture);
            }

            if (info["AllowCut"] != null)
            {
                item.AllowCut = Convert.ToBoolean(info["AllowCut"].ToString(), CultureInfo.InvariantCulture);
            }

            if (info["AllowCopy"] != null) {
                item.AllowCopy = Convert.ToBoolean(info["AllowCopy"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["AllowPaste"] != null)
            {
                item.AllowPaste = Convert.ToBoolean(info["AllowPaste"].ToString(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets the set of an shape from serialization information
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="info">The serialization information.</param>
        public static void SetFromSerializationInfo(this IShape shape, SerializationInfo info)
        {
            ((IDiagramItem)shape).SetFromSerializationInfo(info);
            
            // The size is applied only when the key exists and parses. Width and Height are then
            // set together from the same value.
            if (info["Size"] != null)
            {
                var size = Utils.ToSize(info["Size"].ToString());
                if (size.HasValue)
                {
                    shape.Width = size.Value.Width;
                    shape.Height = size.Value.Height;
                }
            }

            if (info["RotationAngle"] != null) {
                // Parsed with the invariant culture, matching the invariant text the writer uses.
                shape.RotationAngle = Convert.ToDouble(info["RotationAngle"].ToString(), CultureInfo.InvariantCulture);
            }

            double val;
            if (info["MinWidth"] != null && double.TryParse(info["MinWidth"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
                shape.MinWidth = val;
            }

            if (info["MinHeight"] != null && double.TryParse(info["MinHeight"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                shape.MinHeight = val;
            }

            if (info["MaxWidth"] != null && double.TryParse(info["MaxWidth"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                shape.MaxWidth = val;
            }

            if (info["MaxHeight"] != null && double.TryParse(info["MaxHeight"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                shape.MaxHeight = val;
            }
        }

        /// <summary>
        /// Sets the set of an connection from serialization information
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="info">The info.</param>
        public static void SetFromSerializationInfo(this IConnection connection, SerializationInfo info)
        {
            ((IDiagramItem)connection).SetFromSerializationInfo(info);
            // Cap types are read without a null check, and the raw stored value is passed to
            // Utils.ToEnum rather than its ToString text.
            connection.SourceCapType = Utils.ToEnum<CapType>(info["SourceCapType"]);
            connection.TargetCapType = Utils.ToEnum<CapType>(info["TargetCapType"]);

            if (info["SourceConnectorPosition"] != null)
            {
                // Connector positions are restored as their string form.
                connection.SourceConnectorPosition = info["SourceConnectorPosition"].ToString();
            }

            if (info["TargetConnectorPosition"] != null)
            {
                connection.TargetConnectorPosition = info["TargetConnectorPosition"].ToString();
            }

            // Cap sizes are also read without a null check, so both keys are expected. A value
            // that does not parse leaves the current cap size unchanged.
            var sourceCapSize = Utils.ToSize(info["SourceCapSize"].ToString());
            if (sourceCapSize.HasValue) {
                connection.SourceCapSize = sourceCapSize.Value;
            }

            var targetCapSize = Utils.ToSize(info["TargetCapSize"].ToString());
            if (targetCapSize.HasValue) {
                connection.TargetCapSize = targetCapSize.Value;
            }

            // StartPoint and EndPoint are optional. Each is applied only when its key exists and
            // Utils.ToPoint yields a value.
            if (info["StartPoint"] != null)
            {
                var startPoint = Utils.ToPoint(info["StartPoint"].ToString());
                if (startPoint.HasValue) {
                    connection.StartPoint = startPoint.Value;
                }
            }

            if (info["EndPoint"] != null)
            {
                var endPoint = Utils.ToPoint(info["EndPoint"].ToString());
                if (endPoint.HasValue)
                {
                    connection.EndPoint = endPoint.Value;
                }
            }
        }

        /// <summary>
        /// Sets the set of an connection Metadata from serialization information
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="info">The info.</param>
        public static void SetFromSerializationInfo(this DiagramMetadata metadata, SerializationInfo info) {
            // Every metadata field is optional. A basic bag with only Id replaces the Id and keeps
            // the existing Title and Description.
            if (info["Id"] != null) {
                metadata.Id = info["Id"].ToString();
            }

            if (info["Title"] != null) {
                metadata.Title = info["Title"].ToString();
            }

            if (info["Description"] != null) {
                metadata.Description = info["Description"].ToString();
            }
        }

        /// <summary>
        /// Sets the set of an graph from serialization information
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="info">The info.</param>
        public static void SetFromSerializationInfo(this IGraphInternal graph, SerializationInfo info) {
            // Metadata is restored first, and MetadataDeserialized is published with the same bag.
            // Both happen before any view setting below is applied, so event handlers see the
            // graph's previous zoom, position and flags.
            if (graph != null) {
                graph.Metadata.SetFromSerializationInfo(info);
                graph.PublishDiagramEvent(Core.DiagramEvent.MetadataDeserialized, info);
            }

            // Parsed with the invariant culture, so "1.5" reads as 1.5 even where the current
            // culture uses a comma as the decimal separator.
            if (info["Zoom"] != null) {
                graph.Zoom = Convert.ToDouble(info["Zoom"].ToString(), CultureInfo.InvariantCulture);
            }

            // A combined "Position" key takes precedence. Otherwise PositionX and PositionY each
            // override one coordinate of the current position. For example, a current position of
            // (10,20) with only PositionX "50" gives (50,20).
            if (info["Position"] != null) {
                graph.Position = Utils.ToPoint(info["Position"].ToString()).Value;
            }
            else {
                // Point is a struct returned by a property. The coordinates are therefore changed
                // on a local copy, and the whole value is assigned back at the end; setting
                // graph.Position.X directly would not compile.
                Point position = graph.Position;
                if (info["PositionX"] != null) {
                    position.X = Convert.ToDouble(info["PositionX"].ToString(), CultureInfo.InvariantCulture);
                }

                if (info["PositionY"] != null) {
                    position.Y = Convert.ToDouble(info["PositionY"].ToString(), CultureInfo.InvariantCulture);
                }

                graph.Position = position;
            }
            if (info["IsRotationEnabled"] != null) {
                graph.IsRotationEnabled = Convert.ToBoolean(info["IsRotationEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsEditable"] != null) {
                graph.IsEditable = Convert.ToBoolean(info["IsEditable"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsDraggingEnabled"] != null)
            {
                graph.IsDraggingEnabled = Convert.ToBoolean(info["IsDraggingEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsPanEnabled"] != null) {
                graph.IsPanEnabled = Convert.ToBoolean(info["IsPanEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsZoomEnabled"] != null) {
                graph.IsZoomEnabled = Convert.ToBoolean(info["IsZoomEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsConnectorsManipulationEnabled"] != null) {
                graph.IsConnectorsManipulationEnabled = Convert.ToBoolean(info["IsConnectorsManipulationEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsManipulationAdornerVisible"] != null) {
                graph.IsManipulationAdornerVisible = Convert.ToBoolean(info["IsManipulationAdornerVisible"].ToString(), CultureInfo.InvariantCulture);
            }
            // The key name differs from the property name: "IsSnapEnabled" sets
            // IsSnapToGridEnabled.
            if (info["IsSnapEnabled"] != null)
            {
                graph.IsSnapToGridEnabled = Convert.ToBoolean(info["IsSnapEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsResizingEnabled"] != null) {
                graph.IsResizingEnabled = Convert.ToBoolean(info["IsResizingEnabled"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["IsBackgroundSurfaceVisible"] != null)
            {
                graph.IsBackgroundSurfaceVisible = Convert.ToBoolean(info["IsBackgroundSurfaceVisible"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["SelectionMode"] != null) {
                // The stored text is converted to a SelectionMode value through Utils.ToEnum.
                graph.SelectionMode = Utils.ToEnum<SelectionMode>(info["SelectionMode"].ToString());
            }
            if (info["SnapX"] != null)
            {
                // Snap steps are parsed as invariant integers, so "20" gives 20. Fractional text
                // such as "20.5" makes Convert.ToInt32 throw FormatException.
                graph.SnapX = Convert.ToInt32(info["SnapX"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["SnapY"] != null)
            {
                graph.SnapY = Convert.ToInt32(info["SnapY"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["AllowDelete"] != null) {
                graph.AllowDelete = Convert.ToBoolean(info["AllowDelete"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["AllowCut"] != null)
            {
                graph.AllowCut = Convert.ToBoolean(info["AllowCut"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["AllowCopy"] != null)
            {
                graph.AllowCopy = Convert.ToBoolean(info["AllowCopy"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["AllowPaste"] != null)
            {
                graph.AllowPaste = Convert.ToBoolean(info["AllowPaste"].ToString(), CultureInfo.InvariantCulture);
            }
            // Connection settings use shorter keys: "RoundedCorners" sets
            // ConnectionRoundedCorners, "Bridges" sets ConnectionBridge and "Routing" sets
            // RouteConnections.
            if (info["RoundedCorners"] != null) {
                graph.ConnectionRoundedCorners = Convert.ToBoolean(info["RoundedCorners"].ToString(), CultureInfo.InvariantCulture);
            }
            if (info["Bridges"] != null) {
                // The bridge style is read as text and converted to a BridgeType value through
                // Utils.ToEnum, as SelectionMode is.
                graph.ConnectionBridge = Utils.ToEnum<BridgeType>(info["Bridges"].ToString());
            }
            if (info["Routing"] != null) {
                graph.RouteConnections = Convert.ToBoolean(info["Routing"].ToString(), CultureInfo.InvariantCulture);
            }
        }
    }
}
