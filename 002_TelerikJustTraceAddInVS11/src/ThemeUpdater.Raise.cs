namespace Telerik.JustTrace.AddIn.VS11
{
    using Microsoft.VisualStudio.Shell;

    public partial class ThemeUpdater
    {
        private void RaiseThemeChanged()
        {
            var theme = new VisualStudioMetroTheme
            {
                BackgroundColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.BackgroundColor),
                ContentColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.ContentColor),
                ContentTextColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.ContentTextColor),
                ContentSelectedColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.ContentSelectedColor),
                CheckBoxTextColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.CheckBoxTextColor),
                DetailsTextColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.DetailsTextColor),
                WonderbarTreeInactiveSelectedColor = this.shell.GetThemedWPFColor(NewProjectDialogColorKeys.WonderbarTreeInactiveSelectedColor),
            };
            // When GetAlternativeColor returns null, the background color stands in, so
            // subscribers always receive a non-null AlternativeColor.
            theme.AlternativeColor = GetAlternativeColor() ?? theme.BackgroundColor;

            // The delegate is copied to a local first so a handler removed between the null check
            // and the call cannot leave a null to invoke.
            var handler = this.ThemeChanged;
            if (handler != null)
            {
                handler(this, new Telerik.JustTrace.VS.Theme.ThemeChangedEventArgs(theme));
            }
        }
    }
}
