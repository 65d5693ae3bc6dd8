namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Adds an additional item (visual only) to an IEnumerable.
    /// </summary>
    [System.Obsolete("This class will be removed in the next release. Please use AddItemAdapterCollection instead.")]
    public class AddItemAdapter : Telerik.Windows.Controls.AddItemAdapterCollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddItemAdapter"/> class.
        /// </summary>
        public AddItemAdapter()
            : base()
        {

        }
    }
}
