namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a Dialog for displaying the visual representation of a <see cref="RadDiagramPrintPreview"/>.
    /// </summary>
    public class RadDiagramPrintPreviewDialog : RadWindow
    {
        /// <summary>
        /// Identifies the <see cref="Diagram"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty =
            DependencyPropertyExtensions.Register(
            "Diagram", typeof(RadDiagram), typeof(RadDiagramPrintPreviewDialog),
            new PropertyMetadata(null, DiagramPropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramPrintPreviewDialog"/> class.
        /// </summary>
        public RadDiagramPrintPreviewDialog()
        {
            // The preview is created once and kept as Content. Diagram values set on the dialog
            // are forwarded to it.
            var preview = new RadDiagramPrintPreview();
            // Printed also follows failed attempts, so by default the dialog closes after any
            // print attempt.
            preview.Printed += this.OnPrintedOverride;
            this.Content = preview;
        }

        /// <summary>
        /// Gets or sets the <see cref="RadDiagram"/> which will be printed.
        /// </summary>
        public RadDiagram Diagram
        {
            get
            {
                return (RadDiagram)this.GetValue(DiagramProperty);
            }
            set
            {
                this.SetValue(DiagramProperty, value);
            }
        }

        /// <summary>
        /// Handled the printed event of the RadDiagramPrintPreview.
        /// By default closes the RadDiagramPrintPreviewDialog
        /// </summary>
        protected virtual void OnPrintedOverride(object sender, RoutedEventArgs e)
        {
            // Override to keep the dialog open, for example to inspect HasPrintErrors on the
            // sender first.
            this.Close();
        }

        private static void DiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var printPreviewDialog = d as RadDiagramPrintPreviewDialog;
            if (printPreviewDialog != null)
            {
                // If Content has been replaced by something other than a preview, the Diagram is
                // not forwarded anywhere.
                var preview = printPreviewDialog.Content as RadDiagramPrintPreview;
                if (preview != null)
                {
                    preview.Diagram = printPreviewDialog.Diagram;
                }
            }
        }
    }
}
