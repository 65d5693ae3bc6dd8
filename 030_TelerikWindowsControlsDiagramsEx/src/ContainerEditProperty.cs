namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines the available container editing properties.
    /// </summary>
    public enum ContainerEditProperty
    {
        /// <summary>
        /// Edits the IsEnabled property of the container.
        /// </summary>
        IsEnabled,
        
		/// <summary>
        /// Edits the Visibility property of the container.
		/// </summary>
		Visibility
    }
}
