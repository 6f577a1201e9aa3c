using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    public static class Utils
    {
        private static SizeF _ScaleFactor = new SizeF(1, 1);

        /// <summary>
        /// Screen resolution relative to 96 DPI; layouts are written for a 96 DPI screen.
        /// </summary>
        public static SizeF ScaleFactor
        {
            get { return _ScaleFactor; }
            set { _ScaleFactor = value; }
        }

        public static int ScaleX(int X)
        {
            return (int)(X * _ScaleFactor.Width);
        }

        public static int ScaleY(int Y)
        {
            return (int)(Y * _ScaleFactor.Height);
        }

        /// <summary>
        /// Disposes the object when it is disposable; errors are ignored.
        /// </summary>
        public static void DisposeObject(object Object)
        {
            IDisposable disposable = Object as IDisposable;
            if (disposable == null)
                return;

            try
            {
                disposable.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Size of the text in the control's font, wrapped at the width of Rect.
        /// </summary>
        public static Size MeasureString(Control Control, string Text, Rectangle Rect)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                return Size.Ceiling(g.MeasureString(Text, Control.Font, Math.Max(Rect.Width, 1)));
            }
        }
    }
}
