using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// load images including error handling
    /// </summary>
    public static class CImageLoader
    {
        /// <summary>
        /// Loads an image from a given path and file
        /// </summary>
        /// <param name="p_Path">the file path</param>
        /// <param name="p_FileName">the file name</param>
        /// <returns>Loaded image</returns>
        public static Image Load(string p_Path, string p_FileName)
        {
            string path = Path.Combine(p_Path, p_FileName);
            return Load(path);
        }
        /// <summary>
        /// Loads an image from a given full path and file
        /// </summary>
        /// <param name="p_FullFileName">path and file name</param>
        /// <returns>Loaded image</returns>
        public static Image Load(string p_FullFileName)
        {
            return LoadAndResizeIfRequired(p_FullFileName, false);
        }
        /// <summary>
        /// Loads an image from a given path and file
        /// </summary>
        /// <param name="p_Path">the file path</param>
        /// <param name="p_FileName">the file name</param>
        /// <returns>Loaded image</returns>
        public static Image LoadDpiAware(string p_Path, string p_FileName)
        {
            string path = Path.Combine(p_Path, p_FileName);
            return LoadDpiAware(path);
        }
        /// <summary>
        /// Loads an image from a given full path and file
        /// </summary>
        /// <param name="p_FullFileName">path and file name</param>
        /// <returns>Loaded image</returns>
        public static Image LoadDpiAware(string p_FullFileName)
        {
            return LoadAndResizeIfRequired(p_FullFileName, true);
        }
        /// <summary>
        /// Loads an image from a given full path and file
        /// </summary>
        /// <param name="p_FullFileName">path and file name</param>
        /// <param name="p_DpiAware">true if loaded image must respect the current DPI</param>
        /// <returns>Image loaded from source. In failover case a default image is returned</returns>
        private static Bitmap LoadAndResizeIfRequired(string p_FullFileName, bool p_DpiAware)
        {
            if (File.Exists(p_FullFileName))
            {
                Bitmap image;
                try
                {
                    image = LoadReleasingResources(p_FullFileName, p_DpiAware);
                }
                catch
                {
                    image = null;
                }
                if (image == null)
                {
                    /* GIF*/
                    if (Path.GetExtension(p_FullFileName) == ".gif")
                    {
                        p_FullFileName = Path.ChangeExtension(p_FullFileName, ".png");
                        image = LoadAndResizeIfRequired(p_FullFileName, p_DpiAware);
                    }
                    else
                    {
                        image = ErrorImage();
                    }
                }
                return image;
            }
            else
            {
                return ErrorImage();
            }
        }
        /// <summary>
        /// Loads an image from a given full path and file
        /// </summary>
        /// <param name="p_FullFileName">path and file name</param>
        /// <param name="p_DpiAware">true if loaded image must respect the current DPI</param>
        /// <returns>Loaded image</returns>
        private static Bitmap LoadReleasingResources(string p_FullFileName, bool p_DpiAware)
        {
            Bitmap resizedImage;
            using (FileStream fileStream = new FileStream(p_FullFileName, FileMode.Open, FileAccess.Read))
            {
                using (Image image = Image.FromStream(fileStream))
                {
                    if (p_DpiAware)
                    {
                        int scaledWidth = CConfiguration.Instance.Platform.GetScaledDimension(image.Width);
                        int scaledHeigth = CConfiguration.Instance.Platform.GetScaledDimension(image.Height);
                        resizedImage = new Bitmap(image, scaledWidth, scaledHeigth);
                    }
                    else
                    {
                        resizedImage = new Bitmap(image);
                    }
                }
            }
            return resizedImage;
        }
        /// <summary>
        /// Loads a default invalid image.
        /// </summary>
        /// <returns>An invalid image</returns>
        public static Bitmap ErrorImage()
        {
            //Idea from http://stackoverflow.com/questions/15755620/how-to-create-bitmap-programmatically/
            Bitmap ret = new Bitmap(24, 24);
            using (Graphics g = Graphics.FromImage(ret))
            {
                //Paint background red
                g.Clear(Color.Red);
                //Paint error symbol
                using (Pen pen = new Pen(Color.White, 2f))
                {
                    g.DrawLine(pen, 0, ret.Height, ret.Width, 0);
                    g.DrawLine(pen, 0, 0, ret.Width, ret.Height);
                }
            }
            return ret;
        }
    }
}
