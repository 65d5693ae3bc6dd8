/*
 * Produces bitmaps for the diagram: CreateWriteableBitmap renders a rectangular region of a UI
 * element, grown by a margin, into a WriteableBitmap of a requested size and DPI, and ImageFromDib
 * turns raw device-independent bitmap bytes into a frozen BitmapImage. The render path first
 * checks its inputs with IsBoundsValid and IsSizeValid. It then scales the region onto the target
 * size and paints it through a VisualBrush into a DrawingVisual, which RenderTargetBitmap
 * rasterizes. The DIB path reads the info header with BinaryStructConverter, builds a matching
 * file header and puts it in front of the bytes so the standard BMP decoder can read the stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Provides utility methods for creating bitmap representations of a <see cref="UIElement"/>.
    /// </summary>
    public static class BitmapUtils
    {
        /// <summary>
        /// Method for creating <see cref="WriteableBitmap"/> representation of given <see cref="UIElement"/>.
        /// </summary>
        /// <param name="element">The <see cref="UIElement"/> to be represented as bitmap.</param>
        /// <param name="enclosingBounds">The <see cref="UIElement"/> bounds.</param>
        /// <param name="returnImageSize">The returned image size.</param>
        /// <param name="backgroundBrush">The background of the image.</param>
        /// <param name="margin">The margin of the image relative to <paramref name="element"/>.</param>
        /// <param name="dpi">The wanted image dpi.</param>
        /// <returns>The method returns the <see cref="WriteableBitmap"/> or null if the element, bounds or size are not valid.</returns>
        public static WriteableBitmap CreateWriteableBitmap(
            UIElement element,
            Rect enclosingBounds,
            Size returnImageSize,
            Brush backgroundBrush,
            Thickness margin,
            double dpi = 96)
        {
            // The margin-grown area is the region actually captured, and it becomes the output
            // size when none is requested, so it is validated on its own as well.
            Rect bounds = enclosingBounds.InflateRect(margin);

            // Only null, NaN or infinite values are rejected here; zero or negative requested
            // sizes pass and are handled below.
            if (element == null || !IsBoundsValid(enclosingBounds) || !IsSizeValid(returnImageSize) || !IsBoundsValid(bounds))
            {
                return null;
            }

            // A non-positive requested dimension falls back to the captured area, e.g. requested
            // 0x0 with bounds 200x100 yields a 200x100 image at 96 dpi.
            if (returnImageSize.Width <= 0d || returnImageSize.Height <= 0d)
            {
                returnImageSize = bounds.ToSize();
            }

            // Maps the captured area onto the requested size, e.g. bounds 400x200 and requested
            // 200x100 give a scale of 0.5 on both axes; when both bounds dimensions are zero it
            // keeps the identity scale.
            var translateTransform = new ScaleTransform();
            if (bounds.Width > 0d || bounds.Height > 0d)
            {
                translateTransform.ScaleX = returnImageSize.Width / bounds.Width;
                translateTransform.ScaleY = returnImageSize.Height / bounds.Height;
            }

            dpi = CoerceDpi(dpi);
            // Pixel dimensions grow with DPI and are truncated to integers, e.g. 200x100 at 144
            // dpi gives a rate of 1.5 and 300x150 pixels.
            double rate = dpi / 96.0;
            int width = (int)(returnImageSize.Width * rate);
            int height = (int)(returnImageSize.Height * rate);

            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(translateTransform);

            // The absolute Viewbox picks exactly the bounds region of the element, and
            // Stretch.None keeps it at its own scale so the pushed transform alone does the
            // resizing.
            VisualBrush elementBrush = new VisualBrush(element) { Stretch = Stretch.None, Viewbox = bounds, ViewboxUnits = BrushMappingMode.Absolute };
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // Pushed before drawing so that both the background and the element rectangles are
                // scaled.
                drawingContext.PushTransform(transformGroup);
                if (backgroundBrush != null)
                {
                    // Painted first so the element brush draws over it.
                    drawingContext.DrawRectangle(backgroundBrush, null, new Rect(new Point(0, 0), bounds.ToSize()));
                }

                drawingContext.DrawRectangle(elementBrush, null, new Rect(new Point(0, 0), bounds.ToSize()));
            }

            // Pbgra32 keeps alpha, so areas without a background brush stay transparent.
            var rendering = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
            rendering.Render(drawingVisual);
            var writeable = new WriteableBitmap(rendering);

            return writeable;
        }

        /// <summary>
        /// Expects the stream to hold an info header, an optional color table and the pixel data,
        /// and returns null for a null stream.
        /// </summary>
        internal static BitmapImage ImageFromDib(MemoryStream ms)
        {
            if (ms != null)
            {
                // Reads from the stream's current position, so the caller positions it at the
                // start.
                byte[] inBytes = new byte[ms.Length];
                ms.Read(inBytes, 0, inBytes.Length);

                // Copies exactly the header's marshalled size from the array start; an array
                // shorter than that makes Marshal.Copy throw.
                BitmapInfoHeader header = BinaryStructConverter.FromByteArray<BitmapInfoHeader>(inBytes);

                int fileHeaderSize = Marshal.SizeOf(typeof(BitmapFileHeader));
                int infoHeaderSize = header.Size;
                // With the 14-byte file header, a 40-byte info header and 30000 bytes of pixels,
                // the file size is 30054.
                int fileSize = fileHeaderSize + header.Size + header.SizeImage;

                var fileHeader = new BitmapFileHeader
                                     {
                                         Type = BitmapFileHeader.BM, 
                                         Size = fileSize, 
                                         Reserved1 = 0, 
                                         Reserved2 = 0, 
                                         OffBits = fileHeaderSize + infoHeaderSize + (header.ClrUsed * 4), 
                                     };

                byte[] bytes = BinaryStructConverter.ToByteArray(fileHeader);

                MemoryStream mem = new MemoryStream();

                // Only the 14 header bytes are written, followed by the whole original buffer,
                // giving a complete BMP stream.
                mem.Write(bytes, 0, fileHeaderSize);
                mem.Write(inBytes, 0, inBytes.Length);
                // Rewound so the decoder starts reading at the file header.
                mem.Seek(0, SeekOrigin.Begin);

                BitmapImage image = new BitmapImage();

                image.BeginInit();
                // Only the width is set, so the decoded height follows the source aspect ratio.
                image.DecodePixelWidth = 1024;
                // OnLoad reads the whole stream during EndInit, so the image does not depend on
                // the memory stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = mem;
                image.EndInit();

                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();

                return image;
            }

            return null;
        }

        private static bool IsBoundsValid(Rect bounds)
        {
            if (bounds.Width.IsNanOrInfinity() || bounds.Height.IsNanOrInfinity() || bounds.X.IsNanOrInfinity() || bounds.Y.IsNanOrInfinity())
            {
                return false;
            }

            return true;
        }

        private static bool IsSizeValid(Size size)
        {
            if (size.Width.IsNanOrInfinity() || size.Height.IsNanOrInfinity())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Falls back to 96 for zero, negative, NaN or infinite input, e.g. -1 becomes 96 while 300
        /// stays 300.
        /// </summary>
        private static double CoerceDpi(double dpi)
        {
            double baseDpi = 96.0;
            if (dpi > 0 && !dpi.IsNanOrInfinity())
            {
                baseDpi = dpi;
            }
            return baseDpi;
        }
        /// <summary>
        /// Moves structs to and from bytes through a temporary unmanaged buffer that the finally
        /// blocks free even when copying throws.
        /// </summary>
        private static class BinaryStructConverter
        {
            /// <summary>
            /// Converts the given byte array into the specified struct
            /// </summary>
            /// <typeparam name="T">The resulting struct type</typeparam>
            /// <param name="bytes">The byte array containing the struct data</param>
            /// <returns>The struct stored in the byte array</returns>
            public static T FromByteArray<T>(byte[] bytes) where T : struct
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    int size = Marshal.SizeOf(typeof(T));
                    ptr = Marshal.AllocHGlobal(size);
                    Marshal.Copy(bytes, 0, ptr, size);
                    object obj = Marshal.PtrToStructure(ptr, typeof(T));
                    return (T)obj;
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }

            /// <summary>
            /// Converts a struct to a byte array
            /// </summary>
            /// <typeparam name="T">The struct type</typeparam>
            /// <param name="obj">The struct object to convert</param>
            /// <returns>The byte array representing the struct</returns>
            public static byte[] ToByteArray<T>(T obj) where T : struct
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    int size = Marshal.SizeOf(typeof(T));
                    ptr = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(obj, ptr, true);
                    byte[] bytes = new byte[size];
                    Marshal.Copy(ptr, bytes, 0, size);
                    return bytes;
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        }

        /// <summary>
        /// Pack 2 keeps the layout at 14 bytes with no padding after the 2-byte Type field; default
        /// packing would move Size to offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct BitmapFileHeader
        {
            /// <summary>
            /// Written little-endian, this value yields the "BM" signature bytes at the start of
            /// the file.
            /// </summary>
            public const short BM = 0x4D42;
            public short Type;
            public int Size;
            public short Reserved1;
            public short Reserved2;
            public int OffBits;
        }

        /// <summary>
        /// Fields are only filled by marshalling; nine ints and two shorts give a 40-byte
        /// sequential layout.
        /// </summary>
        private struct BitmapInfoHeader
        {
            public readonly int Size;
            public readonly int Width;
            public readonly int Height;
            public readonly short Planes;
            public readonly short BitCount;
            public readonly int Compression;
            public readonly int SizeImage;
            public readonly int XPelsPerMeter;
            public readonly int YPelsPerMeter;
            public readonly int ClrUsed;
            public readonly int ClrImportant;
        }
    }
}
