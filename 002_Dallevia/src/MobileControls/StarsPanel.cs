/*
 * Shows a rating from 0 to 5 as five stars in a row. Each star is a square as wide as the panel is
 * high. Stars come from the halves of a bitmap when one is set, or otherwise are drawn as a filled
 * ten-point polygon. When ReadOnly is false, a click sets the rating from the star under the
 * pointer. The static DrawStars overloads draw the same row into any rectangle.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Dallevia.MobileControls
{
    public class StarsPanel : Label
    {
        /// <summary>
        /// Shared by all panels. While it equals Black, each bitmap draw replaces it with that
        /// bitmap's top-left pixel. After that, the first non-black key is kept for every later
        /// image.
        /// </summary>
        private static Color _TransparentKey = Color.Black;
        private Bitmap _Image;
        /// <summary>
        /// True by default, so clicks change nothing until it is cleared.
        /// </summary>
        private bool _ReadOnly = true;
        private int _Stars;

        public StarsPanel()
        {
            IsTransparent = true;
        }

        public Bitmap Image
        {
            get { return _Image; }
            set
            {
                // The previous bitmap is disposed, so the panel owns whatever is assigned.
                Utils.DisposeObject(_Image);
                _Image = value;

                if (_Image != null)
                    Invalidate();
            }
        }

        public int Stars
        {
            get { return _Stars; }
            set
            {
                // Values outside 0 to 5, or equal to the current value, are ignored: setting 7
                // leaves the rating unchanged and nothing repaints.
                if (_Stars != value && value >= 0 && value <= 5)
                {
                    this._Stars = value;
                    Repaint();
                    Refresh();
                }
            }
        }

        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; }
        }

        protected override void OnDrawControl(Graphics g)
        {
            DrawStars(g, Stars, ClientRectangle, Image);
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (!ReadOnly)
            {
                // The click becomes a one-pixel rectangle so it can be tested against each star's
                // square.
                Rectangle Rect = new Rectangle(e.X, e.Y, 1, 1);
                // Hit testing takes the stars as DrawStars lays them out: squares as wide as the
                // panel is high, side by side from the left.
                int StarWidth = Height;
                for (int i = 1; i <= 5; i++)
                {
                    Rectangle R = new Rectangle(StarWidth * (i - 1), 0, StarWidth, Height);
                    if (R.IntersectsWith(Rect))
                    {
                        // Clicking the star equal to the rating clears it to 0; otherwise the
                        // rating becomes that star's number. With rating 3, clicking the third
                        // star gives 0 and clicking the fifth gives 5. Clicks past the fifth
                        // square change nothing.
                        Stars = Stars == i ? 0 : i;
                        break;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        private static void DrawStar(Graphics g, Rectangle rect, bool empty, Bitmap Image)
        {
            if (Image != null)
            {
                // The bitmap holds two stars stacked vertically: the top half is taken for an
                // empty star and the bottom half for a filled one. This value is the source Y
                // offset.
                int fromX = empty ? 0 : Image.Height / 2;

                if (_TransparentKey == Color.Black)
                    _TransparentKey = Image.GetPixel(0, 0);

                ImageAttributes att = new ImageAttributes();
                // Pixels matching the key colour are left undrawn, so the background shows around
                // the star.
                att.SetColorKey(_TransparentKey, _TransparentKey);

                g.DrawImage(Image, 
                    rect, 
                    0, fromX, 
                    Image.Width, 
                    Image.Height / 2, 
                    GraphicsUnit.Pixel, att);
            }
            else
            {
                using (SolidBrush br = new SolidBrush(empty ? Color.White : Color.Yellow))
                {
                    using (Pen outer = new Pen(Color.Black, Utils.ScaleX(1)))
                    {
                        // Ten points alternate between star tips and inner corners on a 64-unit
                        // grid scaled to the rectangle. For a 32-square rectangle at the origin at
                        // scale 1, point 1 is (42·32/64, 19·32/64) = (21, 9). Empty stars fill
                        // white, filled ones yellow, both with a black outline.
                        Point[] Points = new Point[10];
                        Points[0].X = rect.X + rect.Width / 2;
                        Points[0].Y = rect.Y;
                        Points[1].X = rect.X + Utils.ScaleX(42) * rect.Width / Utils.ScaleX(64);
                        Points[1].Y = rect.Y + Utils.ScaleY(19) * rect.Height / Utils.ScaleY(64);
                        Points[2].X = rect.X + rect.Width;
                        Points[2].Y = rect.Y + Utils.ScaleY(22) * rect.Height / Utils.ScaleY(64);
                        Points[3].X = rect.X + Utils.ScaleX(48) * rect.Width / Utils.ScaleX(64);
                        Points[3].Y = rect.Y + Utils.ScaleY(38) * rect.Height / Utils.ScaleY(64);
                        Points[4].X = rect.X + Utils.ScaleX(52) * rect.Width / Utils.ScaleX(64);
                        Points[4].Y = rect.Y + rect.Height;
                        Points[5].X = rect.X + rect.Width / 2;
                        Points[5].Y = rect.Y + Utils.ScaleY(52) * rect.Height / Utils.ScaleY(64);
                        Points[6].X = rect.X + Utils.ScaleX(12) * rect.Width / Utils.ScaleX(64);
                        Points[6].Y = rect.Y + rect.Height;
                        Points[7].X = rect.X + rect.Width / 4;
                        Points[7].Y = rect.Y + Utils.ScaleY(38) * rect.Height / Utils.ScaleY(64);
                        Points[8].X = rect.X;
                        Points[8].Y = rect.Y + Utils.ScaleY(22) * rect.Height / Utils.ScaleY(64);
                        Points[9].X = rect.X + Utils.ScaleX(22) * rect.Width / Utils.ScaleX(64);
                        Points[9].Y = rect.Y + Utils.ScaleY(19) * rect.Height / Utils.ScaleY(64);

                        g.FillPolygon(br, Points);
                        g.DrawPolygon(outer, Points);
                    }
                }
            }
        }

        private static void DrawStar(Graphics g, Rectangle rect, bool empty)
        {
            DrawStar(g, rect, empty, null);
        }

        public static void DrawStars(Graphics g, int Stars, Rectangle Rect, Bitmap Image)
        {
            // Five squares of side Rect.Height need a width of five heights. With height 16 at X
            // 10, the stars start at 10, 26, 42, 58 and 74. A star is empty when Stars is below
            // its number, so Stars 2 fills the first two.
            int StarSide = Rect.Height;
            for (int i = 1; i <= 5; i++)
            {
                Rectangle r = new Rectangle(Rect.X + Rect.Height * (i - 1), Rect.Y, StarSide, StarSide);
                DrawStar(g, r, Stars < i, Image);
            }
        }

        public static void DrawStars(Graphics g, int Stars, Rectangle Rect)
        {
            DrawStars(g, Stars, Rect, null);
        }
    }
}
