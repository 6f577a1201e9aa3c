using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// List of rows drawn by DrawItem on ControlsGraphics, a canvas as tall as all the rows; the
    /// control shows the part of it it is scrolled to. It scrolls by dragging, Up and Down move the
    /// focused row, and Enter or a tap clicks a row.
    /// </summary>
    public abstract class SmoothListBox : BaseControl
    {
        #region Fields

        protected List<object> _Items = new List<object>();
        protected int _FocusedItem = -1;

        private int _CurrentPage = 1;
        private Bitmap _ControlsBitmap;
        private Graphics _ControlsGraphics;
        private int _ContentHeight;
        private int _ScrollOffset;
        private int _DragStartY;
        private int _DragStartOffset;
        private bool _Dragging;

        #endregion

        #region Events

        public event SmoothListBoxItemEventHandler ItemClicked;
        public event DataRequestedEventHandler DataRequested;

        #endregion

        #region Properties

        protected int CurrentPage
        {
            get { return _CurrentPage; }
            set { _CurrentPage = value; }
        }

        protected Graphics ControlsGraphics
        {
            get { return _ControlsGraphics; }
        }

        #endregion

        #region Abstract Members

        public abstract void Load(object Data);

        protected abstract void DrawItem(object item);

        #endregion

        #region Layout and Drawing

        /// <summary>
        /// Lays the rows out top to bottom and scrolls back to the first.
        /// </summary>
        protected void SetControlAreaBounds()
        {
            int top = 0;
            foreach (SmoothListItem item in _Items)
            {
                item._Top = top;
                top += item.Height;
            }
            _ContentHeight = top;
            _ScrollOffset = 0;
        }

        /// <summary>
        /// Makes the canvas fit the rows and the control; Force starts it empty, otherwise what
        /// was drawn is kept.
        /// </summary>
        protected void CaptureScreen(bool Force)
        {
            Size size = new Size(Math.Max(Width, 1), Math.Max(Math.Max(_ContentHeight, Height), 1));
            if (!Force && _ControlsBitmap != null && _ControlsBitmap.Size == size)
                return;

            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(BackColor);
            if (!Force && _ControlsBitmap != null)
                g.DrawImage(_ControlsBitmap, 0, 0);

            Utils.DisposeObject(_ControlsGraphics);
            Utils.DisposeObject(_ControlsBitmap);
            _ControlsBitmap = bitmap;
            _ControlsGraphics = g;
        }

        /// <summary>
        /// Draws every row again when All, then shows the canvas.
        /// </summary>
        protected void Repaint(bool All)
        {
            if (All && _ControlsGraphics != null)
                foreach (object item in _Items.ToArray())
                    DrawItem(item);

            IsPainted = false;
            Invalidate();
        }

        protected override void OnDrawControl(Graphics g)
        {
            if (_ControlsBitmap == null)
                return;

            g.DrawImage(_ControlsBitmap, ClientRectangle, new Rectangle(0, _ScrollOffset, Width, Height), GraphicsUnit.Pixel);

            if (_ContentHeight > Height)
                using (SolidBrush brush = new SolidBrush(Color.DarkGray))
                    g.FillRectangle(brush, Width - Utils.ScaleX(2), Height * _ScrollOffset / _ContentHeight,
                        Utils.ScaleX(2), Math.Max(Height * Height / _ContentHeight, 1));
        }

        protected override void OnResize()
        {
            if (_ControlsBitmap != null)
            {
                CaptureScreen(false);
                ScrollTo(_ScrollOffset);
                Repaint(true);
            }
            base.OnResize();
        }

        private void ScrollTo(int Offset)
        {
            _ScrollOffset = Math.Max(0, Math.Min(Offset, _ContentHeight - Height));
            Invalidate();
        }

        /// <summary>
        /// Moves the focus to the row at Index, draws both rows again and scrolls the row into view.
        /// </summary>
        private void FocusItem(int Index)
        {
            if (Index < 0 || Index >= _Items.Count)
                return;

            int previous = _FocusedItem;
            _FocusedItem = Index;
            if (_ControlsGraphics != null)
            {
                if (previous >= 0 && previous < _Items.Count)
                    DrawItem(_Items[previous]);
                DrawItem(_Items[Index]);
            }

            SmoothListItem item = (SmoothListItem)_Items[Index];
            if (item.Top < _ScrollOffset)
                ScrollTo(item.Top);
            else if (item.Top + item.Height > _ScrollOffset + Height)
                ScrollTo(item.Top + item.Height - Height);
            Invalidate();
        }

        #endregion

        #region Events Raising

        protected virtual void OnItemClicked(object Item)
        {
            if (ItemClicked != null)
                ItemClicked(Item);
        }

        protected virtual void OnDataRequested(int Page)
        {
            if (DataRequested != null)
                DataRequested(Page);
        }

        #endregion

        #region Mouse and Keys

        public void DoKeyDown(KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        public void DoKeyUp(KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Enter || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Up)
                FocusItem(_FocusedItem - 1);
            else if (e.KeyCode == Keys.Down)
                FocusItem(_FocusedItem + 1);
            else if (e.KeyCode == Keys.Enter && _FocusedItem >= 0 && _FocusedItem < _Items.Count)
                OnItemClicked(_Items[_FocusedItem]);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            _DragStartY = e.Y;
            _DragStartOffset = _ScrollOffset;
            _Dragging = false;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && (_Dragging || Math.Abs(e.Y - _DragStartY) > Utils.ScaleY(5)))
            {
                _Dragging = true;
                ScrollTo(_DragStartOffset + _DragStartY - e.Y);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_Dragging || e.Button != MouseButtons.Left)
                return;

            int y = e.Y + _ScrollOffset;
            for (int i = 0; i < _Items.Count; i++)
            {
                SmoothListItem item = (SmoothListItem)_Items[i];
                if (y >= item.Top && y < item.Top + item.Height)
                {
                    FocusItem(i);
                    OnItemClicked(item);
                    break;
                }
            }
        }

        #endregion

        protected override void ReleaseManagedResources()
        {
            ItemClicked = null;
            DataRequested = null;
            Utils.DisposeObject(_ControlsGraphics);
            Utils.DisposeObject(_ControlsBitmap);
            _ControlsGraphics = null;
            _ControlsBitmap = null;
            base.ReleaseManagedResources();
        }
    }
}
