using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
	/// <summary>
	/// Represents a generalized abstraction for retrieving any set of <see cref="System.Windows.Media.Visual"/>
	/// objects.
	/// </summary>
	public class RadDiagramPrintPaginator : DocumentPaginator
	{
        /// <summary>
        /// Every page image and its margin come from this object; a null value makes the paginator
        /// report zero pages and missing pages.
        /// </summary>
        private readonly RadDiagramPagesInfo pagesInfo;

		/// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramPrintPaginator"/> class.
		/// </summary>
        /// <param name="pagesInfo">The <see cref="RadDiagramPagesInfo"/>.</param>
        public RadDiagramPrintPaginator(RadDiagramPagesInfo pagesInfo)
		{
			this.pagesInfo = pagesInfo;
            // The page size is read once here; later changes on the pages info do not reach this
            // paginator unless PageSize is set again.
            this.PageSize = pagesInfo.PageSize;
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="P:System.Windows.Documents.DocumentPaginator.PageCount"/> is the total number of pages.
		/// </summary>
		/// <returns>true if <see cref="P:System.Windows.Documents.DocumentPaginator.PageCount"/> is the total number of pages; 
		/// otherwise, false if <see cref="P:System.Windows.Documents.DocumentPaginator.PageCount"/> is simply the number of pages formatted so far.
		/// </returns>
		public override bool IsPageCountValid
		{
            // The page count comes straight from the pages info, so it is always final and the
            // print system never waits for more pages.
            get { return true; }
		}

		/// <summary>
		/// Gets a count of the number of pages currently formatted.
		/// </summary>
		/// <returns>A count of the number of pages that have been formatted.
		/// </returns>
		public override int PageCount
		{
			get
			{
                if (this.pagesInfo == null)
				{
					return 0;
				}

                return this.pagesInfo.GetPageCount();
			}
		}

		/// <summary>
		/// Gets or sets the suggested width and height of each page.
		/// </summary>
		/// <returns>The suggested width and height of each page.
		/// </returns>
		public override Size PageSize { get; set; }

		/// <summary>
		/// Gets an object that represents the source of the document that is created by the associated document paginator.
		/// </summary>
		/// <returns>An object that represents the source of the document that is created by the associated <see cref="T:System.Windows.Documents.DocumentPaginator"/>.
		/// <see cref="P:System.Windows.Documents.DocumentPaginator.Source"/> always returns null.
		/// </returns>
		public override IDocumentPaginatorSource Source
		{
            get { return null; }
		}

		/// <summary>
		/// Gets the document page for the specified document page number.
		/// </summary>
		/// <param name="pageNumber">The zero-based page number of the document page that is needed.</param>
		/// <returns>
		/// A <see cref="DocumentPage"/>
		/// representing the content of the specified page.
		/// </returns>
		public override DocumentPage GetPage(int pageNumber)
		{
			Visual pageContent = this.GetPageContent(pageNumber);
			// GetPageContent returns null only when there is no pages info, and that page is
			// reported as DocumentPage.Missing.
			DocumentPage page = pageContent == null ? DocumentPage.Missing : new DocumentPage(pageContent);
			return page;
		}

        protected virtual Visual GetPageContent(int pageNumber)
		{
            if (this.pagesInfo != null)
			{
                WriteableBitmap bitmap = this.pagesInfo.GetPage(pageNumber);

				// The image takes the bitmap's own size in device-independent units, offset by the
				// page margin.
				Image img = new Image
					            {
						            Source = bitmap, 
						            Width = bitmap.Width, 
						            Height = bitmap.Height, 
									Margin = this.pagesInfo.PageMargin, 
					            };

				Grid grid = new Grid();
				grid.Children.Add(img);
				grid.Background = new SolidColorBrush(Colors.Transparent);
				// The grid is not in any visual tree, so it has to be measured and arranged here;
				// without layout the printed page would come out empty.
				grid.Measure(new Size(this.PageSize.Width, this.PageSize.Height));
                grid.Arrange(new Rect(0d, 0d, this.PageSize.Width, this.PageSize.Height));

				// The second collection reclaims what the finalizers released during the wait,
				// before the next page bitmap is built.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();

				return grid;
			}

			return null;
		}
	}
}
