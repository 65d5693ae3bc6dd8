using System.Resources;

namespace Telerik.JustCode.CodeStyleSettings.Xaml
{
    /// <summary>The preview texts of the options, by member name plus "SelectedPreview" or "DeselectedPreview".</summary>
    internal static class XamlStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("Telerik.JustCode.CodeStyleSettings.Xaml.XamlStrings", typeof(XamlStrings).Assembly);
                }

                return resourceManager;
            }
        }
    }
}
