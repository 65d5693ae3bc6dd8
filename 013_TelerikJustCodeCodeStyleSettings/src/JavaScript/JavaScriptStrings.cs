/*
 * Lazily creates a single ResourceManager for the JavaScript preview strings in this assembly and
 * returns it on every read.
 */
using System.Resources;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    /// <summary>The preview texts of the options, by member name plus "SelectedPreview" or "DeselectedPreview".</summary>
    internal static class JavaScriptStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must match the embedded resource's full name, or lookups
                    // through this manager fail.
                    resourceManager = new ResourceManager("Telerik.JustCode.CodeStyleSettings.JavaScript.JavaScriptStrings", typeof(JavaScriptStrings).Assembly);
                }

                return resourceManager;
            }
        }
    }
}
