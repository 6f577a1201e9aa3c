using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Shows its image at the top left corner, inside a thin border.
    /// </summary>
    public class PictureBox : BaseControl
    {
        private Bitmap _Image;

        public Bitmap Image
        {
            get { return _Image; }
            set
            {
                _Image = value;
                Repaint();
                Invalidate();
            }
        }

        public PictureBox()
        {
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override void OnDrawControl(Graphics g)
        {
            if (_Image != null)
                g.DrawImage(_Image, 0, 0, _Image.Width, _Image.Height);

            using (Pen pen = new Pen(Color.Silver))
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        protected override void ReleaseManagedResources()
        {
            Utils.DisposeObject(_Image);
            base.ReleaseManagedResources();
        }
    }
}
