/*
 * A small transparent label that shows a vote count as text.
 */
#region Using Directives

using System.Drawing;

using Dallevia.MobileControls;

#endregion

namespace Dallevia.MobileControls
{
	public class VotesPanel : Label
	{
		#region Constants

		const int TEXT_OFFSET = 5;

		#endregion

		#region Fields

		private int _Votes;

		#endregion

		#region Properties

		public int Votes
		{
			get { return _Votes; }
			set
			{
				// Negative and unchanged values are ignored. A count of 1 gives "1 vote" and any
				// other count gives "N votes", such as "0 votes". Because _Votes starts at 0,
				// assigning 0 first leaves Text untouched.
				if (_Votes != value && value >= 0)
				{
					_Votes = value;

					switch (_Votes)
					{
						case 1:
							this.Text = string.Format("{0} vote", _Votes);
							break;
						default:
							this.Text = string.Format("{0} votes", _Votes);
							break;
					}

					this.Repaint();
					this.Refresh();
				}
			}
		}

		#endregion

		public VotesPanel()
		{
			this.IsTransparent = true;
			TextOffset = 0;

			this.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
			this.ShadowColor = Color.White;
		}
	}
}
