using System.Resources;

namespace Telerik.JustCode.CodeStyleSettings.Less
{
    /// <summary>The preview texts of the options, by member name plus "SelectedPreview" or "DeselectedPreview".</summary>
    internal static class LessStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("Telerik.JustCode.CodeStyleSettings.Less.LessStrings", typeof(LessStrings).Assembly);
                }

                return resourceManager;
            }
        }
    }
}
