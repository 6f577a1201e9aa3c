/*
 * Holds an image ad's bitmap and click URL, and frees the bitmap when disposed.
 */
using System;

using Dallevia.Web;

namespace Dallevia.Communication.Ads
{
    public class ImageAdResult : IDisposable
    {

        #region Properties

        private System.Drawing.Bitmap _Image;
        public System.Drawing.Bitmap Image { get { return _Image; } }

        private string _ActionUrl;
        public string ActionUrl { get { return _ActionUrl; } }

        public bool IsEmpty
        {
            get
            {
                // An ad counts as empty when either the image or the link is missing.
                return Image == null || string.IsNullOrEmpty(ActionUrl);
            }
        }

        #endregion

        public ImageAdResult(string ActionUrl, System.Drawing.Bitmap Image)
        {
            this._Image = Image;
            this._ActionUrl = ActionUrl;
        }

        public static ImageAdResult Empty
        {
            get
            {
                // Each read builds a new empty instance, so instances never share state.
                return new ImageAdResult(null, null);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only the bitmap is disposed; a null image is skipped.
            if(_Image != null)
            {
                _Image.Dispose();
            }
        }

        #endregion
    }

}
