/*
 * Downloads images into a cache folder as PNG files and reuses a cached file when one exists. One
 * Download form asks the service for an application image at a given size; the other fetches any
 * image URL. Load runs the first form and opens the cached file as a Bitmap. Failures return null
 * or an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace Dallevia.Communication
{
    public class ImageDownloader
    {
        public const int DEFAULT_IMAGE_WIDTH = 168;
        public const int DEFAULT_IMAGE_HEIGHT = 206;

        /// <summary>
        /// Returns null on any failure, including a failed download or a file that cannot be
        /// decoded.
        /// </summary>
        public static Bitmap Load(string UniqueName, System.Drawing.Size Size, string CacheFolder)
        {
            Bitmap image = null;
            try
            {
                string localname = Download(UniqueName, Size, CacheFolder);
                if (!string.IsNullOrEmpty(localname) && File.Exists(localname))
                {
                    image = new Bitmap(localname);
                }
            }
            catch (Exception)
            {
            }
            return image;
        }
        public static string Download(string UniqueName, Size Size, string CacheFolder)
        {
            // A missing name or folder yields an empty string without any request.
            if (string.IsNullOrEmpty(UniqueName) || string.IsNullOrEmpty(CacheFolder))
            {
                return string.Empty;
            }
            // A name with a directory part, such as a\b, is rejected, so the file always lands
            // directly in CacheFolder.
            if (System.IO.Path.GetFileName(UniqueName) != UniqueName)
            {
                return string.Empty;
            }
            // The cache name includes the size; e.g. name "app" at 168x206 becomes
            // "app_168x206.png" in CacheFolder.
            string localname = string.Format("{0}_{1}x{2}.{3}", System.IO.Path.Combine(CacheFolder, UniqueName), Size.Width, Size.Height, "png");
            try
            {
                if (File.Exists(localname))
                {
                    return localname;
                }

                WebService request = new WebService();
                request.Parameters.Add("unique_name", UniqueName);
                request.Parameters.Add("x", Size.Width.ToString());
                request.Parameters.Add("y", Size.Height.ToString());
                request.Send(Constants.RequestURLs.ApplicationImage, true);
                // The downloaded bytes are decoded and saved again as PNG. A null result or
                // undecodable data ends in the catch and returns an empty string.
                using (MemoryStream m = new MemoryStream(request.Result as byte[]))
                {
                    using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(m))
                    {
                        image.Save(localname, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception)
            {
                localname = string.Empty;
            }
            return localname;
        }
        public static string Download(string ImageUrl, string CacheFolder)
        {
            if (string.IsNullOrEmpty(ImageUrl) || string.IsNullOrEmpty(CacheFolder))
            {
                return string.Empty;
            }
            // The cache name is the URL's file name without its extension plus ".png"; e.g.
            // ".../banner.jpg" becomes "banner.png". URLs with the same file name therefore share
            // one cache file.
            string filename = System.IO.Path.GetFileNameWithoutExtension(ImageUrl);
            string localname = string.Format("{0}.{1}", System.IO.Path.Combine(CacheFolder, filename), "png");
            try
            {
                if (File.Exists(localname))
                {
                    return localname;
                }
                // The wait cursor shows only during the fetch. The finally restores the default
                // cursor on success, failure and a cache hit.
                Cursor.Current = Cursors.WaitCursor;

                WebService request = new WebService();
                request.Send(ImageUrl, true);
                using (MemoryStream m = new MemoryStream(request.Result as byte[]))
                {
                    using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(m))
                    {
                        image.Save(localname, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception)
            {
                localname = string.Empty;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return localname;

        }
    }

}
