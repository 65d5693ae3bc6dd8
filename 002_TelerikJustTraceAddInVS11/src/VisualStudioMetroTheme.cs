namespace Telerik.JustTrace.AddIn.VS11
{
    using System.Windows.Media;

    using Telerik.JustTrace.UI.VisualStudioMetroColors;

    /// <summary>
    /// The IDE theme's colours at one moment: those of the New Project dialog, plus the colour used
    /// for alternating rows.
    /// </summary>
    internal class VisualStudioMetroTheme : IMetroTheme
    {
        public Color BackgroundColor { get; set; }

        public Color ContentColor { get; set; }

        public Color ContentTextColor { get; set; }

        public Color ContentSelectedColor { get; set; }

        public Color CheckBoxTextColor { get; set; }

        public Color DetailsTextColor { get; set; }

        public Color WonderbarTreeInactiveSelectedColor { get; set; }

        public Color AlternativeColor { get; set; }
    }
}
