/*
 * Splits the diagram's enclosing bounds into a grid of equal page rectangles, each the page size
 * minus margins, rounded down. The grid origin snaps to a multiple of that size at or before the
 * bounds' top-left corner, and pages are listed row by row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    internal static class RadDiagramPrintUtils
    {
        internal static RadDiagramPagesInfo CalculatePages(RadDiagram diagram, Size pageSize, Thickness pageMargin)
        {
            // Margins larger than the page clamp the content size to zero.
            var width = pageSize.Width - pageMargin.Left - pageMargin.Right < 0 ? 0 : pageSize.Width - pageMargin.Left - pageMargin.Right;
            var height = pageSize.Height - pageMargin.Top - pageMargin.Bottom < 0 ? 0 : pageSize.Height - pageMargin.Top - pageMargin.Bottom;

            var size = new Size(Math.Floor(width), Math.Floor(height));
                       
            var bounds = diagram.CalculateEnclosingBounds(true, true);

            // This gives a non-negative remainder even for negative X; for example, X = -250 and
            // width 100 give mod = -50, x = 50, and an origin of -300.
            double mod = bounds.X % size.Width;
            double x = mod >= 0 ? mod : (size.Width + mod);
            double y = bounds.Y % size.Height;
            double y1 = y >= 0 ? y : (size.Height + y);

            double X = bounds.X - x;
            double Y = bounds.Y - y1;

            // Extends the bounds up and left so the grid starts on a page boundary.
            bounds.Union(new Point(X, Y));

            double pagesHeight = bounds.Height / size.Height;
            double pagesWidth = bounds.Width / size.Width;
            // Ceiling adds a partial last row or column, and a non-finite ratio counts as zero
            // pages.
            int higher = Utils.IsNanOrInfinity(pagesHeight) ? 0 : (int)Math.Ceiling(pagesHeight);
            int wider = Utils.IsNanOrInfinity(pagesWidth) ? 0 : (int)Math.Ceiling(pagesWidth);

            var pages = new List<RadDiagramPageDescriptor>();

            for (int i = 0; i < higher; i++)
            {
                for (int j = 0; j < wider; j++)
                {
                    double dx = bounds.X + j * size.Width;
                    double dy = bounds.Y + i * size.Height;

                    var pageBounds = new Rect(dx, dy, size.Width, size.Height);
                    var page = new RadDiagramPageDescriptor(pageBounds);
                    pages.Add(page);
                }
            }

            var pagesInfo = new RadDiagramPagesInfo(diagram, pages, wider, pageSize, pageMargin);

            return pagesInfo;
        }
    }
}
