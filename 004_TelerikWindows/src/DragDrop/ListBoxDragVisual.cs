using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// A class that represents an element that is shown under the user's mouse while he drags RadListBox items.
    /// </summary>
    public class ListBoxDragVisual : DragVisual
    {
        /// <summary>
        /// Initializes static members of the <see cref="ListBoxDragVisual"/> class.
        /// </summary>
        static ListBoxDragVisual()
        {
            // Makes WPF look up the style by this type rather than by DragVisual.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ListBoxDragVisual), new FrameworkPropertyMetadata(typeof(ListBoxDragVisual)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListBoxDragVisual" /> class.
        /// </summary>
        public ListBoxDragVisual()
        {
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Sets the key through StyleManager too, after base initialization, so themed lookup
            // also resolves the ListBoxDragVisual style.
            StyleManager.SetDefaultStyleKey(this, typeof(ListBoxDragVisual));
        }
    }
}
