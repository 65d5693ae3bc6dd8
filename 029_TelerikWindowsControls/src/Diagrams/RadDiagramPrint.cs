/*
 * Types for exporting and printing a diagram. A struct pairs a drop size with serialization info.
 * A page-info class describes how a diagram splits into pages, either from bitmaps handed in or
 * from page descriptors that it renders one at a time. An extension class builds page info and
 * images from a RadDiagram. The internal constructor is the one used when pages are rendered on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    public struct DiagramDropInfo
    {
        public DiagramDropInfo(Size dropSize, SerializationInfo info) : this()
        {
            DropSize = dropSize;
            Info = info;
        }

        public Size DropSize { get; set; }
        public SerializationInfo Info { get; set; }
    }

    /// <summary>
    /// Holds either ready-made page bitmaps (public constructor) or a diagram plus page descriptors
    /// (internal constructor). Only the second form can render pages through GetPage.
    /// </summary>
    public class RadDiagramPagesInfo
    {
        private readonly RadDiagram diagram;

        private readonly IEnumerable<RadDiagramPageDescriptor> pageDescriptors;

        public RadDiagramPagesInfo(IEnumerable<WriteableBitmap> pages, int numberOfColumns, Size pageSize, Thickness pageMargin)
        {
            // A null or empty sequence becomes Enumerable.Empty, so Pages is never null. Count()
            // enumerates the supplied sequence once here.
            this.Pages = pages == null || pages.Count() == 0 ? Enumerable.Empty<WriteableBitmap>() : pages;
            this.NumberOfColumns = numberOfColumns;
            this.PageSize = pageSize;
            this.PageMargin = pageMargin;
            // With no descriptors and no diagram, GetPageCount returns 0 and GetPage always
            // returns null for this form.
            this.pageDescriptors = Enumerable.Empty<RadDiagramPageDescriptor>();
            this.diagram = null;
        }

        internal RadDiagramPagesInfo(RadDiagram diagram, IEnumerable<RadDiagramPageDescriptor> pageDescriptors, int numberOfColumns, Size pageSize, Thickness pageMargin)
        {
            this.diagram = diagram;
            this.Pages = Enumerable.Empty<WriteableBitmap>();
            // A null descriptor list is normalised to empty, so GetPageCount returns 0 instead of
            // throwing.
            this.pageDescriptors = pageDescriptors == null ? Enumerable.Empty<RadDiagramPageDescriptor>() : pageDescriptors;
            this.NumberOfColumns = numberOfColumns;
            this.PageSize = pageSize;
            this.PageMargin = pageMargin;
        }

        public IEnumerable<WriteableBitmap> Pages { get; private set; }

        public int NumberOfColumns { get; private set; }

        public Size PageSize { get; private set; }

        public Thickness PageMargin { get; private set; }

        public Brush Background { get; set; }

        public double Dpi { get; set; }

        /// <summary>
        /// Renders the requested page on each call from the descriptor's Bounds, using the
        /// Background and Dpi values current at call time. It returns null when there is no diagram
        /// or the index is outside 0..count-1; for example, with 3 descriptors, index 3 gives null.
        /// </summary>
        public WriteableBitmap GetPage(int pageIndex)
        {
            WriteableBitmap pageContent = null;

            if (this.diagram != null)
            {

                if (0 <= pageIndex && pageIndex < this.GetPageCount())
                {
                    var pageDescriptor = this.pageDescriptors.ElementAt(pageIndex);
                    pageContent = DiagramExtensions.CreateDiagramImage(this.diagram, pageDescriptor.Bounds, default(Size), this.Background, default(Thickness), this.Dpi);
                }
            }

            return pageContent;
        }

        /// <summary>
        /// Counts descriptors, not bitmaps, so a page info built from bitmaps reports 0 pages.
        /// </summary>
        public int GetPageCount()
        {
            return this.pageDescriptors.Count();
        }
    }

    public static class DiagramExtensions
    {

        public static Point GetTransformedPoint(this RadDiagram diagram, Point point)
        {
            return diagram.TransformationService.TransformToOriginal(point);
        }

        /// <summary>
        /// Delegates the page layout to RadDiagramPrintUtils.CalculatePages with the given page
        /// size and margin.
        /// </summary>
        public static RadDiagramPagesInfo CalculatePages(this RadDiagram diagram, Size pageSize, Thickness pageMargin)
        {
            var pagesInfo = RadDiagramPrintUtils.CalculatePages(diagram, pageSize, pageMargin);

            return pagesInfo;
        }

        public static WriteableBitmap CreateDiagramImage(this RadDiagram diagram, Rect enclosingBounds, Size returnImageSize = default(Size), Brush backgroundBrush = null, Thickness margin = default(Thickness), double dpi = 96)
        {
            return diagram.CreateDiagramImage(enclosingBounds, returnImageSize, backgroundBrush, margin, dpi);
        }
    }
}
