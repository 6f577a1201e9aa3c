/*
 * A scrolling list of the child categories of one category, built on SmoothListBox. Load takes a
 * ChildCategory and replaces all rows with one numbered row per child. Unless the category is the
 * root, it adds a final "All Applications" row, then recomputes bounds and repaints. DrawItem
 * paints each row from two template rectangles that OnResize builds, shifted down by the row's
 * Top, so OnResize must run before rows are drawn. The DataRequested event is cleared when managed
 * resources are released.
 */
using System;
using System.Drawing;

namespace Dallevia.MobileControls
{
    public delegate void CategoriesListDataRequestedEventHandler(Communication.ChildCategory Category);
    public class CategoriesList : SmoothListBox
    {
        public event CategoriesListDataRequestedEventHandler DataRequested;
        /// <summary>
        /// Starts as White; unless set to Transparent, DrawItem draws each title a second time in
        /// this colour, one scaled pixel down and right, as a shadow.
        /// </summary>
        private Color _ShadowColor;
        /// <summary>
        /// _ItemRect and _TitleRect are templates with Y 0; DrawItem copies them, adds the row's
        /// Top and sets the height.
        /// </summary>
        private Rectangle _ItemRect;
        private Rectangle _TitleRect;
        private StringFormat _Format;

        public CategoriesList()
        {
            this.Name = "lbCategories";
            this._ShadowColor = Color.White;
            this._Format = new StringFormat();
            // Only vertical centring is set; horizontal alignment keeps the StringFormat default.
            this._Format.LineAlignment = StringAlignment.Center;
            this.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
        }

        public override void Load(object Data)
        {
            Communication.ChildCategory category = Data as Communication.ChildCategory;
            // Null data, data that is not a ChildCategory, or a category without children leaves
            // the current rows in place.
            if (category == null || category.Items.Length == 0)
                return;

            _Items.Clear();

            // Pre-increment numbers the rows from 1; row 1 gets no separator line in DrawItem.
            int i = 0;
            foreach (Communication.ChildCategory cat in category.Items)
                this._Items.Add(new CategoryListItem(cat, ++i, this));

            // For example, a non-root category with three children gives four rows, the last
            // titled All Applications and wrapping the parent's name.
            if (category.Name != Communication.RootCategory.NAME)
                this._Items.Add(new CategoryListItem(category.Name, this));

            if (this._Items.Count > 0)
                this._FocusedItem = 0;
            else
                this._FocusedItem = -1;

            // The list is marked unpainted before bounds are recomputed, so the repaint draws the
            // new rows.
            IsPainted = false;
            SetControlAreaBounds();
            CaptureScreen(true);
            Repaint(true);
            Refresh();
        }

        protected override void DrawItem(object item)
        {
            // An object that is not in _Items is not drawn.
            int i = _Items.IndexOf(item);
            if (i > -1)
            {
                CategoryListItem li = item as CategoryListItem;
                if (li == null)
                    return;

                Rectangle r0 = _ItemRect;
                Rectangle r1 = _TitleRect;
                r0.Y += li.Top;
                r1.Y += li.Top;
                // The row is 4 scaled units shorter than the item, leaving a gap below it: 30
                // becomes 26 at scale 1. The title box shares this height, so the text is centred
                // on the filled area.
                r0.Height = li.Height - Utils.ScaleY(4);
                r1.Height = r0.Height;

                using (SolidBrush br = new SolidBrush(ForeColor))
                {
                    // The focused row is filled Silver and the others use BackColor.
                    using (Brush b = new SolidBrush(i == _FocusedItem ? Color.Silver : (BackColor)))
                    {
                        Region reg = new Region(r0);
                        ControlsGraphics.FillRegion(b, reg);
                        reg.Dispose();
                    }

                    // The shadow is drawn before the title so the title sits on top; the offsets
                    // are undone so the title keeps the original position.
                    if (_ShadowColor != Color.Transparent)
                    {
                        r1.X += Utils.ScaleX(1);
                        r1.Y += Utils.ScaleY(1);

                        using (Brush shBrush = new SolidBrush(_ShadowColor))
                        {
                            ControlsGraphics.DrawString(li.Title, this.Font, shBrush, r1, _Format);
                        }

                        r1.X -= Utils.ScaleX(1);
                        r1.Y -= Utils.ScaleY(1);
                    }
                    ControlsGraphics.DrawString(li.Title, this.Font, br, r1, _Format);

                    if (li.RowNum > 1 || li.Type == CategoryListItem.ItemType.AllApplications)
                    {
                        using (Pen p = new Pen(Color.DarkGray, Utils.ScaleY(1)))
                            ControlsGraphics.DrawLine(p,
                                r0.Left + Utils.ScaleX(5), r0.Top - Utils.ScaleY(2),
                                r0.Right - Utils.ScaleX(4), r0.Top - Utils.ScaleY(2));

                        using (Pen p = new Pen(Color.White, Utils.ScaleY(1)))
                            ControlsGraphics.DrawLine(p,
                                r0.Left + Utils.ScaleX(5), r0.Top - Utils.ScaleY(1),
                                r0.Right - Utils.ScaleX(4), r0.Top - Utils.ScaleY(1));
                    }

                }
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Dropping the subscribers means nothing still refers to handlers after the control is
            // released.
            this.DataRequested = null;
            Utils.DisposeObject(_Format);
            base.ReleaseManagedResources();
        }

        protected override void OnResize()
        {
            // The height stays 0 here because DrawItem sets it per row from the item's Height.
            _ItemRect = new Rectangle(0, 0, Width, 0);

            // The title starts 5 scaled units in from the left, and its width is the full width
            // less 2 scaled units.
            _TitleRect.X = Utils.ScaleX(5);
            _TitleRect.Width = _ItemRect.Width - Utils.ScaleX(2);

            // The templates are set before the base resize runs.
            base.OnResize();
        }
    }
}
