/*
 * Draws a picture box that, when both an image and a zoom icon are set, stretches the zoom icon
 * over the lower-right part of the image and outlines the whole control with a border that is one
 * scaled pixel wide. The icon bitmap is disposed together with the control's managed resources, so
 * the control owns whatever bitmap is assigned to it.
 */
namespace Dallevia.MobileControls
{
    using System;
    using System.Drawing;
    using Dallevia.MobileControls.Abstracts;

    public class AppPictureBox : PictureBox
    {

        private Bitmap _ZoomIcon;
        public Bitmap ZoomIcon
        {
            get { return _ZoomIcon; }
            set { _ZoomIcon = value; }
        }
        
        protected override void OnDrawControl(Graphics g)
        {
            base.OnDrawControl (g);

            if (_ZoomIcon != null && Image != null)
            {
                Rectangle ImageRect = new Rectangle(0, 0, _ZoomIcon.Width, _ZoomIcon.Height);
                // The icon's size is a fixed fraction of the image, measured from the image and
                // not the control. For example, a 64x64 image gives a width of Floor(35.0) = 35
                // and a height of Floor(33.0) = 33, placed at (28, 30), so it ends one pixel
                // inside the image's corner.
                int Width = (int)Math.Floor(Image.Width * 0.546875);
                int Height = (int)Math.Floor(Image.Height * 0.515625);
                Rectangle IconRect = new Rectangle(Image.Width - Width - 1, Image.Height - Height - 1, Width, Height);
                g.DrawImage(_ZoomIcon, IconRect, ImageRect, GraphicsUnit.Pixel);
                using (Pen p = new Pen(Color.FromArgb(107, 178, 198), Utils.ScaleX(1)))
                    g.DrawRectangle(p, new Rectangle(0, 0, this.Width - Utils.ScaleX(1), this.Height - Utils.ScaleY(1)));
            }
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources ();
            Utils.DisposeObject(_ZoomIcon);
        }
    }
}
