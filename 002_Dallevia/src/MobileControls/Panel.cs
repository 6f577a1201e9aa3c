using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Container of other controls, drawn with its background.
    /// </summary>
    public class Panel : BaseControl
    {
        public Panel()
        {
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
        }
    }
}
