/*
 * A row of CategoriesList, made by Load in one of two ways. A content row holds a child category,
 * its row number and the category's name as its title. The All Applications row holds a new
 * ChildCategory built from the parent's name and has a fixed title. Every row reports a fixed
 * height of 30 scaled units.
 */
using System;

namespace Dallevia.MobileControls
{
    public class CategoryListItem : SmoothListItem
    {
        private const int SPACING = 2;
        public enum ItemType
        {
            Content,
            AllApplications
        }
        private Communication.ChildCategory _Category;
        private string _Title = string.Empty;
        /// <summary>
        /// Defaults to Content, the first enum member, unless the All Applications constructor sets
        /// it.
        /// </summary>
        protected ItemType _Type;

        internal CategoryListItem(CategoriesList Parent)
            : base(Parent)
        {
        }

        internal CategoryListItem(Communication.ChildCategory Category, int RowNum, CategoriesList Parent)
            : this(Parent)
        {
            this._RowNum = RowNum;
            this._Category = Category;
            this._Title = this._Category.Name;
        }

        internal CategoryListItem(string CategoryName, CategoriesList Parent)
            : this(Parent)
        {
            this._Type = ItemType.AllApplications;
            // The wrapped category carries only the listed category's name, with an empty second
            // argument.
            this._Category = new Communication.ChildCategory(CategoryName, "");
            this._Title = "All Applications";
        }

        public Communication.ChildCategory Category
        {
            get { return _Category; }
        }
        public string Title
        {
            get { return _Title; }
        }
        public override int Top
        {
            get { return this._Top; }
        }
        public override int Height
        {
            // CategoriesList.DrawItem fills 4 scaled units less than this.
            get { return Utils.ScaleY(30); }
        }
        internal ItemType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }
    }
}
