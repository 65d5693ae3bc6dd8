using System.Windows;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents settings describing how to print a <see cref="RadDiagram"/>.
    /// </summary>
    public class RadDiagramPrintSettings
    {
        /// <summary>
        /// Uniform margin of 15 on every side.
        /// </summary>
        private static readonly Thickness defaultPageMargin = new Thickness(15);

        /// <summary>
        /// 96 matches WPF device-independent units, so this is the one-to-one resolution.
        /// </summary>
        internal const double DefaultDpi = 96;

        private const string DefaultTitle = "RadDiagram Print Document";

        /// <summary>
        /// The default settings to use.
        /// </summary>
        public static readonly RadDiagramPrintSettings Default = new RadDiagramPrintSettings(DefaultTitle, defaultPageMargin, DefaultDpi);

        /// <summary>
        /// Creates a new instance of <see cref="RadDiagramPrintSettings"/>.
        /// </summary>
        /// <param name="title">The title of the printed document.</param>
        /// <param name="pageMargin">The margin of the pages.</param>
        /// <param name="dpi">The dots per inch resolution.</param>
        public RadDiagramPrintSettings(string title, Thickness pageMargin, double dpi = DefaultDpi)
        {
            // Values are fixed at construction; all setters are private, so an instance never
            // changes.
            this.Title = title;
            this.PageMargin = pageMargin;
            this.Dpi = dpi;
        }

        /// <summary>
        /// Gets the title of the printed document.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the margin of the pages.
        /// </summary>
        public Thickness PageMargin { get; private set; }

        /// <summary>
        /// Gets the dots per inch resolution of the printed document.
        /// </summary>
        public double Dpi { get; private set; }
    }
}
