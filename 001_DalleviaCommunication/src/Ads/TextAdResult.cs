/*
 * Holds a text ad's text and click URL. It counts as empty when either is null or empty, and Empty
 * returns a fresh empty instance on each read.
 */
namespace Dallevia.Communication.Ads
{
    public class TextAdResult
    {

        #region Properties

        private string _Text;
        public string Text { get { return _Text; } }

        private string _ActionUrl;
        public string ActionUrl { get { return _ActionUrl; } }

        public bool IsEmpty { get { return string.IsNullOrEmpty(Text) || string.IsNullOrEmpty(ActionUrl); } }

        #endregion

        public TextAdResult(string ActionUrl, string Text)
        {
            this._Text = Text;
            this._ActionUrl = ActionUrl;
        }

        public static TextAdResult Empty
        {
            get
            {
                return new TextAdResult(null, null);
            }
        }

    }
}
