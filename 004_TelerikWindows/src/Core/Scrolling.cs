/*
 * Declares the parts of drag auto-scrolling: the scrolling direction, the sizes and offsets a drop
 * target exposes, the scroll calls it accepts, and the settings a ScrollingHelper reads. Attached
 * properties switch the behavior on. Setting IsEnabled on an element that is at once a
 * FrameworkElement, an IScrollingServiceCore and an IScrollingInfo creates one ScrollingHelper for
 * that element. The helper is kept in a private attached property, and its UpdateDropEvents is
 * called with the element. The helper reads its settings through a wrapper over the attached
 * properties, so later changes to padding, step or step time need no rebuild. ISupportsResize is
 * also declared here, for elements a ResizeControl resizes.
 */
using System;
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The direction in which a drag near an edge scrolls.
    /// </summary>
    public enum ScrollingDirection
    {
        None,
        Left,
        Up,
        Right,
        Down
    }

    /// <summary>
    /// Sizes and offsets of a scrollable drop target.
    /// </summary>
    public interface IScrollingInfo
    {
        double ExtentWidth { get; }

        double ExtentHeight { get; }

        double ViewportWidth { get; }

        double ViewportHeight { get; }

        double HorizontalOffset { get; }

        double VerticalOffset { get; }

        Point TransformFromDropTargetToViewPort(Point positionInDropTarget);
    }

    /// <summary>
    /// Scrolls a drop target.
    /// </summary>
    public interface IScrollingServiceCore
    {
        void ScrollHorizontal(double offsetX);

        void ScrollVertical(double offsetY);
    }

    /// <summary>
    /// Auto-scroll settings read by the <see cref="ScrollingHelper"/>.
    /// </summary>
    internal interface IScrollingSettingsCore
    {
        bool IsEnabled { get; }

        Thickness ScrollAreaPadding { get; }

        double ScrollStep { get; }

        TimeSpan ScrollStepTime { get; }
    }

    /// <summary>
    /// Attached auto-scroll settings. Enabling it on an element that scrolls itself
    /// (<see cref="IScrollingServiceCore"/> and <see cref="IScrollingInfo"/>) scrolls it while a drag stays near its edges.
    /// </summary>
    public static class ScrollingSettingsBehavior
    {
        /// <summary>
        /// Only this property has a change callback. The other three are read when needed, so
        /// changing them never calls OnSettingChanged.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ScrollingSettingsBehavior), new PropertyMetadata(false, OnSettingChanged));

        /// <summary>
        /// Defaults: padding of 20 on every side, a step of 20 and a step time of 50 milliseconds.
        /// </summary>
        public static readonly DependencyProperty ScrollAreaPaddingProperty =
            DependencyProperty.RegisterAttached("ScrollAreaPadding", typeof(Thickness), typeof(ScrollingSettingsBehavior), new PropertyMetadata(new Thickness(20)));

        public static readonly DependencyProperty ScrollStepProperty =
            DependencyProperty.RegisterAttached("ScrollStep", typeof(double), typeof(ScrollingSettingsBehavior), new PropertyMetadata(20d));

        public static readonly DependencyProperty ScrollStepTimeProperty =
            DependencyProperty.RegisterAttached("ScrollStepTime", typeof(TimeSpan), typeof(ScrollingSettingsBehavior), new PropertyMetadata(TimeSpan.FromMilliseconds(50)));

        /// <summary>
        /// A private cache of the helper on each element, so repeated changes of IsEnabled reuse
        /// one helper instead of making a new one each time.
        /// </summary>
        private static readonly DependencyProperty HelperProperty =
            DependencyProperty.RegisterAttached("Helper", typeof(ScrollingHelper), typeof(ScrollingSettingsBehavior), new PropertyMetadata(null));

        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }

        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        public static Thickness GetScrollAreaPadding(DependencyObject obj) { return (Thickness)obj.GetValue(ScrollAreaPaddingProperty); }

        public static void SetScrollAreaPadding(DependencyObject obj, Thickness value) { obj.SetValue(ScrollAreaPaddingProperty, value); }

        public static double GetScrollStep(DependencyObject obj) { return (double)obj.GetValue(ScrollStepProperty); }

        public static void SetScrollStep(DependencyObject obj, double value) { obj.SetValue(ScrollStepProperty, value); }

        public static TimeSpan GetScrollStepTime(DependencyObject obj) { return (TimeSpan)obj.GetValue(ScrollStepTimeProperty); }

        public static void SetScrollStepTime(DependencyObject obj, TimeSpan value) { obj.SetValue(ScrollStepTimeProperty, value); }

        /// <summary>
        /// Runs on every change of IsEnabled, to true and to false alike. Elements missing any of
        /// the three types are skipped without error. Example: setting IsEnabled true and then
        /// false on a matching element creates the helper on the first call, and UpdateDropEvents
        /// runs on both calls, so the helper itself must tell the states apart.
        /// </summary>
        private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            var service = d as IScrollingServiceCore;
            var info = d as IScrollingInfo;
            if (element == null || service == null || info == null)
            {
                return;
            }

            var helper = (ScrollingHelper)d.GetValue(HelperProperty);
            if (helper == null)
            {
                helper = new ScrollingHelper(service, info, new Settings(d));
                d.SetValue(HelperProperty, helper);
            }

            helper.UpdateDropEvents(element);
        }

        /// <summary>
        /// Each getter reads the attached property anew, so the helper always sees the element's
        /// current values.
        /// </summary>
        private sealed class Settings : IScrollingSettingsCore
        {
            private readonly DependencyObject owner;

            public Settings(DependencyObject owner)
            {
                this.owner = owner;
            }

            public bool IsEnabled { get { return GetIsEnabled(this.owner); } }

            public Thickness ScrollAreaPadding { get { return GetScrollAreaPadding(this.owner); } }

            public double ScrollStep { get { return GetScrollStep(this.owner); } }

            public TimeSpan ScrollStepTime { get { return GetScrollStepTime(this.owner); } }
        }
    }

    /// <summary>
    /// An element that a <see cref="ResizeControl"/> resizes.
    /// </summary>
    public interface ISupportsResize
    {
        Tuple<double, double> GetAllowedChange(ResizeControl resizer);

        double Resize(ResizeControl resizer, double change);
    }
}
