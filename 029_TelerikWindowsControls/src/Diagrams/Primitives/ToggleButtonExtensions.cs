using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// Extension methods for the <see cref="RadToggleButton"/> class.
    /// </summary>
    public static class ToggleButtonExtensions
    {
        /// <summary>
        /// Identifies the <see cref="CheckedContentProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckedContentProperty = DependencyProperty.RegisterAttached(
            "CheckedContent",
            typeof(object),
            typeof(ToggleButtonExtensions),
            new PropertyMetadata(OnCheckedContentChanged));

        /// <summary>
        /// Identifies the <see cref="UncheckedContentProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UncheckedContentProperty = DependencyProperty.RegisterAttached(
            "UncheckedContent",
            typeof(object),
            typeof(ToggleButtonExtensions),
            new PropertyMetadata(OnUncheckedContentChanged));

        /// <summary>
        /// Gets a value of the CheckedContent attached property
        /// </summary>
        /// <param name="obj">a <see cref="DependencyObject"/> passed value</param>
        /// <returns>Content of the control to be displayed when the value of IsChecked is true.</returns>
        public static object GetCheckedContent(DependencyObject obj)
        {
            return obj.GetValue(CheckedContentProperty);
        }

        /// <summary>
        /// Sets a value of the CheckedContent attached property
        /// </summary>
        /// <param name="obj">a <see cref="DependencyObject"/></param>
        /// <param name="value">an object to set</param>
        public static void SetCheckedContent(DependencyObject obj, object value)
        {
            obj.SetValue(CheckedContentProperty, value);
        }

        /// <summary>
        /// Gets a value of the UncheckedContent attached property.
        /// </summary>
        /// <param name="obj">A <see cref="DependencyObject"/> passed value.</param>
        /// <returns>Content of the control to be displayed when the value of IsChecked is false.</returns>
        public static object GetUncheckedContent(DependencyObject obj)
        {
            return obj.GetValue(UncheckedContentProperty);
        }

        /// <summary>
        /// Sets a value of the UncheckedContent attached property.
        /// </summary>
        /// <param name="obj">A <see cref="DependencyObject"/>.</param>
        /// <param name="value">An object to set.</param>
        public static void SetUncheckedContent(DependencyObject obj, object value)
        {
            obj.SetValue(UncheckedContentProperty, value);
        }

        /// <summary>
        /// Unchecked is wired only while UncheckedContent is non-null; clearing it detaches the
        /// handler, so the button keeps whatever content was last set when it becomes unchecked.
        /// </summary>
        private static void OnUncheckedContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as RadToggleButton;

            if (button != null)
            {
                if (e.NewValue != null)
                {
                    // Handlers are attached on each non-null change, so replacing one non-null
                    // value with another adds the same handler again and it then runs more than
                    // once per toggle.
                    button.Unchecked += ToggleButton_Checked;
                }
                else
                {
                    button.Unchecked -= ToggleButton_Checked;
                }

                // Applied right away so the content matches the current state without waiting for
                // a toggle.
                UpdateContent(button);
            }
        }

        private static void OnCheckedContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as RadToggleButton;

            if (button != null)
            {
                if (e.NewValue != null)
                {
                    // Same rule as for Unchecked: Checked is subscribed only while CheckedContent
                    // is non-null.
                    button.Checked += ToggleButton_Checked;
                }
                else
                {
                    button.Checked -= ToggleButton_Checked;
                }

                UpdateContent(button);
            }
        }

        /// <summary>
        /// Shared by both Checked and Unchecked; it reads IsChecked rather than the event to decide
        /// which content to show.
        /// </summary>
        static void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadToggleButton;
            if (button != null)
            {
                UpdateContent(button);
            }
        }

        private static void UpdateContent(RadToggleButton toggle)
        {
            // A null (indeterminate) IsChecked counts as unchecked, so UncheckedContent is shown.
            toggle.Content = toggle.IsChecked.GetValueOrDefault() ? GetCheckedContent(toggle) : GetUncheckedContent(toggle);
        }
    }
}
