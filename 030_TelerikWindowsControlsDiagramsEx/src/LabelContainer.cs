namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Represents all label ruler items.
    /// </summary>
    [TemplatePart(Name = PartRootElement, Type = typeof(FrameworkElement))]
    public class LabelContainer : Control, IRulerItemContainer
    {
        /// <summary>
        /// The template must contain a FrameworkElement with this name, otherwise placement flips
        /// are skipped.
        /// </summary>
        private const string PartRootElement = "RootElement";
        private readonly LabelContainerDataContextProxy dataContextProxy;

        private FrameworkElement rootElement;

        /// <summary>
        /// Initializes static members of the <see cref="LabelContainer"/> class.
        /// </summary>
        static LabelContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LabelContainer),
                new FrameworkPropertyMetadata(typeof(LabelContainer)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelContainer"/> class.
        /// </summary>
        public LabelContainer()
        {
            // The proxy becomes the DataContext, so the template binds to Value and recycling only
            // needs to swap the proxy's Data.
            this.dataContextProxy = new LabelContainerDataContextProxy();
            this.DataContext = this.dataContextProxy;
        }

        RulerScaleItem IRulerItemContainer.DataItem
        {
            get
            {
                return this.dataContextProxy.Data;
            }
            set
            {
                this.dataContextProxy.Data = value;
            }
        }

        #region overriden

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.rootElement = this.GetTemplateChild(PartRootElement) as FrameworkElement;
        }

        /// <summary>
        /// When implemented in a derived class, positions child elements and determines a size for a <see cref="P:System.Windows.FrameworkElement.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = base.ArrangeOverride(finalSize);

            // Placement is applied after the base arrange so the template root exists and the
            // current item's Placement is used.
            this.ApplyPlacement();

            return size;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // The default style key is also registered with StyleManager so theming can find this
            // control's style.
            StyleManager.SetDefaultStyleKey(this, typeof(LabelContainer));
        }

        #endregion

        #region private methods

        /// <summary>
        /// Helper method that applies correspoding placement.
        /// </summary>
        private void ApplyPlacement()
        {
            // Skipped when the template has no root part. DataItem must be set before arrange when
            // the part exists.
            if (this.rootElement != null)
            {
                var placementCopy = ((IRulerItemContainer)this).DataItem.Placement;

                if (placementCopy == Dock.Top)
                {
                    var group = new TransformGroup();
                    this.rootElement.RenderTransform = group;
                    this.rootElement.RenderTransformOrigin = new Point(0, 0);
                }
                else if (placementCopy == Dock.Left)
                {
                    // Mirrors X to cancel the panel's ScaleY -1 after its 90° rotation, so label
                    // text reads normally on a left ruler.
                    var group = new TransformGroup();
                    group.Children.Add(new ScaleTransform() { ScaleX = -1 });
                    this.rootElement.RenderTransform = group;
                    this.rootElement.RenderTransformOrigin = new Point(0.5, 0);
                }
                else if (placementCopy == Dock.Right)
                {
                    var group = new TransformGroup();
                    this.rootElement.RenderTransform = group;
                    this.rootElement.RenderTransformOrigin = new Point(0, 0);
                }
                else if (placementCopy == Dock.Bottom)
                {
                    // Mirrors Y to cancel the panel's vertical flip for bottom rulers, about the
                    // root's vertical centre.
                    var group = new TransformGroup();
                    group.Children.Add(new ScaleTransform() { ScaleY = -1 });
                    this.rootElement.RenderTransform = group;
                    this.rootElement.RenderTransformOrigin = new Point(0, 0.5);
                }
            }
        }

        /// <summary>
        /// A view-model proxy for the datacontext of the label container.
        /// </summary>
        public class LabelContainerDataContextProxy : ViewModelBase
        {
            private double value;
            private RulerScaleItem data;

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            public double Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    // PropertyChanged is raised only when the number actually changes.
                    if (this.value != value)
                    {
                        this.value = value;
                        this.OnPropertyChanged("Value");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the ruler data.
            /// </summary>
            internal RulerScaleItem Data
            {
                get
                {
                    return this.data;
                }
                set
                {
                    if (this.data != value)
                    {
                        this.data = value;
                    }
                    // Value is copied on every set, even when the same item is assigned again.
                    // Assigning null keeps the old Value.
                    if (this.data != null)
                    {
                        this.Value = this.data.Value;
                    }
                }
            }
        }
        #endregion
    }
}
