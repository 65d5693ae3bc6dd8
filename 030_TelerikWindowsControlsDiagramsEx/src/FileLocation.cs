namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines the source location for a file.
    /// </summary>
    public enum FileLocation
    {
        /// <summary>
        /// An <c>OpenFileDialog</c> or <c>SaveFileDialog</c> will
        /// be used to locate the file.
        /// </summary>
        Disk,
        /// <summary>
        /// The file is located in the IsolatedStorage.
        /// </summary>
        IsolatedStorage
    }
}
