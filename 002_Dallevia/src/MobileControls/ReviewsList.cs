/*
 * Shows one page of application reviews as a custom-drawn list, with page navigation rows and
 * text-ad rows mixed in. Load rebuilds the item list from an ApplicationReviews page and assigns
 * running row numbers. OnResize builds template rectangles that DrawItem shifts onto each item, so
 * a resize must happen before the first paint. Clicking a navigation row moves CurrentPage and
 * raises a data request. Clicking an ad row opens its link.
 */
using System;
using System.Drawing;
using Dallevia.Communication;
using Dallevia.Communication.Ads;

namespace Dallevia.MobileControls
{
    public class ReviewsList : SmoothListBox
    {
        Rectangle _ItemRect;
        Rectangle _TitleRect;
        Rectangle _PostRect;
        Font _FontBold;
        /// <summary>
        /// Shared left/top-aligned, unclipped format used only for the review body text.
        /// </summary>
        StringFormat _Format;
        /// <summary>
        /// Ad keywords handed to every TextAd row created by the next Load; it keeps its last value
        /// when Load(object) is called directly.
        /// </summary>
        string _Keywords;

        public ReviewsList()
        {
            this.Name = "lbReviewsList";

            _Format = new StringFormat();
            _Format.Alignment = StringAlignment.Near; 
            _Format.LineAlignment = StringAlignment.Near;
            _Format.FormatFlags = StringFormatFlags.NoClip;

            Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            _FontBold = new Font(FontFamily.GenericSansSerif, 7 , FontStyle.Bold); 
        }

        public void Load(object Data, string Keywords)
        {
            _Keywords = Keywords;
            Load(Data);
        }

        /// <summary>
        /// Anything other than ApplicationReviews is ignored and leaves the current items in place.
        /// Otherwise the list is cleared and refilled, focus goes to the first row or -1 when
        /// empty, and the control is laid out and repainted.
        /// </summary>
        public override void Load(object Data)
        {
            ApplicationReviews data = Data as ApplicationReviews;
            if (data == null) return;

            this._Items.Clear();

            if (!data.IsFirstPage)
            {
                this._Items.Add(new ReviewsListItem(ItemType.PrevPage, -1, string.Empty, this));
            }

            // Row numbers continue from earlier pages, reserving ItemsOnPage + 2 numbers per page.
            // For example, page 2 with 10 items per page gives p = 12, so the first ad is row 13
            // and the first review is row 14.
            int p = (data.Page - 1) * (data.ItemsOnPage + 2);
            int j = p;

            foreach (ReviewDetails review in data.Items)
            {
                // j counts ads as well as reviews, so the first ad goes before the first review
                // and a second one before the tenth review. With p = 12, j reaches 22 after nine
                // reviews, which makes j - p equal 10. No further ads are added after that on the
                // page.
                if (j - p == 0 || j - p == 10)
                {
                    this._Items.Add(new ReviewsListItem(ItemType.TextAd, ++j, _Keywords, this));
                }
                this._Items.Add(new ReviewsListItem(review, ++j, this));
            }

            if (!data.IsLastPage)
            {
                this._Items.Add(new ReviewsListItem(ItemType.NextPage, -1, string.Empty, this));
            }

            if (_Items.Count > 0)
            {
                _FocusedItem = 0;
            }
            else
            {
                _FocusedItem = -1;
            }

            // Clearing IsPainted before the bounds, capture and repaint calls makes the new rows
            // get drawn instead of the old image.
            this.IsPainted = false;
            this.SetControlAreaBounds();            
            this.CaptureScreen(true);
            this.Repaint(true);
            this.Refresh();
        }

        protected override void InitializeControls()
        {
            base.InitializeControls();  
        }

