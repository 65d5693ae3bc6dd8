namespace Telerik.JustTrace.Api.Utilities {
    /// <summary>
    /// Creates new <see cref="IISHelperBase" /> instance
    /// </summary>
    public static class IISHelperFactory {
        /// <summary>
        /// Returns the IIS 7 helper class
        /// </summary>
        public static IISHelperBase GetIISHelper() {
            // Always returns the helper built on Microsoft.Web.Administration; no other IIS
            // version is chosen here.
            return new IIS7Helper();
        }
    }
}
