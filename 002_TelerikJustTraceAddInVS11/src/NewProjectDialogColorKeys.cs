/*
 * Lazily builds and caches the theme keys for a set of colors in one Visual Studio theme category,
 * identified by a fixed GUID. Each property creates its key on first read, stores it in the
 * matching static field and returns that same instance on later reads. The properties do not
 * depend on each other, so they can be read in any order.
 */
using System;

namespace Telerik.JustTrace.AddIn.VS11
{
    using Microsoft.VisualStudio.PlatformUI;
    using Microsoft.VisualStudio.Shell;

    internal static class NewProjectDialogColorKeys
    {
        /// <summary>
        /// All seven keys below share this category GUID, so changing it moves every key to a
        /// different theme category at once.
        /// </summary>
        private static readonly Guid newProjectDialogColorsGuid = new Guid("c36c426e-31c9-4048-84cf-31c111d65ec0");

        /// <summary>
        /// Each key field stays null until its property is first read, then holds the instance that
        /// every later read returns.
        /// </summary>
        private static ThemeResourceKey contentColor;

        private static ThemeResourceKey wonderbarTreeInactiveSelected;

        private static ThemeResourceKey contentTextColor;

        private static ThemeResourceKey contentSelectedColor;

        private static ThemeResourceKey checkBoxTextColor;

        private static ThemeResourceKey detailsTextColor;

        private static ThemeResourceKey backgroundColor;

        internal static ThemeResourceKey BackgroundColor
        {
            get
            {
                // The null check means only the first read constructs the key; after that the
                // cached instance is returned unchanged.
                if (backgroundColor == null)
                {
                    backgroundColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "Background", ThemeResourceKeyType.BackgroundColor);
                }

                return backgroundColor;
            }
        }

        internal static ThemeResourceKey DetailsTextColor
        {
            get
            {
                if (detailsTextColor == null)
                {
                    detailsTextColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "Details", ThemeResourceKeyType.ForegroundColor);
                }

                return detailsTextColor;
            }
        }

        internal static ThemeResourceKey CheckBoxTextColor
        {
            get
            {
                if (checkBoxTextColor == null)
                {
                    checkBoxTextColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "CheckBox", ThemeResourceKeyType.ForegroundColor);
                }

                return checkBoxTextColor;
            }
        }

        internal static ThemeResourceKey ContentSelectedColor
        {
            get
            {
                if (contentSelectedColor == null)
                {
                    contentSelectedColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "ContentSelected", ThemeResourceKeyType.BackgroundColor);
                }

                return contentSelectedColor;
            }
        }

        internal static ThemeResourceKey ContentTextColor
        {
            get
            {
                if (contentTextColor == null)
                {
                    // This uses the same "Content" name as ContentColor, so only the
                    // ForegroundColor key type tells the text color apart from the background
                    // color; both the name and the type must stay as they are.
                    contentTextColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "Content", ThemeResourceKeyType.ForegroundColor);
                }

                return contentTextColor;
            }
        }

        internal static ThemeResourceKey WonderbarTreeInactiveSelectedColor
        {
            get
            {
                if (wonderbarTreeInactiveSelected == null)
                {
                    wonderbarTreeInactiveSelected = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "WonderbarTreeInactiveSelected", ThemeResourceKeyType.BackgroundColor);
                }

                return wonderbarTreeInactiveSelected;
            }
        }

        internal static ThemeResourceKey ContentColor
        {
            get
            {
                if (contentColor == null)
                {
                    // Pairs with ContentTextColor: same name, but typed BackgroundColor, so it
                    // resolves to the background entry for "Content".
                    contentColor = new ThemeResourceKey(
                        newProjectDialogColorsGuid, "Content", ThemeResourceKeyType.BackgroundColor);
                }

                return contentColor;
            }
        }
    }
}
