namespace Dallevia.MobileControls
{
    /// <summary>
    /// A row of a SmoothListBox; the list sets its Top when it lays the rows out.
    /// </summary>
    public abstract class SmoothListItem
    {
        protected internal SmoothListBox _Parent;
        protected ItemType _Type;
        protected int _RowNum;
        protected internal int _Top;
        protected int _Height;

        public virtual int Top
        {
            get { return _Top; }
        }

        public virtual int Height
        {
            get { return _Height; }
        }

        public ItemType Type
        {
            get { return _Type; }
        }

        public int RowNum
        {
            get { return _RowNum; }
        }

        protected SmoothListItem(SmoothListBox Parent)
        {
            _Parent = Parent;
            _Height = Utils.ScaleY(50);
        }
    }
}
