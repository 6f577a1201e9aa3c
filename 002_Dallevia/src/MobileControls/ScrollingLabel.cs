using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Side of the label on which the scroll bar is drawn.
    /// </summary>
    public enum ScrollDirection
    {
        Left,
        Right
    }

    /// <summary>
    /// Label whose text, when taller than the label, scrolls by dragging and by the Up and Down
    /// keys, with a scroll bar on the ScrollDirection side.
    /// </summary>
    public class ScrollingLabel : Label
    {
        private ScrollDirection _ScrollDirection = ScrollDirection.Left;
        private int _ScrollOffset;
        private int _DragStartY;
        private int _DragStartOffset;

        public ScrollDirection ScrollDirection
        {
            get { return _ScrollDirection; }
            set
            {
                _ScrollDirection = value;
                Repaint();
                Invalidate();
            }
        }

        public ScrollingLabel()
        {
            SetStyle(ControlStyles.Selectable, true);
        }

        private int TextHeight
        {
            get { return Utils.MeasureString(this, Text, TextRectangle).Height; }
        }

        private void ScrollTo(int Offset)
        {
            Offset = Math.Max(0, Math.Min(Offset, TextHeight - TextRectangle.Height));
            if (Offset != _ScrollOffset)
            {
                _ScrollOffset = Offset;
                Repaint();
                Invalidate();
            }
        }

        protected override void OnDrawControl(Graphics g)
        {
            Rectangle rect = TextRectangle;
            int textHeight = TextHeight;

            g.SetClip(rect);
            DrawText(g, new Rectangle(rect.X, rect.Y - _ScrollOffset, rect.Width, Math.Max(rect.Height, textHeight)));
            g.ResetClip();

            if (textHeight > rect.Height)
            {
                Rectangle bar = new Rectangle(0, rect.Y + rect.Height * _ScrollOffset / textHeight,
                    Utils.ScaleX(2), Math.Max(rect.Height * rect.Height / textHeight, 1));
                bar.X = _ScrollDirection == ScrollDirection.Right ? Width - bar.Width : 0;
                using (SolidBrush brush = new SolidBrush(Color.DarkGray))
                    g.FillRectangle(brush, bar);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _ScrollOffset = 0;
            base.OnTextChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            _DragStartY = e.Y;
            _DragStartOffset = _ScrollOffset;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                ScrollTo(_DragStartOffset + _DragStartY - e.Y);
            base.OnMouseMove(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
                ScrollTo(_ScrollOffset - Font.Height);
            else if (e.KeyCode == Keys.Down)
                ScrollTo(_ScrollOffset + Font.Height);
            base.OnKeyDown(e);
        }
    }
}
