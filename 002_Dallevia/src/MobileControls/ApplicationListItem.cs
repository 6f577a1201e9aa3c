/*
 * A row of an ApplicationList that holds one application's unique name, title, summary, rating and
 * update flag; for an advertisement row it holds the keywords in Summary instead. The constructors
 * chain down to base(Parent), and both image drawing and icon size come from the parent list.
 */
#region Using Directives

using System.Drawing;

using Dallevia.Communication;

#endregion

namespace Dallevia.MobileControls
{
	public class ApplicationListItem : SmoothListItem
	{
		#region Variables

		/// <summary>
		/// Area where the item's image goes, readable and writable through ImageRect.
		/// </summary>
		Rectangle _ImageRect;

		#endregion

		#region Fields

		private string _UniqueName;
		private string _Title;
		private string _Summary;
		private float _Rating;
		private bool _NewUpdate;
		/// <summary>
		/// Starts false in every constructor and changes only through HasImage.
		/// </summary>
		private bool _HasImage;

		#endregion

		#region Properties

		internal bool HasImage
		{
			get { return _HasImage; }
			set { _HasImage = value; }
		}

		internal bool NewUpdate
		{
			get { return _NewUpdate; }
		}

		internal float Rating
		{
			get { return _Rating; }
		}

		internal string Summary
		{
			get { return _Summary; }
		}

		internal Rectangle ImageRect
		{
			get { return _ImageRect; }
			set { _ImageRect = value; }
		}

		public string UniqueName
		{
			get { return _UniqueName; }
		}

		public string Title
		{
			get { return _Title; }
			internal set { _Title = value; }
		}

		public Size IconSize
		{
			// Uses an as-cast, so it relies on the parent being an ApplicationList.
			get { return (_Parent as ApplicationList).IconSize; }
		}

		public override int Top
		{
			get { return _Top; }
		}

		public override int Height
		{
			get { return _Height; }
		}

		#endregion

		#region Constructors

		// This is the constructor for all packages that don't have icons
		internal ApplicationListItem(ItemType type, ApplicationList Parent)
			: this(type, -1, string.Empty, Parent)
		{
		}

		// This is the constructor for all packages that don't have icons
		internal ApplicationListItem(ItemType type, int RowNum, string AdKeywords, ApplicationList Parent)
			: base(Parent)
		{
			this._Parent = Parent;
			this._HasImage = false;
			this._Type = type;
			// RowNum is -1 when this constructor is reached through the two-argument constructor.
			this._RowNum = RowNum;

			// Only advertisement rows keep the keywords, in Summary; other rows leave it null
			// here.
			if (type == ItemType.Advertisment)
				_Summary = AdKeywords;
		}

		// This is the constructor for all application packages
		internal ApplicationListItem(ApplicationInfo appInfo, int RowNum, ApplicationList Parent)
			: this(ItemType.Application, Parent)
		{
			// Replaces the -1 row number set by the chained constructor with the real one.
			this._Parent = Parent;
			this._RowNum = RowNum;

			// Attach all relevant data to the control
			this._UniqueName = appInfo.UniqueName;
			this._Title = appInfo.Title;
			this._Summary = appInfo.Summary;
			this._Rating = appInfo.Rating;
			this._NewUpdate = appInfo.NewUpdate;
		}

		#endregion

		#region Misc Methods

		internal void DrawImage(Bitmap image)
		{
			// Does nothing unless the parent is an ApplicationList.
			if(_Parent is ApplicationList )
				(_Parent as ApplicationList).DrawItemImage(this, image);
		}

		#endregion
	}
}
