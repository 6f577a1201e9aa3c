using System;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Bar filled to Progress percent.
    /// </summary>
    public class ProgressBar : BaseControl
    {
        private float _Progress;

        public float Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = Math.Max(0, Math.Min(value, 100));
                Repaint();
                Invalidate();
            }
        }

        public ProgressBar()
        {
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.White;
        }

        protected override void OnDrawControl(Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(107, 178, 198)))
                g.FillRectangle(brush, 0, 0, (int)(Width * _Progress / 100), Height);

            using (Pen pen = new Pen(Color.Gray))
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
