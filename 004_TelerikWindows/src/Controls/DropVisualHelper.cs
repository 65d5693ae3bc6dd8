/*
 * Shows a drop-position cue while items are dragged over a list box. A ContentPresenter
 * placeholder hosts a visual made by an IDropVisualProvider, and a translate transform moves it to
 * the location the provider computes. The hovered item also gets a highlight margin from the
 * provider. The placeholder, visual, provider and last hovered item are shared across calls.
 * SetDropVisualPlaceholder and UpdateDropVisual may run in either order, since each copies the
 * visual into the placeholder once both exist. HideDropPlaceholder collapses the cue and clears
 * the margin it added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A class that represents an element jumps to show the drop for Dragdrop, must implement <see cref="T:Telerik.Windows.DragDrop.Behaviors.IDropVisualProvider"/> interface.
    /// </summary>
    internal class DropVisualHelper
    {
        /// <summary>
        /// Stays null until SetDropVisualPlaceholder runs, and while it is null
        /// VisualizeDropPlaceholder returns without doing anything.
        /// </summary>
        private ContentPresenter dropVisualPlaceholder;
        private FrameworkElement dropVisual;
        /// <summary>
        /// Assigned by UpdateDropVisual; it supplies the visual, the location, the highlight margin
        /// and the started and ended callbacks that bracket each update.
        /// </summary>
        private IDropVisualProvider dropVisualProvider;

        /// <summary>
        /// Set only in the item branch and kept between calls, so its margin can be cleared when
        /// the cue moves or hides; FindSelectorAsDropTarget also reads it.
        /// </summary>
        private RadListBoxItem currentContainer;

        /// <summary>
        /// Method for visualize drop placeholder.
        /// </summary>
        /// <param name="element">The current control to drop in</param>
        /// <param name="panel">The placeholder to show in the control</param>
        /// <param name="dataItem">The data item</param>
        internal void VisualizeDropPlaceholder(FrameworkElement element, Panel panel, object dataItem)
        {
            if (this.dropVisualPlaceholder == null)
            {
                return;
            }

            // Both type checks run. An element that is neither a RadListBoxItem nor a RadListBox
            // changes nothing.
            RadListBoxItem radListBoxItem = element as RadListBoxItem;
            if (radListBoxItem != null)
            {
                this.VisualizeDropPlaceholderDependOnListBoxItem(radListBoxItem, panel, dataItem);
            }

            RadListBox radListBox = element as RadListBox;
            // Over the list box itself, only a LinearDropVisualProvider places the cue; other
            // providers leave the placeholder where it was.
            if (radListBox != null && this.dropVisualProvider is LinearDropVisualProvider)
            {
                this.VisualizeDropPlaceholderDependOnListBox(radListBox, panel, dataItem);
            }
        }

        private void VisualizeDropPlaceholderDependOnListBox(RadListBox radListBox, Panel panel, object dataItem)
        {
            // The container passed here is the last hovered item, not the list box, and it is null
            // if no item has been hovered yet.
            this.dropVisualProvider.VisualizeDropPlaceholderStarted(this.currentContainer, panel, dataItem, this.dropVisual);
            this.dropVisualPlaceholder.DataContext = dataItem;
            this.dropVisualPlaceholder.Visibility = Visibility.Visible;
            // Places the cue after the last item, which is the position used when the pointer is
            // over empty list space.
            this.PlacePlaceholder(panel, LinearDropVisualProvider.GetLocationForTheLastItem(radListBox, panel));

            if (this.currentContainer != null)
            {
                ClearCurrentContainerMargin();
                // Clearing first means the new highlight margin is computed and applied on top of
                // the item's default margin, not on top of an earlier highlight.
                this.currentContainer.SetValue(RadListBoxItem.MarginProperty, this.dropVisualProvider.GetDropCueHighlightMargin(this.currentContainer, panel, this.dropVisual));
            }

            this.dropVisualProvider.VisualizeDropPlaceholderEnded(this.currentContainer, panel, dataItem, this.dropVisual);
        }

        private void VisualizeDropPlaceholderDependOnListBoxItem(RadListBoxItem radListBoxItem, Panel panel, object dataItem)
        {
            this.dropVisualProvider.VisualizeDropPlaceholderStarted(radListBoxItem, panel, dataItem, this.dropVisual);
            this.dropVisualPlaceholder.DataContext = dataItem;
            this.dropVisualPlaceholder.Visibility = Visibility.Visible;
            this.PlacePlaceholder(panel, this.dropVisualProvider.GetLocation(radListBoxItem, panel));

            // Removes the highlight from the previously hovered item before switching, so only one
            // item carries a highlight margin at a time.
            ClearCurrentContainerMargin();
            this.currentContainer = radListBoxItem;

            // radListBoxItem is never null here because the only caller checks it, so this branch
            // always runs.
            if (this.currentContainer != null)
            {
                ClearCurrentContainerMargin();
                this.currentContainer.SetValue(RadListBoxItem.MarginProperty, this.dropVisualProvider.GetDropCueHighlightMargin(radListBoxItem, panel, this.dropVisual));
            }

            this.dropVisualProvider.VisualizeDropPlaceholderEnded(radListBoxItem, panel, dataItem, this.dropVisual);
        }

        /// <summary>
        /// The location is in the items panel's coordinates; the placeholder sits beside the scroll
        /// viewer, so the location is taken into the placeholder's parent (scroll offset and padding).
        /// </summary>
        private void PlacePlaceholder(Panel panel, Point location)
        {
            // If the placeholder has no visual parent, or no panel is given, the location is used
            // as the provider returned it.
            var parent = VisualTreeHelper.GetParent(this.dropVisualPlaceholder) as UIElement;
            if (panel != null && parent != null)
            {
                // For example, if the panel's origin sits at (5, -40) in the parent, because of 5
                // padding and 40 scrolled, then panel point (0, 120) becomes (5, 80).
                location = panel.TranslatePoint(location, parent);
            }

            // A render transform moves the cue without triggering a new layout pass.
            this.dropVisualPlaceholder.RenderTransform = new TranslateTransform() { Y = location.Y, X = location.X };
        }

        private void ClearCurrentContainerMargin()
        {
            if (this.currentContainer != null)
            {
                // ClearValue lets the margin fall back to its style or default value instead of
                // pinning it to a fixed margin.
                this.currentContainer.ClearValue(RadListBoxItem.MarginProperty);
            }
        }

        /// <summary>
        /// Hides the drop placeholder.
        /// </summary>
        internal void HideDropPlaceholder()
        {
            // The margin is cleared even when no placeholder has been set.
            ClearCurrentContainerMargin();
            if (this.dropVisualPlaceholder != null)
            {
                this.dropVisualPlaceholder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Updates the drop visual.
        /// </summary>
        /// <param name="provider">The provider.</param>
        internal void UpdateDropVisual(IDropVisualProvider provider)
        {
            this.dropVisualProvider = provider;
            // With a null provider, the earlier visual and the placeholder content stay as they
            // were.
            if (this.dropVisualProvider == null)
            {
                return;
            }

            this.dropVisual = this.dropVisualProvider.CreateDropVisual();
            // If the provider creates no visual, the placeholder keeps its previous content.
            if (this.dropVisual == null)
            {
                return;
            }
            if (this.dropVisualPlaceholder != null)
            {
                this.dropVisualPlaceholder.SetValue(ContentPresenter.ContentProperty, this.dropVisual);
            }
        }

        /// <summary>
        /// Sets the drop visual placeholder.
        /// </summary>
        /// <param name="contentPresenter">The content presenter.</param>
        internal void SetDropVisualPlaceholder(ContentPresenter contentPresenter)
        {
            this.dropVisualPlaceholder = contentPresenter;
            // Covers the case where UpdateDropVisual ran before the placeholder was known.
            if (this.dropVisual != null)
            {
                this.dropVisualPlaceholder.SetValue(ContentPresenter.ContentProperty, this.dropVisual);
            }
        }

        internal FrameworkElement FindSelectorAsDropTarget()
        {
            if (this.currentContainer != null)
            {
                // Returns the selector of the last hovered item, or null if no item has been
                // hovered.
                return this.currentContainer.ParentSelector;
            }

            return null;
        }
    }
}
