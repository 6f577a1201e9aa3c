using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Transparent text, with an optional shadow one pixel down and right.
    /// </summary>
    public class Label : BaseControl
    {
        private StringFormat _Format;
        private Color _ShadowColor = Color.Transparent;
        private int _TextOffset = Utils.ScaleX(2);

        public StringFormat Format
        {
            get { return _Format; }
        }

        public Color ShadowColor
        {
            get { return _ShadowColor; }
            set
            {
                _ShadowColor = value;
                Repaint();
                Invalidate();
            }
        }

        /// <summary>
        /// Space between the control's edges and its text.
        /// </summary>
        public int TextOffset
        {
            get { return _TextOffset; }
            set
            {
                _TextOffset = value;
                Repaint();
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the text from HTML, as HtmlToText gives it.
        /// </summary>
        public string HtmlText
        {
            set { Text = HtmlToText(value); }
        }

        public Label()
        {
            SetStyle(ControlStyles.Selectable, false);
            IsTransparent = true;

            _Format = new StringFormat();
            _Format.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Plain text of an HTML fragment: line breaks and paragraph ends become new lines, tags go
        /// and entities are decoded.
        /// </summary>
        public static string HtmlToText(string Html)
        {
            if (string.IsNullOrEmpty(Html))
                return string.Empty;

            string text = Regex.Replace(Html, @"\s+", " ");
            text = Regex.Replace(text, @"<\s*(br|/p|/div|/li|/h\d)[^>]*>\s*", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return Dallevia.Web.HttpUtility.HtmlDecode(text).Trim();
        }

        protected Rectangle TextRectangle
        {
            get
            {
                Rectangle rect = ClientRectangle;
                rect.Inflate(-_TextOffset, -_TextOffset);
                return rect;
            }
        }

        protected override void OnDrawControl(Graphics g)
        {
            DrawText(g, TextRectangle);
        }

        protected void DrawText(Graphics g, Rectangle Rect)
        {
            if (_ShadowColor != Color.Transparent)
            {
                Rectangle shadow = Rect;
                shadow.Offset(Utils.ScaleX(1), Utils.ScaleY(1));
                using (SolidBrush brush = new SolidBrush(_ShadowColor))
                    g.DrawString(Text, Font, brush, shadow, _Format);
            }

            using (SolidBrush brush = new SolidBrush(ForeColor))
                g.DrawString(Text, Font, brush, Rect, _Format);
        }

        protected override void ReleaseManagedResources()
        {
            Utils.DisposeObject(_Format);
            base.ReleaseManagedResources();
        }
    }
}