        protected override void ReleaseManagedResources()
        {
            Utils.DisposeObject(_FontBold);
            Utils.DisposeObject(_Format);

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Items not in the list or not ReviewsListItem are skipped. Each draw copies the template
        /// rectangles from OnResize and moves them down by the item's Top. It leaves a ScaleY(4)
        /// gap below the row, and the body rectangle runs from under the title to the row's bottom.
        /// </summary>
        protected override void DrawItem(object item)
        {
            int pos = this._Items.IndexOf(item);

            if (pos > -1)
            {
                ReviewsListItem rlItem = item as ReviewsListItem;
                if (rlItem == null) return;

                Rectangle itemRect = _ItemRect;
                Rectangle titleRect = _TitleRect;
                Rectangle postRect = _PostRect;

                itemRect.Y += rlItem.Top;
                titleRect.Y += rlItem.Top;
                postRect.Y += rlItem.Top;
                itemRect.Height = rlItem.Height - Utils.ScaleY(4);
                postRect.Height = itemRect.Bottom - postRect.Top;

                using (SolidBrush ForeBrush = new SolidBrush(this.ForeColor))
                {
                    using (Brush brush = new SolidBrush(
                               (pos == _FocusedItem) ? Color.Silver : this.BackColor))
                    {
                        Region reg = new Region(itemRect);
                        base.ControlsGraphics.FillRegion(brush, reg);
                        reg.Dispose();
                    }

                    switch (rlItem.Type)
                    {
                        case ItemType.NextPage:
                        case ItemType.PrevPage:

                            using (StringFormat format = new StringFormat())
                            {
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                string txt = "";
                                if (rlItem.Type == ItemType.PrevPage)
                                {
                                    txt = "<<         Previous page          ";
                                }
                                else
                                {
                                    txt = "            Next page           >>";
                                }
                                using (Font f = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold))
                                {
                                    base.ControlsGraphics.DrawString(txt, f, ForeBrush, itemRect, format);
                                }
                            }

                            break;
                        case ItemType.New:

                            // The user name is drawn bold. The date follows it, shifted right by
                            // the measured name width plus ScaleX(5), and the title width shrinks
                            // by the same amount.
                            base.ControlsGraphics.DrawString(rlItem.User, _FontBold, ForeBrush, titleRect);
                            int ww = (int)base.ControlsGraphics.MeasureString(rlItem.User, _FontBold).Width + Utils.ScaleX(5);
                            titleRect.X += ww;
                            titleRect.Width -= ww;
                            base.ControlsGraphics.DrawString(rlItem.Date, Font, ForeBrush, titleRect);
                            base.ControlsGraphics.DrawString(rlItem.Post, Font, ForeBrush, postRect, _Format);

                            break;
                        case ItemType.TextAd:

                            TextAdResult ad;
                            // The ad is fetched lazily on the first draw and cached in User (link)
                            // and Post (text). If the provider returns an empty ad, User stays
                            // empty and the fetch is retried on the next draw.
                            if (string.IsNullOrEmpty(rlItem.User))
                            {
                                ad = Session.Current.AdsProvider.GetTextAd();
                                if (!ad.IsEmpty)
                                {
                                    rlItem.User = ad.ActionUrl;
                                    rlItem.Post = ad.Text;
                                }
                            }
                            using (StringFormat format = new StringFormat())
                            {
                                format.Alignment = StringAlignment.Center;
                                format.FormatFlags = StringFormatFlags.NoClip;

                                using (Font f = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular))
                                {
                                    base.ControlsGraphics.DrawString(rlItem.Post, f, ForeBrush, postRect, format);
                                }
                            }

                            break;
                    }

                    // A dark gray line over a white line, 2 and 1 pixels above the row, separates
                    // rows. Row 1 and the previous-page row (RowNum -1) get no separator; the
                    // next-page row always gets one.
                    if (rlItem.RowNum > 1 || rlItem.Type == ItemType.NextPage)
                    {  
                        using (Pen pen = new Pen(Color.DarkGray, Utils.ScaleY(1)))
                        {
                            base.ControlsGraphics.DrawLine(pen, 
                                itemRect.Left + Utils.ScaleX(5), itemRect.Top - Utils.ScaleY(2),
                                itemRect.Right - Utils.ScaleX(4), itemRect.Top - Utils.ScaleY(2));
                        }
                        using (Pen pen = new Pen(Color.White, Utils.ScaleY(1)))
                        {
                            base.ControlsGraphics.DrawLine(pen,
                                itemRect.Left + Utils.ScaleX(5), itemRect.Top - Utils.ScaleY(1),
                                itemRect.Right - Utils.ScaleX(4), itemRect.Top - Utils.ScaleY(1));
                        }
                    }
                }
            }
        }

        protected override void OnItemClicked(object Item)
        {
            ReviewsListItem rlItem = Item as ReviewsListItem;

            if (rlItem != null)
            {
                switch (rlItem.Type)
                {
                    case ItemType.PrevPage:
                        // The prefix operators change CurrentPage before the request, so the
                        // requested page is the new one.
                        OnDataRequested(--base.CurrentPage);
                        break;
                    case ItemType.NextPage:
                        OnDataRequested(++base.CurrentPage);
                        break;
                    case ItemType.TextAd:
                        // The ad link is stored in User by DrawItem, so an ad row that was never
                        // drawn or got no ad opens nothing.
                        if (IsWebLink(rlItem.User))
                        {
                            System.Diagnostics.Process.Start(rlItem.User, null);
                        }
                        break;
                }
            }
            base.OnItemClicked(Item);
        }

        /// <summary>
        /// Returns true only for absolute http or https URLs. Null, empty or unparseable text
        /// returns false, and so do other schemes such as mailto.
        /// </summary>
        private static bool IsWebLink(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            Uri uri;
            try
            {
                uri = new Uri(url);
            }
            catch (UriFormatException)
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        protected override void OnResize()
        {
            // Row height stays 0 here; DrawItem sets it per item from the item's own height.
            this._ItemRect = new Rectangle(0, 0, this.Width, 0);

            this._TitleRect.X = Utils.ScaleX(2);
            this._TitleRect.Y = Utils.ScaleY(2);
            this._TitleRect.Width = _ItemRect.Width - Utils.ScaleX(2);
            this._TitleRect.Height = Utils.ScaleY(12);

            this._PostRect.X = Utils.ScaleX(2);
            // The body starts right under the 12-unit title strip, and DrawItem sets its height.
            this._PostRect.Y =  _TitleRect.Bottom;
            this._PostRect.Width = _ItemRect.Width - Utils.ScaleX(2);

            base.OnResize();
        }
    }
}
