/*
 * Builds an element's tool tip from the Title, Description and Icon attached properties, and
 * rebuilds its content whenever any of them changes. A tool tip made here carries a private marker
 * object as its Tag. Later changes use that marker to update or remove this tool tip while leaving
 * any other tool tip on the element alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The screen tip of a ribbon element: a title, a description and an icon, shown together as
    /// the element's tool tip. A tool tip that the element already has of its own is left alone.
    /// </summary>
    public static class ScreenTip
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.RegisterAttached("Title", typeof(string), typeof(ScreenTip), new PropertyMetadata(null, OnScreenTipChanged));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(ScreenTip), new PropertyMetadata(null, OnScreenTipChanged));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(ImageSource), typeof(ScreenTip), new PropertyMetadata(null, OnScreenTipChanged));

        /// <summary>
        /// Compared by reference, so no tool tip created elsewhere can carry an equal tag.
        /// </summary>
        private static readonly object ScreenTipMark = new object();

        public static string GetTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(TitleProperty);
        }

        public static void SetTitle(DependencyObject obj, string value)
        {
            obj.SetValue(TitleProperty, value);
        }

        public static string GetDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DescriptionProperty);
        }

        public static void SetDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DescriptionProperty, value);
        }

        public static ImageSource GetIcon(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(IconProperty);
        }

        public static void SetIcon(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(IconProperty, value);
        }

        /// <summary>
        /// Runs on a change to any of the three properties and reads all three back, so the content
        /// reflects their current values together.
        /// </summary>
        private static void OnScreenTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            var title = GetTitle(element);
            var description = GetDescription(element);
            var icon = GetIcon(element);
            // A string or any other value that is not a ToolTip gives null here and is treated
            // below as a foreign tool tip.
            var tip = element.ToolTip as ToolTip;
            bool isScreenTip = tip != null && tip.Tag == ScreenTipMark;

            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description) && icon == null)
            {
                // With nothing left to show, the tool tip is removed only if it is the marked one.
                if (isScreenTip)
                {
                    element.ClearValue(FrameworkElement.ToolTipProperty);
                }

                return;
            }

            if (!isScreenTip)
            {
                // A foreign tool tip takes precedence: the values are kept but not shown. Nothing
                // re-runs when that tool tip is later removed until one of the three properties
                // changes again.
                if (element.ToolTip != null)
                {
                    return;
                }

                tip = new ToolTip { Tag = ScreenTipMark };
                element.ToolTip = tip;
            }

            // The content is rebuilt from scratch on each change. The 300 width cap makes a long
            // description wrap. With only a title set, the tool tip holds a horizontal panel
            // containing this stack with one bold line.
            var texts = new StackPanel { MaxWidth = 300 };
            if (!string.IsNullOrEmpty(title))
            {
                texts.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            }

            if (!string.IsNullOrEmpty(description))
            {
                texts.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap });
            }

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            if (icon != null)
            {
                content.Children.Add(new Image { Source = icon, Stretch = Stretch.None, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 6, 0) });
            }

            content.Children.Add(texts);
            tip.Content = content;
        }
    }
}
