using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace Telerik.Windows.Controls.GridView
{

    /// <summary>
    /// Represents the base class for all custom virtualizing panels.
    /// </summary>
    public abstract class GridViewBaseVirtualizingPanel : Panel
    {
        /// <summary>
        /// Cached the first time ItemsControl is read, which is a walk up the visual tree. It is
        /// never looked up again.
        /// </summary>
        private BaseItemsControl itemsControl;

        internal abstract void SubscribeToGeneratorEvents();
        internal abstract void UnsubscribeFromGeneratorEvents();

        /// <summary>
        /// Initializes a new instance of the <see cref="GridViewBaseVirtualizingPanel"/> class.
        /// </summary>
        protected GridViewBaseVirtualizingPanel()
        {
            // Subscribing waits until Loaded, when the panel is in the tree and the parent
            // ItemsControl can be found.
            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SubscribeToGeneratorEvents();
            // Unhooked after the first load, so reloading the panel does not subscribe to the
            // generator events again.
            this.Loaded -= this.OnLoaded;
        }

        #region Properties

        /// <summary>
        /// Gets an <see cref="IContainerGenerator"/> for an <see cref="ItemsControl"/> subclass.
        /// </summary>
        /// <value>The item container generator.</value>
        public IContainerGenerator ItemContainerGenerator
        {
            [DebuggerStepThrough]
            get
            {
                if (this.ItemsControl != null)
                {
                    // Null until the panel is inside a BaseItemsControl, so callers must handle a
                    // missing generator.
                    return this.ItemsControl.ItemContainerGenerator;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the ItemsControl the panel is bound to.
        /// </summary>
        /// <value>The items control.</value>
        internal BaseItemsControl ItemsControl
        {
            [DebuggerStepThrough]
            get
            {
                if (this.itemsControl == null)
                {
                    // Expects the panel to live inside a BaseItemsControl. If none is found, the
                    // value stays null and the search repeats on the next read.
                    this.itemsControl = this.ParentOfType<BaseItemsControl>();
                    Debug.Assert(this.itemsControl != null, "The ItemsControl should not be null.");
                }

                return this.itemsControl;
            }
        }

        #endregion

        /// <summary>
        /// Brings the item with particular index to the viewport (if it is virtualized).
        /// </summary>
        /// <param name="index">The index of the item that needs to be bring to viewport.</param>
        protected internal virtual void BringIndexIntoView(int index)
        {
        }
    }
}
