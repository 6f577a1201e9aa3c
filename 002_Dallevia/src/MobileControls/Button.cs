using System;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Push button drawn over its background. A button in a group stays pressed as its owner sets
    /// it; any other shows pressed while it is held.
    /// </summary>
    public class Button : BaseControl
    {
        private StringFormat _Format;
        private bool _Pressed;
        private bool _InGroup;
        private bool _CanGetFocus = true;

        public StringFormat Format
        {
            get { return _Format; }
        }

        public bool Pressed
        {
            get { return _Pressed; }
            set
            {
                if (_Pressed != value)
                {
                    _Pressed = value;
                    Repaint();
                    Invalidate();
                }
            }
        }

        public bool InGroup
        {
            get { return _InGroup; }
            set { _InGroup = value; }
        }

        public bool CanGetFocus
        {
            get { return _CanGetFocus; }
            set
            {
                _CanGetFocus = value;
                SetStyle(ControlStyles.Selectable, value);
            }
        }

        public Button()
        {
            _Format = new StringFormat();
            _Format.Alignment = StringAlignment.Center;
            _Format.LineAlignment = StringAlignment.Center;
            _Format.FormatFlags = StringFormatFlags.NoWrap;
        }

        protected override void OnDrawControl(Graphics g)
        {
            Rectangle rect = ClientRectangle;

            if (Background == null)
                using (Pen pen = new Pen(Color.Gray))
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

            if (Pressed)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(60, Color.Black)))
                    g.FillRectangle(brush, rect);
                rect.Offset(1, 1);
            }

            if (Focused)
                using (Pen pen = new Pen(Color.DimGray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                    g.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);

            using (SolidBrush brush = new SolidBrush(ForeColor))
                g.DrawString(Text, Font, brush, rect, _Format);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!InGroup)
                Pressed = true;
            if (CanGetFocus)
                Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!InGroup)
                Pressed = false;
            base.OnMouseUp(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Enter)
                OnClick(EventArgs.Empty);
        }

        protected override void ReleaseManagedResources()
        {
            Utils.DisposeObject(_Format);
            base.ReleaseManagedResources();
        }
    }
}
