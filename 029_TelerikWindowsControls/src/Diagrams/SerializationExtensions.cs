/*
 * Converts diagram brushes, thicknesses and booleans to and from text or XML for serialization.
 * Solid brushes travel as a plain color string, while linear and radial gradient brushes become
 * XML elements carrying point, radius and gradient stop data. GetBrushInfo wraps those elements in
 * a caller-named node, and GetBrush unwraps the same node before FromXml rebuilds the brush.
 * Thickness is a semicolon list of four invariant-culture numbers in which unreadable fields
 * become zero. Brush attributes that are missing or unparsable keep their defaults, while an
 * unreadable boolean throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents serialization extensions.
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Gets the brush information.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns>A brush information.</returns>
        /// <exception cref="System.ArgumentException">XElement with name="nodeName" expected.</exception>
        public static object GetBrushInfo(this Brush brush, string nodeName)
        {
            // A null brush produces no serialized value.
            if (brush == null)
            {
                return null;
            }

            var result = brush.ToXml();

            // Only gradient brushes produce an XElement, so a solid brush's color string falls
            // through and is returned unwrapped, and GetBrush reads it back through its string
            // branch.
            var elem = result as XElement;

            if (elem != null)
            {
                // The brush element becomes the single child of a new element called nodeName,
                // which is the shape GetBrush unwraps.
                return new XElement(nodeName, elem);
            }

            return result;
        }

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="nodeName">Name of the element.</param>
        public static Brush GetBrush(this object data, string nodeName)
        {
            // A plain string is the form GetBrushInfo produces for a solid brush, so it is read
            // straight back as a color.
            if (data is string)
            {
                return new SolidColorBrush(ColorUtilities.Parse(data.ToString()));
            }

            var xmlElement = data as XElement;
            if (xmlElement != null)
            {
                // A wrapper named nodeName is unwrapped. An element with another name, or an empty
                // wrapper, goes to FromXml as it is, and FromXml returns null for any name other
                // than the three brush types.
                if (xmlElement.Name == nodeName && xmlElement.FirstNode != null)
                {
                    var element = xmlElement.FirstNode as XElement;
                    if (element != null)
                    {
                        xmlElement = element;
                    }
                    else
                    {
                        // A wrapper whose first node is text rather than an element holds a color
                        // string directly.
                        return new SolidColorBrush(ColorUtilities.Parse(xmlElement.Value));
                    }
                }

                return FromXml(xmlElement);
            }

            // Any other data type yields no brush.
            return null;
        }

        /// <summary>
        /// Gets the thickness information.
        /// </summary>
        /// <param name="thickness">The thickness.</param>
        public static string GetThicknessInfo(this Thickness thickness)
        {
            // Invariant culture keeps the decimal point, so Thickness(1.5,2,0,4) becomes
            // "1.5;2;0;4" on any machine, and GetThickness can read it back.
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", thickness.Left, thickness.Top, thickness.Right, thickness.Bottom);
        }

        /// <summary>
        /// Gets a thickness value form serialization.
        /// </summary>
        /// <param name="serializationValue">Serialized thickness value</param>
        /// <returns>A deserialized thickness value.</returns>
        public static Thickness GetThickness(string serializationValue)
        {
            var splitValues = serializationValue.Split(';');
            // Fields beyond the fourth are ignored.
            if (splitValues.Length < 4)    // Left;Top;Right;Bottom
            {
                throw new ArgumentException("Not a valid serialization of Thickness.");
            }

            // Each field goes through TryParse with fallback on, so "1;x;3;4" yields Left 1, Top
            // 0, Right 3 and Bottom 4 instead of throwing.
            return new Thickness(TryParse(splitValues[0]), TryParse(splitValues[1]), TryParse(splitValues[2]), TryParse(splitValues[3]));
        }

        /// <summary>
        /// Gets a boolean value from serialization.
        /// </summary>
        /// <param name="serializationValue">Serialized boolean value</param>
        /// <returns>A deserialized boolean value.</returns>
        public static bool GetBoolean(string serializationValue)
        {
            bool result;
            // bool.TryParse accepts True or False in any letter case with surrounding whitespace;
            // anything else, including null, reaches the throw below.
            if (bool.TryParse(serializationValue, out result))
            {
                return result;
            }

            throw new ArgumentException("Not a valid boolean string value.");
        }

        /// <summary>
        /// Rebuilds a brush from the element names and attributes that the ToXml overloads write.
        /// Missing or unparsable attributes leave the brush defaults, and an unknown element name
        /// yields null.
        /// </summary>
        private static Brush FromXml(XElement element)
        {
            if (element.Name == "SolidColorBrush")
            {
                // White is the color kept when the Color attribute is absent.
                var brush = new SolidColorBrush(Colors.White);

                if (element.Attribute("Color") != null)
                {
                    brush.Color = ColorUtilities.Parse(element.Attribute("Color").Value);
                }

                return brush;
            }

            if (element.Name == "LinearGradientBrush")
            {
                var brush = new LinearGradientBrush();

                if (element.Attribute("StartPoint") != null)
                {
                    var startPoint = Utils.ToPoint(element.Attribute("StartPoint").Value);
                    // ToPoint gives a nullable point, and a null result keeps the brush's default
                    // start point.
                    if (startPoint != null)
                    {
                        brush.StartPoint = startPoint.Value;
                    }
                }

                if (element.Attribute("EndPoint") != null)
                {
                    var endPoint = Utils.ToPoint(element.Attribute("EndPoint").Value);
                    if (endPoint != null)
                    {
                        brush.EndPoint = endPoint.Value;
                    }
                }

                var gradientStops = element.Elements("GradientStop");
                foreach (var gradientStop in gradientStops)
                {
                    // Each stop starts as white at offset 0, so a stop element with no attributes
                    // still adds a white stop at the start.
                    var stop = new GradientStop { Color = Colors.White, Offset = 0.0 };
                    var color = gradientStop.Attribute("Color");
                    var offset = gradientStop.Attribute("Offset");

                    if (color != null)
                    {
                        stop.Color = ColorUtilities.Parse(color.Value);
                    }

                    double doubleValue;

                    // Offsets are parsed with the invariant culture, matching the
                    // culture-independent way XAttribute formats the double when ToXml writes it.
                    if (offset != null && double.TryParse(offset.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                    {
                        stop.Offset = doubleValue;
                    }

                    brush.GradientStops.Add(stop);
                }

                return brush;
            }

            if (element.Name == "RadialGradientBrush")
            {
                var brush = new RadialGradientBrush();

                // Only GradientOrigin and the radii are restored here; Center is neither written
                // by ToXml nor read, so it keeps its default.
                if (element.Attribute("Origin") != null)
                {
                    var origin = Utils.ToPoint(element.Attribute("Origin").Value);
                    if (origin != null)
                    {
                        brush.GradientOrigin = origin.Value;
                    }
                }

                if (element.Attribute("RadiusX") != null)
                {
                    double doubleValue;
                    if (double.TryParse(element.Attribute("RadiusX").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                    {
                        brush.RadiusX = doubleValue;
                    }
                }

                if (element.Attribute("RadiusY") != null)
                {
                    double doubleValue;

                    if (double.TryParse(element.Attribute("RadiusY").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                    {
                        brush.RadiusY = doubleValue;
                    }
                }

                // Stops are read exactly as for the linear brush, defaulting to white at offset 0
                // and added in document order.
                var gradientStops = element.Elements("GradientStop");
                foreach (var gradientStop in gradientStops)
                {
                    var stop = new GradientStop { Color = Colors.White, Offset = 0.0 };
                    var color = gradientStop.Attribute("Color");
                    var offset = gradientStop.Attribute("Offset");

                    if (color != null)
                    {
                        stop.Color = ColorUtilities.Parse(color.Value);
                    }

                    double doubleValue;

                    if (offset != null && double.TryParse(offset.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                    {
                        stop.Offset = doubleValue;
                    }

                    brush.GradientStops.Add(stop);
                }

                return brush;
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the runtime brush type. Any brush other than these three serializes to
        /// null, so GetBrushInfo returns null for it too.
        /// </summary>
        private static object ToXml(this Brush brush)
        {
            var solidColorBrush = brush as SolidColorBrush;
            if (solidColorBrush != null)
            {
                return solidColorBrush.ToXml();
            }

            var linearGradientBrush = brush as LinearGradientBrush;
            if (linearGradientBrush != null)
            {
                return linearGradientBrush.ToXml();
            }

            var radialGradientBrush = brush as RadialGradientBrush;
            if (radialGradientBrush != null)
            {
                return radialGradientBrush.ToXml();
            }

            return null;
        }

        /// <summary>
        /// A solid brush serializes to just its color string, not an element, which is why the
        /// reading side accepts strings.
        /// </summary>
        private static object ToXml(this SolidColorBrush brush)
        {
            return ColorUtilities.ColorToString(brush.Color);
        }

        private static XElement ToXml(this LinearGradientBrush linearGradientBrush)
        {
            var brush = new XElement("LinearGradientBrush");

            // Points are written with ToInvariant and read back in FromXml through Utils.ToPoint.
            brush.Add(new XAttribute("StartPoint", linearGradientBrush.StartPoint.ToInvariant()));
            brush.Add(new XAttribute("EndPoint", linearGradientBrush.EndPoint.ToInvariant()));

            // Each stop becomes a GradientStop child with Color and Offset attributes, kept in the
            // brush's stop order.
            foreach (var gradientStop in linearGradientBrush.GradientStops.Select(s => new XElement("GradientStop", new XAttribute("Color", ColorUtilities.ColorToString(s.Color)), new XAttribute("Offset", s.Offset))))
            {
                brush.Add(gradientStop);
            }

            return brush;
        }

        private static XElement ToXml(this RadialGradientBrush radialGradientBrush)
        {
            var brush = new XElement("RadialGradientBrush");

            brush.Add(new XAttribute("Origin", radialGradientBrush.GradientOrigin.ToInvariant()));
            // The radii are passed as doubles, which XAttribute formats independently of the
            // current culture, matching the invariant parsing in FromXml.
            brush.Add(new XAttribute("RadiusX", radialGradientBrush.RadiusX));
            brush.Add(new XAttribute("RadiusY", radialGradientBrush.RadiusY));

            foreach (var gradientStop in radialGradientBrush.GradientStops.Select(s => new XElement("GradientStop", new XAttribute("Color", ColorUtilities.ColorToString(s.Color)), new XAttribute("Offset", s.Offset))))
            {
                brush.Add(gradientStop);
            }

            return brush;
        }

        /// <summary>
        /// Parses with NumberStyles.Any, which also allows thousands separators, currency symbols
        /// and parentheses. On failure it returns 0 when fallback is true and throws otherwise;
        /// GetThickness relies on the default true.
        /// </summary>
        private static double TryParse(string str, bool fallback = true)
        {
            double temp;
            if (double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out temp))
            {
                return temp;
            }

            if (fallback)
            {
                return 0;
            }

            throw new ArgumentOutOfRangeException("str", "The specified string is not a number");
        }
    }
}
