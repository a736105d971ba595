/*
 * Encodes an image into a byte array, but only for JPEG. The private lookup finds the codec whose
 * FormatID equals the format's Guid. The public method then saves the image through that codec, at
 * a fixed quality, into a memory stream. For any other format, or when no codec matches, the
 * result is null.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// utilities converstsions for images
    /// </summary>
    public static class CImageConverter
    {
        /// <summary>
        /// convert into stream
        /// </summary>
        /// <param name="p_Image">image to convert</param>
        /// <returns></returns>
        public static byte[] ImageToByteArr(Image p_Image, ImageFormat p_Format)
        {
            // Stays null unless the JPEG branch runs, so callers get null for every other format.
            byte[] resultByteArr = null;

            ImageCodecInfo myImageCodecInfo = GetEncoder(p_Format);
            //Param is an alias for the class EncoderParameters
            //Encoder is In the namespace System.Drawing.Imaging
            if (myImageCodecInfo != null && p_Format == ImageFormat.Jpeg)
            {
                Encoder myEncoder = Encoder.Quality;
                using (EncoderParameters myEncoderParameters = new EncoderParameters(1))
                {
                    // Quality 80 on the 0 to 100 JPEG scale; the parameter collection was created
                    // with exactly one slot, index 0.
                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 80L);
                    myEncoderParameters.Param[0] = myEncoderParameter;

                    using (MemoryStream memstream = new MemoryStream())
                    {
                        p_Image.Save(memstream, myImageCodecInfo, myEncoderParameters);
                        resultByteArr = memstream.ToArray();
                    }
                }
            }

            return resultByteArr;
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Walks the list returned by GetImageDecoders and returns the first entry whose
            // FormatID matches; null if none does.
            ImageCodecInfo[] imgcodecinfo = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in imgcodecinfo)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
