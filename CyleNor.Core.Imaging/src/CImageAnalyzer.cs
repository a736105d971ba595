using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// image analzer functionality
    /// </summary>
    public static class CImageAnalyzer
    {
        #region VARIABLES AND CONSTANTS
        const int COLORCHANNEL_RED = 2;
        const int COLORCHANNEL_GREEN = 1;
        const int COLORCHANNEL_BLUE = 0;
        const int COLORCHANNEL_ALPHA = 3;

        #endregion

        /// <summary>
        /// calculate image brightness level (middle of image)
        /// </summary>
        /// <param name="p_Image">image to be processed</param>
        /// <param name="p_AreaSize">size of processing area</param>
        /// <returns>image brightness level</returns>
        public static float GetImageBrightness(Bitmap p_Image, int p_AreaSize)
        {
            if (p_Image != null)
            {
                float maxbrightness = 0.0f;

                int xstart = (p_Image.Width - p_AreaSize) / 2;
                int xend = xstart + p_AreaSize;

                int ystart = (p_Image.Height - p_AreaSize) / 2;
                int yend = ystart + p_AreaSize;
                try
                {
                    for (int y = ystart; y < yend; y++)
                    {
                        for (int x = xstart; x < xend; x++)
                        {
                            Color cTmpPixelColor = p_Image.GetPixel(x, y);
                            maxbrightness += cTmpPixelColor.GetBrightness();
                        }
                    }
                }
                catch
                {
                    return 0.5f;
                }

                return maxbrightness / (p_AreaSize * p_AreaSize);
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// goes directly with memory handle to the image rather than using GetPixel
        /// whic hes 80% faster than the original indirect method
        /// </summary>
        /// <param name="p_Image"></param>
        /// <param name="p_AreaSize"></param>
        /// <returns></returns>
        public static unsafe byte GetFastImageBrightness(Bitmap p_Image, int p_AreaSize)
        {
            BitmapData bmData = p_Image.LockBits(new Rectangle(0, 0, p_Image.Width, p_Image.Height),
                                  ImageLockMode.ReadWrite,
                                  System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            int nStride = bmData.Stride;
            System.IntPtr Scan0 = bmData.Scan0;

            int lPixel = 0;
            int nWidth = p_Image.Width;
            int fx = (nWidth - p_AreaSize) / 2;
            int end = fx + p_AreaSize;

            int offset = fx * 4;

            int fy = (p_Image.Height - p_AreaSize) / 2;
            int endy = fy + p_AreaSize;


            for (int y = fy; y < endy; y++)
            {
                int tline = y * nStride + offset;
                byte* start = (byte*)(void*)Scan0 + tline;
                for (int x = fx; x < end; x++)
                {
                    int total = (start[COLORCHANNEL_RED] + start[COLORCHANNEL_RED] + start[COLORCHANNEL_RED] + start[COLORCHANNEL_BLUE] + start[COLORCHANNEL_GREEN] + start[COLORCHANNEL_GREEN] + start[COLORCHANNEL_GREEN] + start[COLORCHANNEL_GREEN]);
                    //average, for whatever reason this gives the best approximated result
                    //here we spare away 25% of the processing time
                    lPixel += (total >> 3);

                    start += 4;
                }
            }

            p_Image.UnlockBits(bmData);

            return (byte)(lPixel / p_AreaSize / p_AreaSize);
        }
    }
}
