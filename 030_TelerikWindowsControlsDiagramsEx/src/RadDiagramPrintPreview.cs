/*
 * Previews a RadDiagram as a grid of scaled-down page images and sends the diagram to a printer.
 * Changes to Diagram, PrintContentMargin, ItemStyle or the print settings view model recompute
 * PagesInfo and also rebuild the preview. A Dpi change recomputes only PagesInfo, and a
 * ScaleDownFactor change only rebuilds the preview. The preview pages are rendered at a fixed 96
 * dpi, while printing uses PagesInfo at the Dpi value. A print run raises PreviewPrint, which can
 * cancel it, then prints through a PrintDialog with a merged ticket, records any failure in
 * HasPrintErrors and raises Printed.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using Telerik.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Printing;
    using System.Windows.Xps;

    /// <summary>
    /// Represents a print preview control capable of displaying the content of a <see cref="RadDiagram"/> instance.
    /// </summary>
    [TemplatePart(Name = PartPagesPanel, Type = typeof(RadUniformGrid))]
    [TemplatePart(Name = PartPrintButton, Type = typeof(Button))]
    public class RadDiagramPrintPreview : Control
    {
        #region Consts

        /// <summary>
        /// The template must give its elements these names for OnApplyTemplate to find them.
        /// Without the panel the preview stays empty, and without the button printing is only
        /// reachable through Print.
        /// </summary>
        private const string PartPagesPanel = "PART_PagesPanel";
        private const string PartPrintButton = "PART_PrintButton";
        private const string DefaultPrintTitle = "RadDiagram Print Document.";

        #endregion

        #region RouteEvents

        /// <summary>
        /// A handler cancels printing by setting Handled to true. Because the routing strategy is
        /// tunnel and the event is raised on this control, handlers on ancestor elements run before
        /// handlers on the control itself.
        /// </summary>
        public static readonly RoutedEvent PreviewPrintEvent = EventManager.RegisterRoutedEvent(
            "PreviewPrint", RoutingStrategy.Tunnel, typeof(EventHandler<RoutedEventArgs>), typeof(RadDiagramPrintPreview));

        /// <summary>
        /// Raised after every print attempt that PreviewPrint did not cancel, including failed
        /// ones, so handlers should check HasPrintErrors.
        /// </summary>
        public static readonly RoutedEvent PrintedEvent = EventManager.RegisterRoutedEvent(
            "Printed", RoutingStrategy.Tunnel, typeof(EventHandler<RoutedEventArgs>), typeof(RadDiagramPrintPreview));

        #endregion

        #region Properties

        /// <summary>
        /// Identifies the <see cref="Diagram"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty = DependencyPropertyExtensions.Register(
            "Diagram", typeof(RadDiagram), typeof(RadDiagramPrintPreview),
            new PropertyMetadata(null, DiagramPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ScaleDownFactor"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ScaleDownFactorProperty = DependencyPropertyExtensions.Register(
            "ScaleDownFactor", typeof(double), typeof(RadDiagramPrintPreview),
            new PropertyMetadata(5.0, ScaleDownFactorPropertyChanged, ScaleDownFactorPropertyCoerced));

        /// <summary>
        /// Identifies the <see cref="PrintContentMargin"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PrintContentMarginProperty = DependencyPropertyExtensions.Register(
            "PrintContentMargin", typeof(Thickness), typeof(RadDiagramPrintPreview),
            new PropertyMetadata(RadDiagramPrintSettings.Default.PageMargin, PrintContentMarginPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Dpi"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DpiProperty = DependencyProperty.Register(
            "Dpi", typeof(double), typeof(RadDiagramPrintPreview),
            new PropertyMetadata(RadDiagramPrintSettings.Default.Dpi, DpiPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ItemStyle"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty =
            DependencyPropertyExtensions.Register(
                "ItemStyle", typeof(Style), typeof(RadDiagramPrintPreview),
                new PropertyMetadata(null, PrintPreviewItemStylePropertyChanged));

        #endregion

        #region Fields

        /// <summary>
        /// Each control has its own settings view model. The view model is the control's
        /// DataContext, and its PrintSettingsChanged event drives both the print data and the
        /// preview.
        /// </summary>
        private readonly PrintSettingsViewModel printSettings = new PrintSettingsViewModel();
        /// <summary>
        /// Stays null until the template is applied. While it is null, UpdatePrintPreview does
        /// nothing.
        /// </summary>
        private RadUniformGrid pagesPanel;
        private Button printButton;

        #endregion

        #region Ctors

        static RadDiagramPrintPreview()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramPrintPreview), new FrameworkPropertyMetadata(typeof(RadDiagramPrintPreview)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramPrintPreview"/> class.
        /// </summary>
        public RadDiagramPrintPreview()
        {
            // A change of page size or other print settings affects both the printed pages and the
            // thumbnails, so both are recomputed.
            this.printSettings.PrintSettingsChanged += (s, e) =>
                                                           {
                                                               this.UpdatePrintData();
                                                               this.UpdatePrintPreview();
                                                           };
            // Setting a local DataContext overrides any inherited one, so template bindings
            // resolve against the print settings and not the diagram.
            this.DataContext = this.printSettings;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the <see cref="Print"/> method is requested.
        /// </summary>
        public event EventHandler<RoutedEventArgs> PreviewPrint
        {
            add
            {
                this.AddHandler(PreviewPrintEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewPrintEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the printing has been completed successfully.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Printed
        {
            add
            {
                this.AddHandler(PrintedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PrintedEvent, value);
            }
        }

        #endregion

        #region Public Properties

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
        /// Gets or sets the scale at which the print preview will be scaled down.
        /// </summary>
        public double ScaleDownFactor
        {
            get
            {
                return (double)this.GetValue(ScaleDownFactorProperty);
            }
            set
            {
                this.SetValue(ScaleDownFactorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the margin in printing coordinates which will be used as padding when printing. 
        /// This will narrow or widen the printed content's working area.
        /// </summary>
        public Thickness PrintContentMargin
        {
            get
            {
                return (Thickness)this.GetValue(PrintContentMarginProperty);
            }
            set
            {
                this.SetValue(PrintContentMarginProperty, value);
            }
        }

        /// <summary>
        /// The actual print dpi. 
        /// </summary>
        public double Dpi
        {
            get
            {
                return (double)this.GetValue(DpiProperty);
            }
            set
            {
                this.SetValue(DpiProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Style that is applied to each of the items rendered for each page.
        /// </summary>
        public Style ItemStyle
        {
            get
            {
                return (Style)this.GetValue(ItemStyleProperty);
            }
            set
            {
                this.SetValue(ItemStyleProperty, value);
            }
        }

        /// <summary>
        /// The information object containing additional information such the number of pages
        /// </summary>
        public RadDiagramPagesInfo PagesInfo { get; private set; }

        /// <summary>
        /// Gets a value indicating if any errors occured during printing.
        /// </summary>
        public bool HasPrintErrors { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the print dialog for the user and renders the content of a <seealso cref="RadDiagram"/> instance.
        /// </summary>
        /// <param name="title">The title used when sending the <see cref="RadDiagramPrintPreview"/> content to the printer.</param>
        public void Print(string title)
        {
            // Takes the same path as the template's print button, including the PreviewPrint
            // cancellation, but uses the caller's title.
            this.DoPrint(title);
        }

        /// <summary>
        /// Unhooking the old button before looking up the new parts keeps Click from being handled
        /// twice when the template is applied again. The preview is rebuilt at the end because the
        /// panel may only now exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.printButton != null)
            {
                this.printButton.Click -= this.PrintButton_Click;
            }

            this.pagesPanel = GetTemplateChild(PartPagesPanel) as RadUniformGrid;
            this.printButton = GetTemplateChild(PartPrintButton) as Button;

            if (this.printButton != null)
            {
                this.printButton.Click += this.PrintButton_Click;
            }

            this.UpdatePrintPreview();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramPrintPreview));
        }

        #endregion

        #region Event Handlers

        private static void DiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var printPreview = d as RadDiagramPrintPreview;
            if (printPreview != null)
            {
                printPreview.UpdatePrintData();
                printPreview.UpdatePrintPreview();
            }
        }

        /// <summary>
        /// Keeps the divisor used in UpdatePrintPreview finite and positive: 0, -2, NaN or infinity
        /// become 1, while 0.5 is kept and enlarges the thumbnails to twice the page size.
        /// </summary>
        private static object ScaleDownFactorPropertyCoerced(DependencyObject d, object baseValue)
        {
            var fraction = Convert.ToDouble(baseValue);
            if (fraction <= 0 || Double.IsNaN(fraction) || Double.IsInfinity(fraction))
            {
                fraction = 1;
            }
            return fraction;
        }

        private static void ScaleDownFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var printPreview = d as RadDiagramPrintPreview;
            if (printPreview != null)
            {
                printPreview.UpdatePrintPreview();
            }
        }

        private static void PrintContentMarginPropertyChanged(object d, DependencyPropertyChangedEventArgs args)
        {
            var printPreviewControl = d as RadDiagramPrintPreview;
            if (printPreviewControl != null)
            {
                printPreviewControl.UpdatePrintData();
                printPreviewControl.UpdatePrintPreview();
            }
        }

        /// <summary>
        /// The preview always renders at 96 dpi, so a Dpi change only needs new print data.
        /// </summary>
        private static void DpiPropertyChanged(object d, DependencyPropertyChangedEventArgs args)
        {
            var printPreviewControl = d as RadDiagramPrintPreview;
            if (printPreviewControl != null)
            {
                printPreviewControl.UpdatePrintData();
            }
        }

        private static void PrintPreviewItemStylePropertyChanged(object d, DependencyPropertyChangedEventArgs args)
        {
            var printPreviewControl = d as RadDiagramPrintPreview;
            if (printPreviewControl != null)
            {
                printPreviewControl.UpdatePrintData();
                printPreviewControl.UpdatePrintPreview();
            }
        }

        #endregion

        /// <summary>
        /// Inflates a margin according to a specified ratio.
        /// </summary>
        static Thickness InflateMargin(Thickness margin, double ratio)
        {
            // For example, a margin of 20 on every side with a ratio of 0.2 becomes 4 on every
            // side.
            return new Thickness(margin.Left*ratio, margin.Top*ratio, margin.Right*ratio, margin.Bottom*ratio);
        }

        /// <summary>
        /// Builds the PagesInfo that DoPrint hands to the paginator, using the Dpi property. With
        /// no diagram, PagesInfo is set to null.
        /// </summary>
        private void UpdatePrintData()
        {
            var diagram = this.Diagram;
            if (diagram != null)
            {
                // Pages are cut using the page size currently chosen in the settings view model
                // and the content margin.
                var newPagesInfo = diagram.CalculatePages(this.printSettings.ActualSelectedPageSize, this.PrintContentMargin);
                newPagesInfo.Background = this.GetDiagramBackground();
                newPagesInfo.Dpi = this.Dpi;

                this.PagesInfo = newPagesInfo;
            }
            else
            {
                this.PagesInfo = null;
            }
        }

        private void UpdatePrintPreview()
        {
            var diagram = this.Diagram;
            if (diagram != null && this.pagesPanel != null)
            {
                // A separate page set is computed for the screen at 96 dpi, so the preview never
                // changes PagesInfo, which is used for printing.
                var newPagesInfo = diagram.CalculatePages(this.printSettings.ActualSelectedPageSize, this.PrintContentMargin);
                newPagesInfo.Background = this.GetDiagramBackground();
                newPagesInfo.Dpi = 96;

                this.pagesPanel.Children.Clear();
                // The grid takes the same column count as the page layout, so the thumbnails
                // appear in the diagram's page arrangement.
                this.pagesPanel.Columns = newPagesInfo.NumberOfColumns;
                for (int i = 0; i < newPagesInfo.GetPageCount(); i++)
                {
                    var pageBitmap = newPagesInfo.GetPage(i);

                    var printPreviewItem = new RadDiagramPrintPreviewItem();
                    // The value is compared with the registered default, which is null. The item's
                    // own style is replaced only when ItemStyle has been set.
                    if (this.ItemStyle != ItemStyleProperty.DefaultMetadata.DefaultValue)
                    {
                        printPreviewItem.Style = this.ItemStyle;
                    }

                    printPreviewItem.PagePreviewImageSource = pageBitmap;
                    // For example, an 816-pixel-wide page with a ScaleDownFactor of 5 gives 163.2,
                    // which is floored to 163.
                    printPreviewItem.PagePreviewImageWidth = Math.Floor(pageBitmap.Width/this.ScaleDownFactor);
                    printPreviewItem.PagePreviewImageHeight = Math.Floor(pageBitmap.Height/this.ScaleDownFactor);
                    // The margin is shrunk by the same factor as the image, so the thumbnail
                    // padding keeps the page's proportions.
                    printPreviewItem.Padding = InflateMargin(this.PrintContentMargin, 1/this.ScaleDownFactor);
                    printPreviewItem.Background = this.GetDiagramBackground();

                    this.pagesPanel.Children.Add(printPreviewItem);
                }
            }
        }

        private Brush GetDiagramBackground()
        {
            if (this.Diagram != null)
            {
                return this.Diagram.Background;
            }
            return null;
        }

        private void DoPrint(string title)
        {
            // A handled PreviewPrint stops here, before any printing. In that case Printed is not
            // raised and HasPrintErrors keeps its previous value.
            if (this.FirePreviewPrintEvent())
            {
                return;
            }

            var printDialog = new System.Windows.Controls.PrintDialog();

            // The PrintDialog is never shown. It only carries the queue and ticket, and
            // PrintDocument sends the pages straight to that queue.
            var originalTicket = printDialog.PrintTicket;
            var previewTicket = this.printSettings.GetPrintTicket();
            printDialog.PrintQueue = this.printSettings.SelectedPrintQueue;
            // The dialog's own ticket is combined with the settings chosen in the preview, and the
            // view model validates the result.
            printDialog.PrintTicket = this.printSettings.MergeAndValidatePrintTicket(originalTicket, previewTicket);

            // The paginator prints the PagesInfo computed by UpdatePrintData, which is rendered at
            // the Dpi value rather than the preview's 96.
            RadDiagramPrintPaginator paginator = new RadDiagramPrintPaginator(this.PagesInfo);
            try
            {
                // The flag is reset on each attempt, so it describes only the latest print.
                this.HasPrintErrors = false;
                printDialog.PrintDocument(paginator, title);
            }
            catch
            {
                // Every exception from printing is caught and reduced to this flag, so callers
                // learn of a failure only through HasPrintErrors.
                this.HasPrintErrors = true;
            }
            finally
            {
                // Raised in the finally block, so it follows both success and failure.
                this.FirePrintedEvent();
            }
        }

        private bool FirePreviewPrintEvent()
        {
            var eventArgs = new RoutedEventArgs(PreviewPrintEvent, this);
            this.RaiseEvent(eventArgs);
            return eventArgs.Handled;
        }

        private void FirePrintedEvent()
        {
            var eventArgs = new RoutedEventArgs(PrintedEvent, this);
            this.RaiseEvent(eventArgs);
        }

        private void PrintButton_Click(object sender, RoutedEventArgs args)
        {
            // The button has no title input, so the fixed default title is used.
            this.DoPrint(DefaultPrintTitle);
        }
    }
}
