using System.Resources;

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    /// <summary>The preview texts of the options, by member name plus "SelectedPreview" or "DeselectedPreview".</summary>
    internal static class CssStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("Telerik.JustCode.CodeStyleSettings.Css.CssStrings", typeof(CssStrings).Assembly);
                }

                return resourceManager;
            }
        }
    }
}
