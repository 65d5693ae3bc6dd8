using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Helpers that let a caller either bind, set or reset an annotation property in one call, so
    /// an unset option never leaves a stale value behind.
    /// </summary>
    internal static class TimelineAnnotationExtensions
    {
        /// <summary>
        /// An empty or null path clears the property back to its default instead of creating a
        /// binding with no path.
        /// </summary>
        public static void SetAnnotationBinding(this TimelineAnnotation annotation, DependencyProperty property, string path)
        {
            if (!string.IsNullOrEmpty(path))
                annotation.SetBinding(property, new Binding(path));
            else
                annotation.ClearValue(property);
        }

        /// <summary>
        /// A null value clears the property rather than storing null, so the style or default value
        /// takes effect again.
        /// </summary>
        public static void SetAnnotationProperty(this TimelineAnnotation annotation, DependencyProperty property, object value)
        {
            if (value != null)
                annotation.SetValue(property, value);
            else
                annotation.ClearValue(property);
        }
    }
    /// <summary>
    /// Represents a custom timeline annotation.
    /// </summary>
    public class TimelineAnnotation : Control
    {
        /// <summary>
        /// Gets the start date of this timeline annotation.
        /// </summary>
        /// <value>The start date.</value>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(TimelineAnnotation), new PropertyMetadata(StartDatePropertyChanged));

        /// <summary>
        /// Gets the duration of this timeline annotation.
        /// </summary>
        /// <value>The duration.</value>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(TimelineAnnotation), new PropertyMetadata(DurationPropertyChanged));

        /// <summary>
        /// Gets the content that should be displayed by this timeline annotation.
        /// </summary>
        /// <value>The content.</value>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(TimelineAnnotation), new PropertyMetadata(null));

        /// <summary>
        /// Gets the content template for this timeline annotation.
        /// </summary>
        /// <value>The content template.</value>
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(TimelineAnnotation), new PropertyMetadata(null));

        /// <summary>
        /// Cached on first use by the Timeline property; stays null until a RadTimeline ancestor is
        /// found.
        /// </summary>
        private RadTimeline timeline;

        static TimelineAnnotation()
        {
            // Points the default style lookup at this type so the theme template for
            // TimelineAnnotation is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineAnnotation), new FrameworkPropertyMetadata(typeof(TimelineAnnotation)));
        }

        public TimelineAnnotation()
        {
        }

        /// <summary>
        /// Gets or sets a DateTime object that identifies the position of the TimelineAnnotation on the timeline.
        /// </summary>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        [Description("Gets or sets a DateTime object that identifies the position of the TimelineAnnotation on the timeline.")]
        public DateTime StartDate
        {
            get
            {
                return (DateTime)GetValue(StartDateProperty);
            }
            set
            {
                SetValue(StartDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a TimeSpan object that identifies the span of the TimelineAnnotation on the timeline.
        /// </summary>
        [Description("Gets or sets a TimeSpan object that identifies the span of the TimelineAnnotation on the timeline.")]
        public TimeSpan Duration
        {
            get
            {
                return (TimeSpan)GetValue(DurationProperty);
            }
            set
            {
                SetValue(DurationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the content of the TimelineAnnotation.
        /// </summary>
        [Description("Gets or sets the content of the TimelineAnnotation.")]
        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display the Content the TimelineAnnotation.
        /// </summary>
        [Description("Gets or sets the DataTemplate used to display the Content the TimelineAnnotation.")]
        public DataTemplate ContentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ContentTemplateProperty);
            }
            set
            {
                SetValue(ContentTemplateProperty, value);
            }
        }

        /// <summary>
        /// Looks up the parent RadTimeline lazily. A failed lookup is not cached, so the search is
        /// retried on every access until the annotation sits inside a timeline.
        /// </summary>
        private RadTimeline Timeline
        {
            get
            {
                if (this.timeline == null)
                    this.timeline = this.GetParent<RadTimeline>();

                return this.timeline;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Registers the default style key with StyleManager as well, so themed styles resolve
            // for this type too.
            StyleManager.SetDefaultStyleKey(this, typeof(TimelineAnnotation));
        }

        /// <summary>
        /// A new start date moves the annotation, so the annotations panel must measure again to
        /// reposition it.
        /// </summary>
        private static void StartDatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var annotation = sender as TimelineAnnotation;
            annotation.InvalidatePanelMeasure();
        }

        /// <summary>
        /// A new duration changes the annotation's span, so the annotations panel must measure
        /// again.
        /// </summary>
        private static void DurationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var annotation = sender as TimelineAnnotation;
            annotation.InvalidatePanelMeasure();
        }

        /// <summary>
        /// Does nothing while the annotation has no parent timeline or the timeline has no
        /// annotations panel yet; the later layout pass picks up the values.
        /// </summary>
        private void InvalidatePanelMeasure()
        {
            if (this.Timeline != null && this.Timeline.TimelineAnnotationsPanel != null)
            {
                this.Timeline.TimelineAnnotationsPanel.InvalidateMeasure();
            }
        }
    }
}
