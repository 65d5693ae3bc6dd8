/*
 * Setting the IsSketchy attached property to true swaps the geometry of a RadDiagramShape, a Path,
 * or each Path inside any other element for one built by SketchEffect or taken from the
 * SketchGeometry attached property. Setting it to false puts the saved geometry back. Originals
 * live in one static dictionary keyed by element, written by Sketch and removed by Unsketch.
 * Sketching waits for the element's first size change when it has no size yet. While a shape is
 * sketched, its GeometryChanged handler re-sketches any geometry assigned from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    public class SketchGeometryEffect : DependencyObject
    {
        public static readonly DependencyProperty IsSketchyProperty =
            DependencyProperty.RegisterAttached(
            "IsSketchy",
            typeof(bool),
            typeof(SketchGeometryEffect),
            new PropertyMetadata(false, OnIsSketchyPropertyChanged));

        public static readonly DependencyProperty SketchGeometryProperty =
            DependencyProperty.RegisterAttached(
            "SketchGeometry",
            typeof(Geometry),
            typeof(SketchGeometryEffect),
            null);

        /// <summary>
        /// Maps each sketched element to a clone of the geometry it had before sketching. Sketch
        /// should not run twice on the same unchanged element without an Unsketch in between,
        /// because the second call would record the sketched geometry as the original.
        /// </summary>
        private static readonly Dictionary<DependencyObject, Geometry> originalGeometries = new Dictionary<DependencyObject, Geometry>();

        internal static Dictionary<DependencyObject, Geometry> Geometries
        {
            get { return SketchGeometryEffect.originalGeometries; }
        }

        public static bool GetIsSketchy(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSketchyProperty);
        }

        public static void SetIsSketchy(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSketchyProperty, value);
        }

        public static Geometry GetSketchGeometry(DependencyObject obj)
        {
            return (Geometry)obj.GetValue(SketchGeometryProperty);
        }

        public static void SetSketchGeometry(DependencyObject obj, Geometry value)
        {
            obj.SetValue(SketchGeometryProperty, value);
        }

        internal static void Sketch(FrameworkElement source)
        {
            Geometry originalGeometry = null;
            Action<Geometry> setGeometry = null;
            Geometry sketchGeometry = null;
            RadDiagramShape shape = source as RadDiagramShape;
            if (shape != null)
            {
                if (shape.Geometry != null)
                {
                    sketchGeometry = GetSketchGeometry(shape);
                    originalGeometry = shape.Geometry.Clone();
                    setGeometry = (g) => shape.Geometry = g;
                }
            }
            else 
            {
                Path path = source as Path;
                if (path != null)
                {
                    sketchGeometry = GetSketchGeometry(path);
                    originalGeometry = path.Data != null ? path.Data.Clone() : null;
                    setGeometry = g => path.Data = g;
                }
            }

            // A null original means the source is neither a shape with geometry nor a path with
            // data. Each descendant Path with data is then sketched on its own and gets its own
            // dictionary entry.
            if (originalGeometry == null)
            {
                source.ChildrenOfType<Path>().Where(p => p.Data != null).ForEach(p => Sketch(p));
            }
            else
            {
                // A preset SketchGeometry takes priority. Otherwise one is generated from the
                // cloned original, converted to a PathGeometry.
                if (sketchGeometry == null)
                {
                    var sketchEffect = new SketchEffect(originalGeometry.AsPathGeometry());
                    sketchGeometry = sketchEffect.Sketch();
                }

                sketchGeometry.Freeze();
                if (shape != null)
                {
                    // The handler is detached while the sketched geometry is assigned, so the
                    // assignment cannot re-enter ShapeGeometryChanged and be taken as a new
                    // original. It is reattached once the original is stored.
                    shape.GeometryChanged -= ShapeGeometryChanged;
                }
                setGeometry(sketchGeometry);

                originalGeometries[source] = originalGeometry;
                if (shape != null)
                {
                    shape.GeometryChanged += ShapeGeometryChanged;
                }
            }
        }

        /// <summary>
        /// Restores from the dictionary when the source itself has an entry. Otherwise it walks the
        /// descendant Paths, matching how Sketch stored them.
        /// </summary>
        internal static void Unsketch(FrameworkElement source)
        {
            RadDiagramShape shape = source as RadDiagramShape;
            bool handled = false;
            if (shape != null)
            {
                // Detached on every unsketch, so restoring the original does not sketch it again.
                shape.GeometryChanged -= ShapeGeometryChanged;
                if (originalGeometries.ContainsKey(shape))
                {
                    shape.Geometry = originalGeometries[shape];
                    originalGeometries.Remove(shape);
                    handled = true;
                }
            }
            else
            {
                Path path = source as Path;
                if (path != null)
                {
                    if (originalGeometries.ContainsKey(path))
                    {
                        path.Data = originalGeometries[path];
                        originalGeometries.Remove(path);
                        handled = true;
                    }
                }
            }

            if (!handled)
            {
                source.ChildrenOfType<Path>().Where(p => p.Data != null).ForEach(p => Unsketch(p));
            }
        }

        /// <summary>
        /// One-shot handler: it removes itself, then sketches only if IsSketchy is still true,
        /// since the property may have been cleared before the element got a size.
        /// </summary>
        private static void ElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source != null)
            {
                source.SizeChanged -= ElementSizeChanged;
                if (SketchGeometryEffect.GetIsSketchy(source))
                {
                    SketchGeometryEffect.Sketch(source);
                }
            }
        }

        /// <summary>
        /// Fires when a sketched shape gets a new geometry from outside. If the shape has a preset
        /// SketchGeometry, Sketch applies that preset again rather than one generated from the new
        /// geometry.
        /// </summary>
        private static void ShapeGeometryChanged(object sender, PropertyEventArgs<Geometry> e)
        {
            var shape = sender as RadDiagramShape;
            bool isSketchy = SketchGeometryEffect.GetIsSketchy(shape);
            if (isSketchy)
            {
                // Dropping the stale original first means the new geometry is the one stored
                // and sketched.
                originalGeometries.Remove(shape);
                Sketch(shape);
            }
        }

        private static void OnIsSketchyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var source = d as FrameworkElement;
            if (source != null)
            {
                bool newValue = (bool)args.NewValue;
                // Detaching first keeps at most one deferred size handler attached when IsSketchy
                // toggles before layout. It also drops a pending handler when IsSketchy turns
                // false.
                source.SizeChanged -= ElementSizeChanged;
                if (newValue)
                {
                    // An element with zero width or height, such as one not yet laid out, defers
                    // sketching to its first SizeChanged.
                    if (source.ActualWidth > 0 && source.ActualHeight > 0)
                    {
                        SketchGeometryEffect.Sketch(source);
                    }
                    else
                    {
                        source.SizeChanged += ElementSizeChanged;
                    }
                }
                else
                {
                    SketchGeometryEffect.Unsketch(source);
                }
            }
        }
    }
}
