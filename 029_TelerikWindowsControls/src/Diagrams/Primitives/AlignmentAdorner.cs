namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents the <see cref="Adorner"/> that displays and manages the alignment logics.
    /// </summary>
    [TemplatePart(Name = PartRootPanel, Type = typeof(Panel))]
    public class AlignmentAdorner : DiagramAdornerBase, IThemable
    {
        #region Fields

        /// <summary>
        /// Defines the name of the RootPanel template part.
        /// </summary>
        private const string PartRootPanel = "RootPanel";

        /// <summary>
        /// Identifies the HorizontalLineStroke backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty HorizontalLineStrokeProperty = DependencyPropertyExtensions.RegisterAttached("HorizontalLineStroke", typeof(Brush), typeof(AlignmentAdorner), new PropertyMetadata((object)ColorUtilities.ParseToBrush("#B2E51E25")));

        /// <summary>
        /// Identifies the VerticalLineStroke backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty VerticalLineStrokeProperty = DependencyPropertyExtensions.RegisterAttached("VerticalLineStroke", typeof(Brush), typeof(AlignmentAdorner), new PropertyMetadata((object)ColorUtilities.ParseToBrush("#B2E51E25")));

        /// <summary>
        /// Identifies the HorizontalLineStrokeThickness backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty HorizontalLineStrokeThicknessProperty = DependencyPropertyExtensions.RegisterAttached("HorizontalLineStrokeThickness", typeof(double), typeof(AlignmentAdorner), new PropertyMetadata((object)1d));

        /// <summary>
        /// Identifies the VerticalLineStrokeThickness backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty VerticalLineStrokeThicknessProperty = DependencyPropertyExtensions.RegisterAttached("VerticalLineStrokeThickness", typeof(double), typeof(AlignmentAdorner), new PropertyMetadata((object)1d));

        /// <summary>
        /// Identifies the HorizontalLineStrokeDashArray backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty HorizontalLineStrokeDashArrayProperty = DependencyPropertyExtensions.RegisterAttached("HorizontalLineStrokeDashArray", typeof(DoubleCollection), typeof(AlignmentAdorner), new PropertyMetadata((object)new DoubleCollection() { 3, 3 }));

        /// <summary>
        /// Identifies the VerticalLineStrokeDashArray backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty VerticalLineStrokeDashArrayProperty = DependencyPropertyExtensions.RegisterAttached("VerticalLineStrokeDashArray", typeof(DoubleCollection), typeof(AlignmentAdorner), new PropertyMetadata((object)new DoubleCollection() { 3, 3 }));

        /// <summary>
        /// Represents the all instantiated but not active child lines
        /// </summary>
        private LineContainerGenerator lineContainerGenerator;

        #endregion

        /// <summary>
        /// Initializes static members of the <see cref="AlignmentAdorner"/> class.
        /// </summary>
        /// <remarks>The static constructor invokes the registration process.</remarks>
        static AlignmentAdorner()
        {
            // Makes the default style lookup use this type, so the theme template supplying the
            // RootPanel part is found.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlignmentAdorner), new FrameworkPropertyMetadata(typeof(AlignmentAdorner)));
        }

        #region Properties

        /// <summary>
        /// Gets the current HorizontalLineStroke on the owner DiagramControl.
        /// </summary>
        private Brush HorizontalLineStroke
        {
            // Returns null while the adorner has no owner diagram; lines then get no stroke.
            get
            {
                Brush brush = null;
                if (this.Diagram != null)
                {
                    brush = GetHorizontalLineStroke(this.Diagram);
                }

                return brush;
            }
        }

        /// <summary>
        /// Gets the current VerticalLineStroke on the owner DiagramControl.
        /// </summary>
        private Brush VerticalLineStroke
        {
            get
            {
                Brush brush = null;
                if (this.Diagram != null)
                {
                    brush = GetVerticalLineStroke(this.Diagram);
                }

                return brush;
            }
        }

        /// <summary>
        /// Gets the current HorizontalLineStrokeThickness on the owner DiagramControl.
        /// </summary>
        private double HorizontalLineStrokeThikness
        {
            // Returns 0 while there is no owner diagram. Zero is even, so no half-pixel shift is
            // applied in DrawAligningLines.
            get
            {
                double thickness = 0;
                if (this.Diagram != null)
                {
                    thickness = GetHorizontalLineStrokeThickness(this.Diagram);
                }

                return thickness;
            }
        }

        /// <summary>
        /// Gets the current VerticalLineStrokeThickness on the owner DiagramControl.
        /// </summary>
        private double VerticalLineStrokeThikness
        {
            get
            {
                double thickness = 0;
                if (this.Diagram != null)
                {
                    thickness = GetVerticalLineStrokeThickness(this.Diagram);
                }

                return thickness;
            }
        }

        /// <summary>
        /// Gets the current HorizontalLineStrokeDashArray on the owner DiagramControl.
        /// </summary>
        private DoubleCollection HorizontalLineStrokeDashArray
        {
            get
            {
                // Returns an empty collection while there is no owner diagram, so the Clone call
                // in DrawAligningLines still has an object to work on.
                DoubleCollection dashArray = new DoubleCollection();
                if (this.Diagram != null)
                {
                    dashArray = GetHorizontalLineStrokeDashArray(this.Diagram);
                }

                return dashArray;
            }
        }

        /// <summary>
        /// Gets the current VerticalLineStrokeDashArray on the owner DiagramControl.
        /// </summary>
        private DoubleCollection VerticalLineStrokeDashArray
        {
            get
            {
                DoubleCollection dashArray = new DoubleCollection();
                if (this.Diagram != null)
                {
                    dashArray = GetVerticalLineStrokeDashArray(this.Diagram);
                }

                return dashArray;
            }
        }

        /// <summary>
        /// Gets or sets the RootPanel template part.
        /// </summary>
        private Panel RootPanel { get; set; }

        #endregion

        #region Attached properties

        /// <summary>
        /// Gets the value of the attached <see cref="HorizontalLineStrokeProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static Brush GetHorizontalLineStroke(DependencyObject obj)
        {
            return obj.GetValue(HorizontalLineStrokeProperty) as Brush;
        }

        /// <summary>
        /// Sets the value of the attached <see cref="HorizontalLineStrokeProperty"/> on a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetHorizontalLineStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(HorizontalLineStrokeProperty, value);
        }

        /// <summary>
        /// Gets the value of the attached <see cref="VerticalLineStrokeProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static Brush GetVerticalLineStroke(DependencyObject obj)
        {
            return obj.GetValue(VerticalLineStrokeProperty) as Brush;
        }

        /// <summary>
        /// Sets the value of the attached <see cref="VerticalLineStrokeProperty"/> on a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetVerticalLineStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(VerticalLineStrokeProperty, value);
        }

        /// <summary>
        /// Gets the value of the attached <see cref="HorizontalLineStrokeThicknessProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static double GetHorizontalLineStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalLineStrokeThicknessProperty);
        }

        /// <summary>
        /// Sets the value of the attached <see cref="HorizontalLineStrokeThicknessProperty"/> on a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetHorizontalLineStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalLineStrokeThicknessProperty, value);
        }

        /// <summary>
        /// Gets the value of the attached <see cref="VerticalLineStrokeThicknessProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static double GetVerticalLineStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalLineStrokeThicknessProperty);
        }

        /// <summary>
        /// Sets the value of the attached <see cref="VerticalLineStrokeThicknessProperty"/> on a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetVerticalLineStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalLineStrokeThicknessProperty, value);
        }

        /// <summary>
        /// Gets the value of the attached <see cref="HorizontalLineStrokeDashArrayProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static DoubleCollection GetHorizontalLineStrokeDashArray(DependencyObject obj)
        {
            return obj.GetValue(HorizontalLineStrokeDashArrayProperty) as DoubleCollection;
        }

        /// <summary>
        /// Sets the value of the attached <see cref="HorizontalLineStrokeDashArrayProperty"/> on a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetHorizontalLineStrokeDashArray(DependencyObject obj, DoubleCollection value)
        {
            obj.SetValue(HorizontalLineStrokeDashArrayProperty, value);
        }

        /// <summary>
        ///  Gets the value of the attached <see cref="VerticalLineStrokeDashArrayProperty"/> for a given dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static DoubleCollection GetVerticalLineStrokeDashArray(DependencyObject obj)
        {
            return obj.GetValue(VerticalLineStrokeDashArrayProperty) as DoubleCollection;
        }

        /// <summary>
        /// Sets the value of the attached <see cref="VerticalLineStrokeDashArrayProperty"/> on a given dependency object.  
        /// </summary>
        /// <param name="obj">The dependency object from where to retrieve the property's value from.</param>
        /// <param name="value">The value to be set to the attached property.</param> 
        /// <remarks>The method is typically invoked by the framework at design-time by the property grid.</remarks>
        public static void SetVerticalLineStrokeDashArray(DependencyObject obj, DoubleCollection value)
        {
            obj.SetValue(VerticalLineStrokeDashArrayProperty, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The line generator is only created when the template supplies a Panel named
            // RootPanel. Without it, DrawAligningLines does nothing.
            this.RootPanel = this.GetTemplateChild(PartRootPanel) as Panel;
            if (this.RootPanel != null && this.RootPanel.Children != null)
            {
                this.lineContainerGenerator = new LineContainerGenerator(this.RootPanel.Children);
            }
        }

        /// <summary>
        /// Provides the behavior for the alignment adorner.
        /// </summary>
        /// <param name="logicalLines">The logical aligning lines.</param>
        public void DrawAligningLines(IEnumerable<Rect> logicalLines)
        {
            if (this.lineContainerGenerator != null)
            {
                // A null argument is treated as no lines, so Finish still hides or removes the
                // lines drawn on the previous call.
                logicalLines = logicalLines ?? new List<Rect>();

                // The style values are read once per call, not once per line, because each read
                // goes through the owner diagram's attached properties.
                Brush horizontalLineStroke = this.HorizontalLineStroke;
                double horizontalLineStrokeThickness = this.HorizontalLineStrokeThikness;
                DoubleCollection horizontalLineStrokeDashArray = this.HorizontalLineStrokeDashArray;

                Brush verticalLineStroke = this.VerticalLineStroke;
                double verticalLineStrokeThickness = this.VerticalLineStrokeThikness;
                DoubleCollection verticalLineStrokeDashArray = this.VerticalLineStrokeDashArray;

                // The order matters. Stat must come before GetContainer, and Finish must come
                // last, so that unused lines are hidden and the generator returns to its inactive
                // state.
                this.lineContainerGenerator.Stat();
                // Records this call's line count. Finish later uses the largest recent count to
                // decide how many cached lines to keep.
                this.lineContainerGenerator.UpdateStatistics(logicalLines.Count());
                foreach (Rect logicalLine in logicalLines)
                {
                    var line = this.lineContainerGenerator.GetContainer();
                    // A reused child that is not a Line comes back as null. It is skipped, but its
                    // slot is still used up.
                    if (line != null)
                    {
                        double adjustForAlignment = 0;
                        // A rectangle narrower in height than in width is drawn as a horizontal
                        // line. Equal sizes, including a single point, take the vertical style.
                        if (Math.Abs(logicalLine.Top - logicalLine.Bottom) < Math.Abs(logicalLine.Left - logicalLine.Right))
                        {
                            line.Stroke = horizontalLineStroke;
                            line.StrokeThickness = horizontalLineStrokeThickness;
                            // Each line gets its own copy of the dash array, so the collection
                            // held by the diagram is not shared among many lines.
                            line.StrokeDashArray = horizontalLineStrokeDashArray.Clone();
                            // An odd thickness is shifted by half a pixel so the stroke covers
                            // whole pixels. For example, thickness 1 and Left 10.4 give X1 = 10 -
                            // 0.5 = 9.5, and the stroke fills pixels 9 to 10. An even thickness
                            // such as 2 gets no shift.
                            adjustForAlignment = horizontalLineStrokeThickness % 2 == 0 ? 0 : 0.5;
                        }
                        else
                        {
                            line.Stroke = verticalLineStroke;
                            line.StrokeThickness = verticalLineStrokeThickness;
                            line.StrokeDashArray = verticalLineStrokeDashArray.Clone();
                            adjustForAlignment = verticalLineStrokeThickness % 2 == 0 ? 0 : 0.5;
                        }

                        // Rounding before the shift keeps every end point on the same pixel grid
                        // as the line's thickness.
                        line.X1 = Math.Round(logicalLine.Left) - adjustForAlignment;
                        line.Y1 = Math.Round(logicalLine.Top) - adjustForAlignment;
                        line.X2 = Math.Round(logicalLine.Right) - adjustForAlignment;
                        line.Y2 = Math.Round(logicalLine.Bottom) - adjustForAlignment;
                    }
                }

                this.lineContainerGenerator.Finish();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The arguments of the event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(AlignmentAdorner));
        }
        #endregion

        /// <summary>
        /// Defines the lines generator responsible for proper allocating a big number of the <see cref="Line"/> elements and reusing the previously instantiated ones
        /// </summary>
        private class LineContainerGenerator
        {
            /// <summary>
            /// The logical elements container containing a batch of <see cref="Line"/> controls. The part is declared outside and given to the Generator object.
            /// </summary>
            private readonly UIElementCollection visualChildren;

            /// <summary>
            /// Each lines container view will measure itself according to positions of all the vertices of interest and will post its count. 
            /// This count allows the generator to decide what number of <see cref="Line"/> objects instantiate and then when it's no more needed should remove.
            /// </summary>
            private readonly CyclicIntegerArray childrenCacheStatistics = new CyclicIntegerArray(5);

            /// <summary>
            /// The index of the next child to be handed out. 
            /// A negative value means the generator is not active; it is set to zero by the Stat method and back to -1 by the Finish method.
            /// </summary>
            private int nextChildIndex = -1;

            /// <summary>
            /// Initializes a new instance of the <see cref="LineContainerGenerator" /> class. 
            /// The constructor that refernces the lines containter.
            /// </summary>
            /// <param name="visualChildren">The lines container part.</param>
            internal LineContainerGenerator(UIElementCollection visualChildren)
            {
                // Throws if the collection is null, so every other member can use visualChildren
                // without a null check.
                this.visualChildren = visualChildren;
                if (this.visualChildren == null)
                {
                    throw new ArgumentException("Constructor parameter must be not null.");
                }
            }

            /// <summary>
            /// Sets the generator into an active state.
            /// </summary>
            internal void Stat()
            {
                this.nextChildIndex = 0;
            }

            /// <summary>
            /// Gets a <see cref="Line" /> element and adds it if it does not exists.
            /// </summary>
            /// <returns>Returns the created element.</returns>
            internal Line GetContainer()
            {
                // Returns null outside a Stat/Finish pair, so no lines are handed out while the
                // generator is inactive.
                if (this.nextChildIndex < 0)
                {
                    return null;
                }

                Line line = null;
                if (this.nextChildIndex < this.visualChildren.Count)
                {
                    UIElement child = this.visualChildren[this.nextChildIndex];
                    // Children left over from an earlier call may have been collapsed by Finish,
                    // so they are made visible again before reuse.
                    child.Visibility = Visibility.Visible;

                    line = child as Line;
                }
                else
                {
                    // New lines are only added once every existing child is in use, so the
                    // collection grows one line at a time.
                    line = new Line();
                    this.visualChildren.Add(line);
                }

                this.nextChildIndex++;
                return line;
            }

            /// <summary>
            /// Completes the container item.
            /// </summary>
            internal void Finish()
            {
                if (this.nextChildIndex < 0)
                {
                    return;
                }

                // Trimming is based on the largest line count recorded recently, so the cache does
                // not shrink and regrow when the count changes from one call to the next.
                int max = (int)Math.Round(this.childrenCacheStatistics.Max());
                // Trims only when this call used no more than that maximum. For example, with 3
                // used, a maximum of 5 and 8 children, the children at indices 5 to 7 are removed
                // and those at 3 and 4 are then collapsed.
                if (this.nextChildIndex <= max && max < this.visualChildren.Count)
                {
                    this.visualChildren.RemoveRange(max, this.visualChildren.Count - max);
                }

                // Children kept but not used in this call are collapsed rather than removed, so
                // the next call can reuse them.
                for (int i = this.nextChildIndex; i < this.visualChildren.Count; i++)
                {
                    UIElement child = this.visualChildren[i];
                    child.Visibility = Visibility.Collapsed;       
                }

                this.nextChildIndex = -1;
            }

            /// <summary>
            ///  Accepts the number of items currently being used from the lines container.
            /// </summary>
            /// <param name="itemsCount">The number of the used items.</param>
            internal void UpdateStatistics(int itemsCount)
            {
                this.childrenCacheStatistics.Add(itemsCount);
            }
        }

        /// <summary>
        /// Represents a collection of integers by a cyclcic array of a static length.
        /// </summary>
        private class CyclicIntegerArray
        {
            /// <summary>
            /// The main array that contains the buckets of numbers.
            /// </summary>
            private readonly int[] buckets;

            /// <summary>
            /// Zero based index indicating the bucket where the next value will be added.
            /// </summary>
            private int currentIndex;

            /// <summary>
            /// Initializes a new instance of the <see cref="CyclicIntegerArray" /> class.
            /// </summary>
            /// <param name="size">The size of this collection.</param>
            internal CyclicIntegerArray(int size)
            {
                this.buckets = new int[size];
            }

            /// <summary>
            /// Adds the specified int value to the collection.
            /// </summary>
            /// <param name="value">The value.</param>
            internal void Add(int value)
            {
                if (this.currentIndex > 0 && this.currentIndex < this.buckets.Length)
                {
                    this.buckets[this.currentIndex] = value;
                }

                this.currentIndex++;
                // The wrap-around keeps the index within 0 to Length - 1, so new values replace
                // the oldest slots.
                this.currentIndex %= this.buckets.Length;
            }

            /// <summary>
            /// Finds the maximum value in all the buckets. 
            /// </summary>
            /// <returns> The maximum value.</returns>
            internal double Max()
            {
                // The maximum is taken over all slots, including any that still hold their initial
                // value of zero.
                int value = this.buckets.Max();
                return value;
            }
        }
    }
}
