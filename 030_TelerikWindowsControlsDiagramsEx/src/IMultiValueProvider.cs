namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Provides a method for accessing the values of objects within a <see cref="MessageDialog"/>.
    /// </summary>
    public interface IMultiValueProvider
    {
        /// <summary>
        /// Returns an array of objects representing the values of the properties
        /// of a <see cref="MessageDialog"/>.
        /// </summary>
        /// <returns>Returns an array of the property values of a <see cref="MessageDialog"/>.</returns>
        object[] GetValues();
    }
}
