/*
 * A button that cannot take focus and closes the main form when pressed. It draws an optional
 * bitmap from its top-left corner. The Image setter takes ownership: it disposes the old bitmap
 * whenever a new value is set, including null, and ReleaseManagedResources disposes the current
 * one by setting null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    public class CloseButton : Button
    {
        private Bitmap _Image;

        public Bitmap Image
        {
            get
            {
                return _Image;
            }
            set
            {
                // The old bitmap is disposed, so callers must not use it after replacing it.
                Utils.DisposeObject(_Image);
                _Image = value;

                // Setting null disposes the old image but triggers no repaint.
                if (_Image != null)
                {
                    this.Repaint();
                    Invalidate();
                }
            }
        }

        public CloseButton()
            : base()
        {
            CanGetFocus = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // MainForm.Close(false) runs before the base handler sees the press.
            MainForm.Close(false);
            base.OnMouseDown(e);
        }

        protected override void OnDrawControl(Graphics g)
        {
            if (_Image != null)
            {
                Rectangle sr = new Rectangle();
                Rectangle dr = new Rectangle();

                sr.Width = _Image.Width;
                sr.Height = _Image.Height;

                // The image is halved at most once. For example, a 64-pixel-high image on a
                // 40-pixel button is drawn 32 pixels high. An image no taller than the button is
                // drawn at full size.
                int n = 1;
                if (_Image.Height > Height)
                    n++;

                dr.Width = _Image.Width / n;
                dr.Height = _Image.Height / n;

                g.DrawImage(_Image, dr, sr, GraphicsUnit.Pixel);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Going through the setter disposes the current bitmap.
            Image = null;
            base.ReleaseManagedResources();
        }
    }
}
