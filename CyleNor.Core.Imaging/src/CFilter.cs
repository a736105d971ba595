/*
 * Applies pixel filters to System.Drawing bitmaps by locking their bits and walking the raw bytes
 * row by row, either through pointers or through a managed copy. Edge detection first averages
 * every pixel to gray in place. It then runs a horizontal 3x3 kernel on the image and a vertical
 * one on a clone, and merges both results into an inverted gradient magnitude written back into
 * the caller's bitmap. The Shade overloads return a new, half-transparent bitmap and leave the
 * input untouched. Thumbnail scales an image into a canvas of fixed size while keeping its aspect
 * ratio.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Bildfilter
    /// </summary>
    public static class CFilter
    {
        #region Edge Detect
        /// <summary>
        /// Weights of a 3x3 neighbourhood named by position around the centre pixel, plus the
        /// divisor Factor and the additive Offset that Conv3x3 applies after summing. The defaults
        /// (Pixel 1, Factor 1, all other weights 0) copy the centre value unchanged.
        /// </summary>
        private class ConvMatrix
        {
            /// <summary>
            /// Sets only the nine position weights; Factor and Offset keep their values.
            /// </summary>
            public void SetAll(int nVal)
            {
                TopLeft = TopMid = TopRight = MidLeft = Pixel = MidRight = BottomLeft = BottomMid = BottomRight = nVal;
            }
            public int TopLeft;
            public int TopMid;
            public int TopRight;
            public int MidLeft;
            public int Pixel = 1;
            public int MidRight;
            public int BottomLeft;
            public int BottomMid;
            public int BottomRight;
            /// <summary>
            /// Integer divisor of the weighted sum; Conv3x3 refuses a value of 0.
            /// </summary>
            public int Factor = 1;
            public int Offset;
        }
        #region VARIABLES AND CONSTANTS
        /// <summary>
        /// Byte index of each channel inside a 32bppArgb pixel, which GDI+ stores in memory as
        /// blue, green, red, alpha; the Shade loops match a byte's position modulo 4 against these.
        /// </summary>
        const int COLORCHANNEL_RED = 2;
        const int COLORCHANNEL_GREEN = 1;
        const int COLORCHANNEL_BLUE = 0;
        const int COLORCHANNEL_ALPHA = 3;
        #endregion
        /// <summary>
        /// Convolves b in place with m. Returns false without touching the image when Factor is 0,
        /// otherwise true.
        /// </summary>
        private static unsafe bool Conv3x3(Bitmap b, ConvMatrix m)
        {
            // Avoid divide by zero errors
            if (0 == m.Factor)
                return false;

            // Neighbours are read from this unmodified clone, so results already written into b
            // never feed into later pixels.
            Bitmap bSrc = (Bitmap)b.Clone();

            // The 24bpp lock gives three bytes per pixel in blue, green, red order.
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
                                  ImageLockMode.ReadWrite,
                                  PixelFormat.Format24bppRgb);
            BitmapData bmSrc = bSrc.LockBits(new Rectangle(0, 0, bSrc.Width, bSrc.Height),
                                  ImageLockMode.ReadWrite,
                                  PixelFormat.Format24bppRgb);

            int stride = bmData.Stride;
            int stride2 = stride * 2;
            System.IntPtr Scan0 = bmData.Scan0;
            System.IntPtr SrcScan0 = bmSrc.Scan0;

            byte* p = (byte*)(void*)Scan0;
            byte* pSrc = (byte*)(void*)SrcScan0;

            // Padding bytes after each row's pixel data, because stride is rounded up; for
            // example, a width of 10 gives 30 bytes of pixels, and a stride of 32 leaves 2.
            int nOffset = stride - b.Width * 3;
            // The window is placed Width-2 times per row and Height-2 times per column, so the
            // outermost rows and columns are never written and keep their previous values.
            int nWidth = b.Width - 2;
            int nHeight = b.Height - 2;

            for (int y = 0; y < nHeight; ++y)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    int nPixel;
                    // Only byte 2 of each pixel (red) is read: offsets 2, 5 and 8 are the three
                    // pixels of a window row, and stride and stride2 reach the next two rows. This
                    // relies on gray input, which EdgeDetectConvolution prepares. The sum is
                    // divided by Factor with integer division, and then Offset is added.
                    nPixel = ((((pSrc[2] * m.TopLeft) +
                              (pSrc[5] * m.TopMid) + (pSrc[8] * m.TopRight) +
                              (pSrc[2 + stride] * m.MidLeft) + (pSrc[5 + stride] * m.Pixel) +
                              (pSrc[8 + stride] * m.MidRight) +
                              (pSrc[2 + stride2] * m.BottomLeft) + (pSrc[5 + stride2] * m.BottomMid) +
                              (pSrc[8 + stride2] * m.BottomRight)) / m.Factor) + m.Offset);

                    // Clamping drops negative responses to 0, so each kernel marks only one
                    // direction of change; with the first Sobel kernel, a left column of 200 and a
                    // right column of 50 give 200+400+200-50-100-50 = 600, which becomes 255,
                    // while the mirrored case gives -600, which becomes 0.
                    if (nPixel < 0) nPixel = 0;
                    if (nPixel > 255) nPixel = 255;

                    // The result goes into all three bytes of the pixel at the window centre, one
                    // row down and one pixel right, which keeps it gray.
                    p[5 + stride] = (byte)nPixel;
                    p[4 + stride] = (byte)nPixel;
                    p[3 + stride] = (byte)nPixel;

                    p += 3;
                    pSrc += 3;
                }
                p += nOffset;
                pSrc += nOffset;
            }

            b.UnlockBits(bmData);
            bSrc.UnlockBits(bmSrc);
            bSrc.Dispose();

            return true;
        }
        /// <summary>
        /// perform an edge detect (sobel, prewitt or Kirsh)
        /// You can call this procedure repeatedly for stronger filtering
        /// </summary>
        /// <param name="p_Bmp">source image on top of destination for screen display</param>
        /// <param name="p_Type">Type of edge detection 0=sobel, 1=prewitt, 2=kirsh</param>
        /// <param name="p_Threshold">0=Full processing, >0 threshold anti alias. edges are masked <255</param>
        public static unsafe void EdgeDetectConvolution(Bitmap p_Bmp, EFilterType p_Type, byte p_Threshold)
        {
            // Pixel neighbour matrix
            ConvMatrix m = new ConvMatrix();

            // Converts the caller's bitmap to gray first, because Conv3x3 reads only one channel;
            // cloning afterwards gives both passes the same gray input.
            B_WConverter(p_Bmp);
            Bitmap bTemp = (Bitmap)p_Bmp.Clone();

            // First kernel pair member, responding to change from left to right. Each set of
            // weights sums to zero (for Kirsh, three 5s and five -3s give 15 - 15), so uniform
            // areas yield 0. An unlisted type leaves the default copying matrix. Factor stays 1,
            // so the ignored result of Conv3x3 is true.
            switch (p_Type)
            {
                case EFilterType.EDGE_DETECT_SOBEL:
                    m.SetAll(0);
                    m.TopLeft = m.BottomLeft = 1;
                    m.TopRight = m.BottomRight = -1;
                    m.MidLeft = 2;
                    m.MidRight = -2;
                    m.Offset = 0;
                    break;
                case EFilterType.EDGE_DETECT_PREWITT:
                    m.SetAll(0);
                    m.TopLeft = m.MidLeft = m.BottomLeft = -1;
                    m.TopRight = m.MidRight = m.BottomRight = 1;
                    m.Offset = 0;
                    break;
                case EFilterType.EDGE_DETECT_KIRSH:
                    //Kirsh
                    m.SetAll(-3);
                    m.Pixel = 0;
                    m.TopLeft = m.MidLeft = m.BottomLeft = 5;
                    m.Offset = 0;
                    break;
            }

            // process source image
            Conv3x3(p_Bmp, m);

            // The same kernels turned to respond to change from top to bottom; they are applied to
            // the clone, so each image holds one direction.
            switch (p_Type)
            {
                case EFilterType.EDGE_DETECT_SOBEL:
                    m.SetAll(0);
                    m.TopLeft = m.TopRight = 1;
                    m.BottomLeft = m.BottomRight = -1;
                    m.TopMid = 2;
                    m.BottomMid = -2;
                    m.Offset = 0;
                    break;
                case EFilterType.EDGE_DETECT_PREWITT:
                    m.SetAll(0);
                    m.BottomLeft = m.BottomMid = m.BottomRight = -1;
                    m.TopLeft = m.TopMid = m.TopRight = 1;
                    m.Offset = 0;
                    break;
                case EFilterType.EDGE_DETECT_KIRSH:
                    m.SetAll(-3);
                    m.Pixel = 0;
                    m.BottomLeft = m.BottomMid = m.BottomRight = 5;
                    m.Offset = 0;
                    break;
            }

            // process temp image
            Conv3x3(bTemp, m);

            // Both images are locked together to merge them pixel by pixel; bTemp is a clone and
            // has the same size.
            BitmapData bmData = p_Bmp.LockBits(new Rectangle(0, 0, p_Bmp.Width, p_Bmp.Height),
                                              ImageLockMode.ReadWrite,
                                              PixelFormat.Format24bppRgb);
            BitmapData bmTemp = bTemp.LockBits(new Rectangle(0, 0, p_Bmp.Width, p_Bmp.Height),
                                              ImageLockMode.ReadWrite,
                                              PixelFormat.Format24bppRgb);
            int stride = bmData.Stride;
            System.IntPtr Scan0 = bmData.Scan0;
            System.IntPtr SrcScan0 = bmTemp.Scan0;

            byte* p = (byte*)(void*)Scan0;
            byte* pTemp = (byte*)(void*)SrcScan0;

            int nOffset = stride - p_Bmp.Width * 3;
            int nWidth = p_Bmp.Width;
            int nHeight = p_Bmp.Height;

            int nPixel = 0;
            byte btemp = 0;

            for (int y = 0; y < nHeight; ++y)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    // Gradient magnitude from channel 0 of both images, where all channels are
                    // equal; for example, 180 and 240 give sqrt(32400 + 57600) = 300, which clamps
                    // to 255 and is written as 0 (black).
                    nPixel = ((int)Math.Sqrt((p[0] * p[0]) + (pTemp[0] * pTemp[0])));

                    // The threshold is a floor: with 30, a magnitude of 10 becomes 30 and is
                    // written as 225, so no output pixel is brighter than 255 minus the threshold.
                    // With 0, uniform areas come out white.
                    if (nPixel < p_Threshold) nPixel = p_Threshold;
                    if (nPixel > 255) nPixel = 255;

                    // Inversion draws edges dark on a white background.
                    btemp = (byte)(255 - nPixel);
                    p[0] = btemp;
                    p[1] = btemp;
                    p[2] = btemp;

                    p += 3;
                    pTemp += 3;
                }
                p += nOffset;
                pTemp += nOffset;
            }

            //bitmap verwenden
            p_Bmp.UnlockBits(bmData);
            bTemp.UnlockBits(bmTemp);

            bTemp.Dispose();
            bTemp = null;
        }
        #endregion

        /// <summary>
        /// convert a bitmap into bw
        /// </summary>
        /// <param name="bmp"></param>
        public static void B_WConverter(System.Drawing.Bitmap bmp)
        {
            // Replaces each pixel in place by the truncated average of its three color bytes,
            // working on a managed copy of the locked data.
            System.Drawing.Rectangle rt = new Rectangle(0, 0, bmp.Width, bmp.Height);
            PixelFormat imgPixelFormat = PixelFormat.Format24bppRgb;

            BitmapData bmpData = bmp.LockBits(rt, ImageLockMode.ReadWrite, imgPixelFormat);

            // The buffer covers the whole locked area, row padding included, so it can be copied
            // out and back in one block each.
            int bcount = bmpData.Stride * bmp.Height;
            byte[] byteData = new byte[bcount];

            int totalColor;
            IntPtr ptr = bmpData.Scan0;
            Marshal.Copy(ptr, byteData, 0, bcount);
            int stride = bmpData.Stride;
            for (int y = 0; y < bmp.Height; y++)
            {
                // rowEnd stops before the row padding, so padding bytes are left as they were.
                int rowEnd = y * stride + bmp.Width * 3;
                for (int i = y * stride; i < rowEnd; i += 3)
                {
                    totalColor = byteData[i + 0];
                    totalColor += byteData[i + 1];
                    totalColor += byteData[i + 2];
                    // Equal weights and integer division: (10 + 20 + 31) / 3 = 20.
                    byte x = (byte)(totalColor / 3);
                    byteData[i + 0] = x;
                    byteData[i + 1] = x;
                    byteData[i + 2] = x;
                }
            }
            // The data must be copied back before UnlockBits, or the bitmap keeps its old pixels.
            Marshal.Copy(byteData, 0, ptr, bcount);

            bmp.UnlockBits(bmpData);

        }
        /// <summary>
        /// produce a shaded image for drawings
        /// </summary>
        /// <param name="p_Image"></param>
        /// <returns></returns>
        public static unsafe Image Shade(System.Drawing.Bitmap p_Image)
        {
            // Works on a clone, so the input stays unchanged; the caller owns the returned image.
            Bitmap bTempImage = (Bitmap)p_Image.Clone();// the source image

            // The 32bppArgb lock gives four bytes per pixel in blue, green, red, alpha order.
            BitmapData bTempImageData = bTempImage.LockBits(new Rectangle(0, 0, bTempImage.Width, bTempImage.Height), // coordinates of the region to lock
                                            ImageLockMode.ReadWrite,//how the bitmap will be accessed
                                            PixelFormat.Format32bppArgb);//Original Pixel Format



            int nStride = bTempImageData.Stride; // length of a line 
            System.IntPtr Scan0 = bTempImageData.Scan0;
            int nOffset = nStride - bTempImage.Width * 4;
            int nWidth = bTempImage.Width * 4;
            int nPixel = 0;
            byte* p = (byte*)(void*)Scan0;
            for (int y = 0; y < bTempImage.Height; ++y)
            {
                // x counts bytes, not pixels, and p advances by one byte per step, so x % 4
                // selects the channel.
                for (int x = 0; x < nWidth; ++p, ++x)
                {
                    switch (x % 4)
                    {
                        case COLORCHANNEL_RED: break;

                        case COLORCHANNEL_GREEN: break;

                        case COLORCHANNEL_BLUE: break;
                        case COLORCHANNEL_ALPHA:
                            // Only alpha changes: 0 stays fully transparent and any other value
                            // becomes 128; the color bytes keep their values.
                            nPixel = (*p == 0) ? 0 : 128;
                            *p = (byte)nPixel;
                            break;
                    }

                }
                p += nOffset;
            }

            bTempImage.UnlockBits(bTempImageData);
            return bTempImage;
        }
        /// <summary>
        /// produce a shaded image for drawings
        /// </summary>
        /// <param name="p_Image">image</param>
        /// <param name="p_BackColor">color of the background to shade instead of transparent</param>
        /// <returns></returns>
        public static unsafe Image Shade(System.Drawing.Bitmap p_Image, Color p_BackColor)
        {
            // A new 32bppArgb bitmap is cleared to the back color and the image is drawn over it,
            // so areas that are transparent in the source take the back color and can be matched
            // below.
            Bitmap bTempImage = new Bitmap(p_Image.Width, p_Image.Height);

            using (Graphics grx = Graphics.FromImage(bTempImage))
            {
                //Background
                grx.Clear(p_BackColor);
                grx.DrawImage(p_Image, 0, 0, p_Image.Width, p_Image.Height);
            }

            // Red, green and blue of the back color; transparent holds the red part, and the back
            // color's alpha is not compared.
            byte transparent = p_BackColor.R;

            byte G = p_BackColor.G;

            byte B = p_BackColor.B;

            BitmapData bTempImageData = bTempImage.LockBits(new Rectangle(0, 0, bTempImage.Width, bTempImage.Height), // coordinates of the region to lock
                                            ImageLockMode.ReadWrite,//how the bitmap will be accessed
                                            PixelFormat.Format32bppArgb);//Original Pixel Format

            int nStride = bTempImageData.Stride; // length of a line 
            System.IntPtr Scan0 = bTempImageData.Scan0;
            byte* p = (byte*)(void*)Scan0;

            int nOffset = nStride - bTempImage.Width * 4;
            int nWidth = bTempImage.Width * 4;
            int nPixel = 0;
            // The flag carries across the bytes of one pixel: it is set at blue (byte 0), narrowed
            // at green and red, and read at alpha (byte 3). This depends on that byte order, not
            // on the order of the cases.
            bool transparentfield = false;
            for (int y = 0; y < bTempImage.Height; ++y)
            {
                for (int x = 0; x < nWidth; ++p, ++x)
                {
                    switch (x % 4)
                    {
                        case COLORCHANNEL_ALPHA:
                            // With a white back color, a pixel of 255,255,255 gets alpha 0 and one
                            // of 255,255,254 gets 128; pixels of the image itself that exactly
                            // match the back color also turn transparent.
                            nPixel = (*p == 0 || transparentfield) ? 0 : 128;
                            *p = (byte)nPixel;
                            break;
                        case COLORCHANNEL_BLUE:
                            transparentfield = B == *p;
                            break;
                        case COLORCHANNEL_GREEN:
                            transparentfield &= G == *p;
                            break;
                        case COLORCHANNEL_RED:
                            transparentfield &= transparent == *p;
                            break;
                    }
                }
                p += nOffset;
            }

            bTempImage.UnlockBits(bTempImageData);
            return bTempImage;
        }

        /// <summary>
        /// resize a picture for thumbnail view
        /// </summary>
        /// <param name="p_Source">source</param>
        /// <param name="p_Width">size x</param>
        /// <param name="p_Height">size y</param>
        /// <returns>reduced image</returns>
        public static Image Thumbnail(Image p_Source, int p_Width, int p_Height)
        {
            // The output has exactly the requested size; each ratio is the number of source pixels
            // per target pixel in one direction.
            Bitmap bReducedImage = new Bitmap(p_Width, p_Height);
            double Ratiox = (double)p_Source.Width / p_Width;
            double Ratioy = (double)p_Source.Height / p_Height;

            int offsetx = 0;
            int offsety = 0;
            int drawx = p_Width;
            int drawy = p_Height;
            // The larger ratio limits the size; the other direction is shrunk and centred. For a
            // 400x200 source in 100x100, Ratiox is 4 and Ratioy is 2, so drawy = 100*2/4 = 50 and
            // offsety = 25.
            if (Ratiox < Ratioy)
            {
                drawx = (int)(p_Width * Ratiox / Ratioy);
                offsetx = (p_Width - drawx) / 2;
            }
            else
            {
                drawy = (int)(p_Height * Ratioy / Ratiox);
                offsety = (p_Height - drawy) / 2;
            }

            using (Graphics grx = Graphics.FromImage(bReducedImage))
            {
                //Background
                grx.Clear(Color.Transparent);
                // Stripes the drawing leaves uncovered stay transparent from Clear.
                grx.DrawImage(p_Source, offsetx, offsety, drawx, drawy);
            }

            return bReducedImage;
        }
    }
}
