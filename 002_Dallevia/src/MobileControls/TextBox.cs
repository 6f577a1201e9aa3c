/*
 * Key presses rebuild Text instead of editing at a cursor position, and OnDrawControl draws the
 * result with the StringFormat that MultiLine configures. That format object is created once in
 * the constructor, reused on every paint and disposed in ReleaseManagedResources. A mouse press
 * calls Focus, and the focus events drive both the caret bar and the InputPanel visibility.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Text entry drawn over its background; typed characters are added at the end and Backspace
    /// takes the last one off. A mask symbol hides the text; the soft keyboard shows while the box
    /// has the focus.
    /// </summary>
    public class TextBox : BaseControl
    {
        private char _MaskSymbol;
        private bool _MultiLine;
        private StringFormat _Format;

        public char MaskSymbol
        {
            get { return _MaskSymbol; }
            set
            {
                _MaskSymbol = value;
                Repaint();
                Invalidate();
            }
        }

        public bool MultiLine
        {
            get { return _MultiLine; }
            set
            {
                _MultiLine = value;
                // Multi-line text starts at the top and may wrap (flags 0); single-line text is
                // centred vertically and kept on one line.
                _Format.LineAlignment = value ? StringAlignment.Near : StringAlignment.Center;
                _Format.FormatFlags = value ? 0 : StringFormatFlags.NoWrap;
                Repaint();
                Invalidate();
            }
        }

        public TextBox()
        {
            Cursor = Cursors.IBeam;
            BackColor = Color.White;

            _Format = new StringFormat();
            // _Format must already exist here, because the MultiLine setter writes its alignment
            // and flags.
            MultiLine = false;
        }

        protected override void OnDrawControl(Graphics g)
        {
            using (Pen pen = new Pen(Focused ? Color.SteelBlue : Color.Gray))
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

            // One mask character is drawn per character of Text, so the length stays visible. With
            // '*' and "abc" the box shows "***", and '\0' turns masking off.
            string text = _MaskSymbol == '\0' ? Text : new string(_MaskSymbol, Text.Length);
            if (Focused)
                text += "|";

            Rectangle rect = ClientRectangle;
            // Negative inflation shrinks the text area inside the one-pixel frame by 3 scaled
            // pixels on the left and right and by 2 on the top and bottom.
            rect.Inflate(-Utils.ScaleX(3), -Utils.ScaleY(2));
            using (SolidBrush brush = new SolidBrush(ForeColor))
                g.DrawString(text, Font, brush, rect, _Format);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Backspace on empty text changes nothing. Enter in single-line mode and any other
            // control character are dropped, but every key is still marked handled.
            if (e.KeyChar == '\b')
            {
                if (Text.Length > 0)
                    Text = Text.Substring(0, Text.Length - 1);
            }
            else if (e.KeyChar == '\r')
            {
                if (MultiLine)
                    Text += "\n";
            }
            else if (!char.IsControl(e.KeyChar))
            {
                Text += e.KeyChar;
            }
            e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            InputPanel.Visible = true;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            InputPanel.Visible = false;
            base.OnLostFocus(e);
        }

        protected override void ReleaseManagedResources()
        {
            Utils.DisposeObject(_Format);
            base.ReleaseManagedResources();
        }
    }
}
