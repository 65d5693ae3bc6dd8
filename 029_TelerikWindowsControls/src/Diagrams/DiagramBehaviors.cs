using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Provides attached DependencyProperties for text conttent behaviors in templates.
    /// </summary>
    public class DiagramBehaviors : DependencyObject
    {
        /// <summary>
        /// Identifies the <see cref="TextWrappingProperty"/> attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.RegisterAttached("TextWrapping", typeof(TextWrapping), typeof(DiagramBehaviors), new PropertyMetadata(OnTextWrappingPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="TextElementForegroundProperty"/> attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TextElementForegroundProperty =
            DependencyProperty.RegisterAttached("TextElementForeground", typeof(Brush), typeof(DiagramBehaviors), new PropertyMetadata(null, OnTextElementForegroundPropertyChanged));

        /// <summary>
        /// Gets the TextWrappingProperty.
        /// </summary>
        /// <returns>The value of TextWrappingProperty.</returns>
        public static TextWrapping GetTextWrapping(DependencyObject obj)
        {
            return (TextWrapping)obj.GetValue(TextWrappingProperty);
        }

        /// <summary>
        /// Sets the TextWrappingProperty.
        /// </summary>
        /// <param name="obj">The dependency object on which to set the property.</param>
        public static void SetTextWrapping(DependencyObject obj, TextWrapping value)
        {
            obj.SetValue(TextWrappingProperty, value);
        }

        /// <summary>
        /// Gets the TextElementForegroundProperty.
        /// </summary>
        /// <returns>The value of TextElementForegroundProperty.</returns>
        public static Brush GetTextElementForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(TextElementForegroundProperty);
        }

        /// <summary>
        /// Sets the TextElementForegroundProperty.
        /// </summary>
        /// <param name="obj">The dependency object on which to set the property.</param>
        public static void SetTextElementForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(TextElementForegroundProperty, value);
        }

        /// <summary>
        /// Should be called when value for TextElementForegroundProperty is changed.
        /// </summary>
        /// <param name="d">DependencyObject that owns the DependencyProperty.</param>
        /// <param name="args">PropertyChangedEventArgs detail data.</param>
        private static void OnTextElementForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Clearing the attached brush to null leaves the last applied foreground in place.
            if (args.NewValue != null)
            {
                FrameworkElement element = d as FrameworkElement;
                TextElement.SetForeground(element, GetTextElementForeground(element));
            }
        }

        /// <summary>
        /// Should be called when value for TextWrappingProperty is changed.
        /// </summary>
        /// <param name="d">DependencyObject that owns the DependencyProperty.</param>
        /// <param name="args">PropertyChangedEventArgs detail data.</param>
        private static void OnTextWrappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement element = d as FrameworkElement;

            if (element != null)
            {
                // If the template has not produced any TextBlocks yet, the wrapping is applied
                // once on the first SizeChanged, when children exist.
                if (!SetChildrenTextWrapping(element))
                {
                    element.SizeChanged += OnSizeChanged;
                }
            }
        }

        /// <summary>
        /// Sets the TextWrapping property for children of supplied frameworkElement.
        /// </summary>
        /// <param name="frameworkElement">DependencyObject which may contain child with TextBlock type.</param>
        /// <returns>Whether TextWrapping property is set for at least one child.</returns>
        private static bool SetChildrenTextWrapping(FrameworkElement frameworkElement)
        {
            TextWrapping wrapping = GetTextWrapping(frameworkElement);
            List<TextBlock> textBlocks = frameworkElement.ChildrenOfType<TextBlock>().ToList();
            textBlocks.ForEach(x => x.TextWrapping = wrapping);
            return textBlocks.Count > 0;
        }

        /// <summary>
        /// Sets the TextWrapping property for children of sender DependencyObject.
        /// </summary>
        /// <param name="sender">DependencyObject which may contain child with TextBlock type.</param>
        /// <param name="e">SizeChangedEventArgs detail data.</param>
        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element != null)
            {
                // Unsubscribed first, so the handler runs only once per registration. If no
                // TextBlocks exist by then, the wrapping is not applied again.
                element.SizeChanged -= OnSizeChanged;
                SetChildrenTextWrapping(element);
            }
        }
    }
}
