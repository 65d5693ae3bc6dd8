using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Telerik.Windows.Controls.RibbonView.Shell
{
    /// <summary>
    /// Tells the ribbon window the Windows visual style in use: "aero", "luna" or another visual
    /// style's name, or "classic" when no visual style is active.
    /// </summary>
    internal class SystemThemeControl
    {
        public string Theme
        {
            get
            {
                if (!IsThemeActive())
                {
                    return "classic";
                }

                var fileName = new StringBuilder(260);
                if (GetCurrentThemeName(fileName, fileName.Capacity, null, 0, null, 0) != 0)
                {
                    return "classic";
                }

                return Path.GetFileNameWithoutExtension(fileName.ToString()).ToLowerInvariant();
            }
        }

        [DllImport("uxtheme.dll")]
        private static extern bool IsThemeActive();

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentThemeName(StringBuilder fileName, int maxFileNameChars, StringBuilder colorBuff, int maxColorChars, StringBuilder sizeBuff, int maxSizeChars);
    }
}
