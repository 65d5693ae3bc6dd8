using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// A DiagramShape designed solely for the Sketch Geometry Effect.
    /// </summary>
    public class RadDiagramSketchShape : RadDiagramShape
    {
        /// <summary>
        /// Serializes the shape.
        /// </summary>
        /// <returns>An object containing serialization information.</returns>
        public override SerializationInfo Serialize()
        {
            var serializationInfo = base.Serialize();
            // The IsSketchy key is always written, and Deserialize treats a missing key as
            // "leave unchanged".
            var isSketchy = SketchGeometryEffect.GetIsSketchy(this);
            if (isSketchy)
            {
                serializationInfo["IsSketchy"] = true;
                // While sketchy, the geometry is read from SketchGeometryEffect.Geometries for
                // this shape instead of from this.Geometry.
                serializationInfo["Geometry"] = GeometryParser.GetString(SketchGeometryEffect.Geometries[this]);
            }
            else
            {
                serializationInfo["IsSketchy"] = false;
                serializationInfo["Geometry"] = GeometryParser.GetString(this.Geometry);
            }
            return serializationInfo;
        }

        /// <summary>
        /// Deserializes the shape.
        /// </summary>
        /// <param name="info">An object containing serialization information.</param>
        public override void Deserialize(SerializationInfo info)
        {
            base.Deserialize(info);

            // Old data has no IsSketchy key, so the attached property is not
            // touched.
            if (info["IsSketchy"] != null)
            {
                SketchGeometryEffect.SetIsSketchy(this, Convert.ToBoolean(info["IsSketchy"]));
            }
        }
    }
}
