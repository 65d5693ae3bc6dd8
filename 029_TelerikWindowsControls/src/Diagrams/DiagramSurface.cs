namespace Telerik.Windows.Controls.Diagrams
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents a canvas with enabled virtualization.
    /// </summary>
    public class DiagramSurface : Canvas
    {
        /// <summary>
        /// Identifies the <c cref="IsVirtualizingProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty IsVirtualizingProperty = DependencyPropertyExtensions.RegisterAttached(
            "IsVirtualizing",
            typeof(bool),
            typeof(DiagramSurface),
            new PropertyMetadata(false, OnIsVirtualizingPropertyChanged));

        /// <summary>
        /// Identifies the <c cref="ItemVisibilityProperty"/> depency property.
        /// </summary>
        public static readonly DependencyProperty ItemVisibilityProperty = DependencyPropertyExtensions.RegisterAttached(
            "ItemVisibility",
            typeof(ItemVisibility),
            typeof(DiagramSurface),
            new PropertyMetadata(ItemVisibility.Visible));

        /// <summary> Gets the value of IsVirtualizing. </summary>
        /// <param name="obj"> Object to set the value to. </param>
        /// <returns>IsVirtualizing value.</returns>
        public static bool GetIsVirtualizing(DependencyObject obj)
        {
            // The value is only read and stored here; reacting to it is left to
            // RadDiagram.OnIsVirtualizingChanged.
            return (bool)obj.GetValue(IsVirtualizingProperty);
        }

        /// <summary>
        /// Sets the value of IsVirtualizing.
        /// </summary>
        /// <param name="obj"> Object to set the value to. </param>
        /// <param name="value"> The IsVirtualizing value. </param>
        public static void SetIsVirtualizing(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVirtualizingProperty, value);
        }

        /// <summary> Gets the value of ItemVisibility. </summary>
        /// <param name="obj"> Object to set the value to. </param>
        /// <returns>ItemVisibility value.</returns>
        public static ItemVisibility GetItemVisibility(DependencyObject obj)
        {
            // ItemVisibility has no change callback, so setting it triggers nothing here; readers
            // must query it.
            return (ItemVisibility)obj.GetValue(ItemVisibilityProperty);
        }

        /// <summary>
        /// Sets the value of ItemVisibility.
        /// </summary>
        /// <param name="obj"> Object to set the value to. </param>
        /// <param name="value"> The ItemVisibility value. </param>
        public static void SetItemVisibility(DependencyObject obj, ItemVisibility value)
        {
            obj.SetValue(ItemVisibilityProperty, value);
        }

        /// <summary>
        /// Runs only when the effective value changes, starting from the default false.
        /// </summary>
        private static void OnIsVirtualizingPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only a RadDiagram reacts; setting IsVirtualizing on the surface itself or another
            // element just stores the value.
            var diagram = d as RadDiagram;
            if (diagram != null)
            {
                diagram.OnIsVirtualizingChanged();
            }
        }
    }
}
