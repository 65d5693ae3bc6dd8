using System.Resources;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    /// <summary>The preview texts of the options, by member name plus "SelectedPreview" or "DeselectedPreview".</summary>
    internal static class CSStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("Telerik.JustCode.CodeStyleSettings.CSharp.CSStrings", typeof(CSStrings).Assembly);
                }

                return resourceManager;
            }
        }
    }
}
