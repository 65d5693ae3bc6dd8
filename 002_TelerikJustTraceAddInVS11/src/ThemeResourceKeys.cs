/*
 * Maps the add-in's named color roles onto the built-in Visual Studio environment color keys. Each
 * property returns an EnvironmentColors key directly without caching, so changing one role here
 * changes which theme color that role follows.
 */
using Microsoft.VisualStudio.Shell;

namespace Telerik.JustTrace.AddIn.VS11
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Windows.Media;
    using Microsoft.VisualStudio.PlatformUI;
    using Microsoft.VisualStudio.Shell.Interop;
    using Telerik.JustTrace.VS.Theme;

    public static class ThemeResourceKeys
    {
        public static ThemeResourceKey BasicColor
        {
            get { return EnvironmentColors.AccentBorderColorKey; }
        }

        public static ThemeResourceKey MainColor
        {
            get { return EnvironmentColors.EnvironmentBackgroundColorKey; }
        }
        
        public static ThemeResourceKey MarkerColor
        {
            get { return EnvironmentColors.ToolWindowButtonInactiveGlyphColorKey; }
        }
        
        public static ThemeResourceKey AccentColor
        {
            // The accent role follows the selected-item color of the New Project dialog.
            get { return EnvironmentColors.NewProjectItemSelectedColorKey; }
        }

        public static ThemeResourceKey StrongColor
        {
            get { return EnvironmentColors.MainWindowActiveCaptionTextColorKey; }
        }

        public static ThemeResourceKey ValidationColor
        {
            // The validation role reuses the class designer's color for unresolved text.
            get { return EnvironmentColors.ClassDesignerUnresolvedTextColorKey; }
        }

        public static ThemeResourceKey AlternativeColor
        {
            // The alternative role follows the New Project dialog's background color.
            get { return EnvironmentColors.NewProjectBackgroundColorKey; }
        }
    }
}
