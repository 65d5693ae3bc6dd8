/*
 * Converts geometries to strings and back, using short tagged forms for ellipses (E), rectangles
 * (R) and lines (L) and path markup for everything else. GetString chooses the form by the runtime
 * type, and GetGeometry picks a tag reader by the first character before falling back to
 * Geometry.Parse. The ellipse and rectangle forms are written and read with the current culture,
 * using ';' between numbers when the culture's decimal separator is a comma. Path markup built by
 * ParseBack uses en-US formatting.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// This class is used to retrieve a string representation of a geometry object or to retrieve a geometry object from a string.
    /// </summary>
    public static class GeometryParser
    {
        /// <summary>
        /// Extension method; null gives an empty string instead of an exception.
        /// </summary>
        public static string GetString(this Geometry geometry)
        {
            if (geometry == null)
            {
                return string.Empty;
            }

            var ellipse = geometry as EllipseGeometry;
            var rect = geometry as RectangleGeometry;
            var line = geometry as LineGeometry;
            
            if (null != ellipse)
            {
                return ParseEllipseGeometryBack(ellipse);
            }
            
            if (null != rect)
            {
                return ParseRectGeometryBack(rect);
            }
            
            if (null != line)
            {
                return ParseLineGeometryBack(line);
            }

            // A StreamGeometry is written as its own markup with invariant formatting.
            if (geometry is StreamGeometry)
            {
                return geometry.ToString(CultureInfo.InvariantCulture);
            }
            
            // Anything that is not one of the four types above and not a PathGeometry is converted
            // to a PathGeometry first, so ParseBack always receives a PathGeometry.
            return ParseBack(geometry as PathGeometry ?? PathGeometry.CreateFromGeometry(geometry));
        }

        /// <summary>
        /// Null or empty gives null. Only the first character selects a tag reader, so any input
        /// starting with E, R or L goes to that reader and is never tried as path markup.
        /// </summary>
        public static Geometry GetGeometry(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            Geometry geometry = GetEllipseGeometry(path);
            if (null != geometry) return geometry;
            geometry = GetRectGeometry(path);
            if (null != geometry) return geometry;
            geometry = GetLineGeometry(path);
            if (null != geometry) return geometry;
            
            // Anything else is parsed as WPF path markup, which throws on malformed input.
            return Geometry.Parse(path);
        }

        /// <summary>
        /// Written as L:(start)(end), each Point formatted with the current culture.
        /// </summary>
        private static string ParseLineGeometryBack(LineGeometry lineGeometry)
        {
            return string.Format("L:({0})({1})",
                                 lineGeometry.StartPoint,
                                 lineGeometry.EndPoint);
        }

        /// <summary>
        /// Example: en-US uses '.' for decimals and gets ','; a culture whose decimal separator is
        /// ',' gets ';' so numbers and separators stay distinct.
        /// </summary>
        private static char GetNumericListSeparator(IFormatProvider provider)
        {
            char numericSeparator = ',';
            // Get the NumberFormatInfo out of the provider, if possible
            // If the IFormatProvider doesn't not contain a NumberFormatInfo, current culture's
            // NumberFormatInfo is used.
            NumberFormatInfo numberFormat = NumberFormatInfo.GetInstance(provider);
            // Is the decimal separator is the same as the list separator?
            // If so, we use the ";".
            if ((numberFormat.NumberDecimalSeparator.Length > 0) && (numericSeparator == numberFormat.NumberDecimalSeparator[0]))
            {
                numericSeparator = ';';
            }
            return numericSeparator;
        }

        private static Geometry GetEllipseGeometry(string path)
        {
            // Start tag = "E" looks like this "E:(5,0)(5,0)(4.58578657id,4.1419968658)";            
            if (!path.StartsWith("E", StringComparison.Ordinal))
            {
                return null;
            }

            // Example: E:(5)(3)(10,20) splits into E:, 5, 3 and 10,20, so indexes 1 to 3 hold the
            // two radii and the centre.
            string[] parsedValues = path.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            EllipseGeometry geometry = new EllipseGeometry
            {
                RadiusX = System.Convert.ToDouble(parsedValues[1], CultureInfo.CurrentCulture), RadiusY = System.Convert.ToDouble(parsedValues[2], CultureInfo.CurrentCulture)
            };
            // The center was written by Point.ToString in the current culture, so it is read back
            // with it. A center that cannot be read leaves the default center in place.
            string[] center = parsedValues[3].Split(GetNumericListSeparator(CultureInfo.CurrentCulture));
            double x, y;
            if (center.Length >= 2 && double.TryParse(center[0], NumberStyles.Any, CultureInfo.CurrentCulture, out x) &&
                double.TryParse(center[1], NumberStyles.Any, CultureInfo.CurrentCulture, out y))
            {
                geometry.Center = new Point(x, y);
            }
            return geometry;
        }

        private static Geometry GetRectGeometry(string path)
        {
            // Start tag= "R" looks like this "R:3;3;2;2;1;1"
            if (!path.StartsWith("R", StringComparison.Ordinal))
            {
                return null;
            }
            // Skips the two-character R: prefix.
            string values = path.Substring(2);

            // The separator is picked from the current culture, as in ParseRectGeometryBack, and
            // each number is read with the current culture as well.
            string[] parsedValues = values.Split(new char[] { GetNumericListSeparator(CultureInfo.CurrentCulture) });

            IFormatProvider culture = CultureInfo.CurrentCulture;
            RectangleGeometry geometry = new RectangleGeometry
            {
                RadiusX = System.Convert.ToDouble(parsedValues[4], culture), RadiusY = Convert.ToDouble(parsedValues[5], culture)
            };
            geometry.Rect = new Rect(
                Convert.ToDouble(parsedValues[0], culture), Convert.ToDouble(parsedValues[1], culture),
                Convert.ToDouble(parsedValues[2], culture), Convert.ToDouble(parsedValues[3], culture));

            return geometry;
        }

        private static Geometry GetLineGeometry(string path)
        {
            // start tag = "L" - (0, 0) (40, 40)
            if (!path.StartsWith("L", StringComparison.Ordinal))
            {
                return null;
            }
            // A point part that is absent, or for which Utils.ToPoint returns null, keeps the
            // LineGeometry default.
            string[] parsedValues = path.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            var lineGeometry = new LineGeometry();
            var startpoint = parsedValues.Length > 1 ? Utils.ToPoint(parsedValues[1]) : null;
            var endpoint = parsedValues.Length > 2 ? Utils.ToPoint(parsedValues[2]) : null;
            if (startpoint != null)
            {
                lineGeometry.StartPoint = startpoint.Value;
            }
            if (endpoint != null)
            {
                lineGeometry.EndPoint = endpoint.Value;
            }
            return lineGeometry;
        }

        /// <summary>
        /// If the geometry's own en-US ToString already yields markup starting with a move command
        /// or fill rule, it is returned as is; otherwise the figures are written out here, with ','
        /// as the separator.
        /// </summary>
        private static string ParseBack(PathGeometry geometry)
        {
            var result = new StringBuilder();

            IFormatProvider culture = new CultureInfo("en-us");
            string doubleFormat = null;

            char numericListSeparator = GetNumericListSeparator(culture);

            var originalString = geometry.ToString(culture);
            if (originalString.StartsWith("M", StringComparison.Ordinal) ||
                originalString.StartsWith("m", StringComparison.Ordinal) ||
                originalString.StartsWith("F", StringComparison.Ordinal) ||
                originalString.StartsWith("f", StringComparison.Ordinal))
            {
                return originalString;
            }

            foreach (var figure in geometry.Figures)
            {
                // Each figure begins with M and its start point, and a closed figure ends with Z.
                result.Append("M " + ((IFormattable)figure.StartPoint).ToString(doubleFormat, culture) + " ");
                foreach (var segment in figure.Segments)
                {
                    // Segment types not matched in this chain add nothing to the output.
                    if (segment is LineSegment)
                    {
                        var segm = segment as LineSegment;
                        result.Append("L " + ((IFormattable)segm.Point).ToString(doubleFormat, culture) + " ");
                    }
                    else if (segment is PolyLineSegment)
                    {
                        var segm = segment as PolyLineSegment;
                        result.Append("L ");
                        foreach (Point point in segm.Points)
                        {
                            result.Append(((IFormattable)point).ToString(doubleFormat, culture) + " ");
                        }
                    }
                    else if (segment is BezierSegment)
                    {
                        var segm = segment as BezierSegment;
                        // doubleFormat is null, so the placeholders become {1:} and use default
                        // formatting; a Bezier is written as C1,2,3,4,5,6 with its three points in
                        // order.
                        result.Append(
                            string.Format(
                                culture,
                                "C{1:" + doubleFormat + "}{0}{2:" + doubleFormat + "}{0}{3:" + doubleFormat + "} ",
                                numericListSeparator,
                                segm.Point1,
                                segm.Point2,
                                segm.Point3));
                    }
                    else if (segment is QuadraticBezierSegment)
                    {
                        var segm = segment as QuadraticBezierSegment;
                        result.Append(
                            string.Format(
                                culture,
                                "Q{1:" + doubleFormat + "}{0}{2:" + doubleFormat + "} ",
                                numericListSeparator,
                                segm.Point1,
                                segm.Point2));
                    }
                    else if (segment is ArcSegment)
                    {
                        var segm = segment as ArcSegment;
                        // Arc order: size, rotation angle, large-arc flag, sweep flag (1 for
                        // clockwise), then the end point.
                        result.Append(
                            string.Format(
                                culture,
                                "A{1:" + doubleFormat + "}{0}{2:" + doubleFormat + "}{0}{3}{0}{4}{0}{5:" + doubleFormat + "} ",
                                numericListSeparator,
                                segm.Size,
                                segm.RotationAngle,
                                segm.IsLargeArc ? "1" : "0",
                                (segm.SweepDirection == SweepDirection.Clockwise) ? "1" : "0",
                                segm.Point));
                    }
                }
                if (figure.IsClosed)
                {
                    result.Append("Z");
                }
            }

            return result.ToString();
        }

        private static string ParseEllipseGeometryBack(EllipseGeometry ellipseGeometry)
        {
            // The numbers use the current culture, which GetEllipseGeometry also uses to read them
            // back.
            return string.Format("E:({0})({1})({2})",
                                 ellipseGeometry.RadiusX,
                                 ellipseGeometry.RadiusY,
                                 ellipseGeometry.Center);
        }

        /// <summary>
        /// Rect is formatted with the current culture, and the radii follow it, joined with the
        /// separator that GetRectGeometry splits on.
        /// </summary>
        private static string ParseRectGeometryBack(RectangleGeometry rectangleGeometry)
        {
            char separator = GetNumericListSeparator(CultureInfo.CurrentCulture);
            return string.Format("R:{0}{1}{2}{3}{4}",
                                 rectangleGeometry.Rect,
                                 separator,
                                 rectangleGeometry.RadiusX,
                                 separator,
                                 rectangleGeometry.RadiusY);
        }
    }
}
