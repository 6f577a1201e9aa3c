using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Box image with a tick when checked, and the text beside it; a tap or Space toggles it.
    /// </summary>
    public class Checkbox : Label
    {
        private Bitmap _Image;
        private bool _Checked;

        public Bitmap Image
        {
            get { return _Image; }
            set
            {
                Utils.DisposeObject(_Image);
                _Image = value;
                Repaint();
                Invalidate();
            }
        }

        public bool Checked
        {
            get { return _Checked; }
            set
            {
                _Checked = value;
                Repaint();
                Invalidate();
            }
        }

        public Checkbox()
        {
            SetStyle(ControlStyles.Selectable, true);
        }

        protected override void OnDrawControl(Graphics g)
        {
            int side = Height - Utils.ScaleY(8);
            Rectangle box = new Rectangle(TextOffset, (Height - side) / 2, side, side);

            if (_Image != null)
                g.DrawImage(_Image, box);
            using (Pen pen = new Pen(Focused ? Color.SteelBlue : Color.Gray))
                g.DrawRectangle(pen, box);

            if (_Checked)
            {
                using (Pen pen = new Pen(ForeColor, Utils.ScaleX(2)))
                    g.DrawLines(pen, new Point[] {
                        new Point(box.Left + side / 5, box.Top + side / 2),
                        new Point(box.Left + side * 2 / 5, box.Bottom - side / 5),
                        new Point(box.Right - side / 5, box.Top + side / 5) });
            }

            Rectangle rect = TextRectangle;
            rect.X = box.Right + Utils.ScaleX(4);
            rect.Width = Width - rect.X;
            DrawText(g, rect);
        }

        protected override void OnClick(EventArgs e)
        {
            Focus();
            Checked = !Checked;
            base.OnClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                Checked = !Checked;
            base.OnKeyUp(e);
        }

        protected override void ReleaseManagedResources()
        {
            Image = null;
            base.ReleaseManagedResources();
        }
    }
}
