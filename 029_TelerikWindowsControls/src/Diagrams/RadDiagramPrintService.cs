/*
 * Prints a RadDiagram through a WPF print dialog. The diagram lays out pages for the chosen
 * printer's printable area and the settings' margin, the pages get the diagram's background and
 * the settings' DPI, and a paginator sends them to the printer.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    internal class RadDiagramPrintService
    {
        public RadDiagramPrintService(RadDiagram diagram)
        {
            this.Diagram = diagram;
        }

        protected RadDiagram Diagram { get; set; }

        public bool Print(RadDiagramPrintSettings printSettings = null)
        {
            bool result = false;
            // A null argument falls back to the shared default settings.
            RadDiagramPrintSettings rdps = printSettings ?? RadDiagramPrintSettings.Default;

            var diagram = this.Diagram;
            if (diagram != null)
            {
                PrintDialog pd = new PrintDialog();
                // ShowDialog returns a nullable bool, so only an explicit confirmation prints.
                if (pd.ShowDialog() == true)
                {
                    Size pageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                    RadDiagramPagesInfo pagesInfo = diagram.CalculatePages(pageSize, rdps.PageMargin);

                    pagesInfo.Background = diagram.Background;
                    pagesInfo.Dpi = rdps.Dpi;

                    var paginator = new RadDiagramPrintPaginator(pagesInfo);
                    try
                    {
                        pd.PrintDocument(paginator, rdps.Title);
                        result = true;
                    }
                    catch
                    {
                    }
                }

            }

            // True only when PrintDocument returned without throwing; no diagram, a cancelled
            // dialog or a print error all give false.
            return result;
        }
    }
}
