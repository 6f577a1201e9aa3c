/*
 * Holds one row of a reviews list: a user name, a formatted date and the post text, along with the
 * row's own height. Review rows take their height from the post text, measured and wrapped to the
 * list's width. Ad rows and other non-review rows use a fixed scaled height, and an ad row stores
 * its keywords in the User field.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Reviews' list item
    /// </summary>
    public class ReviewsListItem : SmoothListItem
    {
        #region Class Constants

        /// <summary>
        /// Padding in unscaled pixels. It is applied on both sides of the width used to wrap the
        /// post, and above and below the measured text.
        /// </summary>
        private const int SPACING = 5;

        #endregion

        #region Class Properties

        internal string User { get { return _User; } set { _User = value; } }
        internal string Date { get { return _Date; } set { _Date = value; } }
        internal string Post { get { return _Post; } set { _Post = value; } }

        #region Size & Position

        public override int Top { get { return _Top; } }
        public override int Height { get { return _Height; } }

        #endregion

        #endregion

        private string _User = String.Empty;
        private string _Date = String.Empty;
        private string _Post = String.Empty;

        #region Class Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        protected ReviewsListItem(ReviewsList Parent)
            : base(Parent)
        {
            // Review is the default type; the custom constructor can replace it.
            _Type = ItemType.Review;
        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        internal ReviewsListItem(ItemType Type, int RowNum, string AdKeywords, ReviewsList Parent)
            : this(Parent)
        {
            _Type = Type;

            _RowNum = RowNum;
            if (Type == ItemType.Ad)
            {
                _User = AdKeywords;
            }
            // When Review is passed in here, _Height is left as it is, because only non-review
            // types get the fixed height of 50 scaled pixels.
            if (_Type != ItemType.Review)
            {
                _Height = Utils.ScaleY(50);
            }
        }

        /// <summary>
        /// Field objects receiving constructor
        /// </summary>
        internal ReviewsListItem(Communication.ReviewDetails ReviewDetails, int RowNum, ReviewsList Parent)
            : this(Parent)
        {
            _RowNum = RowNum;
            _User = ReviewDetails.Name;
            _Date = ReviewDetails.Date.ToString("MM-dd-yyyy");
            _Post = ReviewDetails.Post;
            _Height = Utils.ScaleY(12);
            // Height is 12 scaled pixels, plus the post's height when wrapped at the list width
            // minus 10 scaled pixels, plus 10 scaled pixels of padding. For example, if scaling
            // leaves values unchanged and the text measures 40 high, the height is 12 + 40 + 10 =
            // 62.
            _Height += Utils.MeasureString(Parent, _Post, new Rectangle(0, 0, Parent.Width - Utils.ScaleX(SPACING) * 2, 0)).Height + Utils.ScaleY(SPACING) * 2;
        }

        #endregion
    }
}
