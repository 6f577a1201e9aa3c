/*
 * A header bar with a Back button on the left, a bold centered scrolling title, and a close button
 * on the right. The close button is shown only when the panel sits in a frm_Applications whose
 * Type is MyApps. Setting Text updates the label and repaints the panel. OnResize lays out the
 * three children and draws no divider itself; OnDrawControl adds the divider after the Back
 * button. A Back click raises ButtonClicked when someone has subscribed, and otherwise returns to
 * the previous frame through MainForm.ShowPrevious.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    public class TopPanel : Panel
    {
        private const int SPACING = 5;


        /// <summary>
        /// Backing delegate for ButtonClicked. While it is non-null, a Back click calls it instead
        /// of doing the default back navigation. ReleaseManagedResources sets it to null.
        /// </summary>
        private CustomEventHandler _buttonClicked;

        public event CustomEventHandler ButtonClicked
        {
            add { _buttonClicked += value; }
            remove { _buttonClicked -= value; }

        }

        /// <summary>
        /// Becomes true after the first OnResize, so the parent is checked only once. A later
        /// change of parent does not change whether the close button is visible.
        /// </summary>
        private bool isParentKnown = false;

        private Button         btnBack;
        private ScrollingLabel lblText;
        private CloseButton    btnClose;

        public override string Text
        {
            set
            {
                // An unchanged value skips the repaint and refresh.
                if (lblText.Text != value)
                {
                    lblText.Text = value;
                    this.Repaint();
                    this.Refresh();
                }
            }
            get
            {
                return lblText.Text; 
            }
        }

        /// <summary>
        /// lblText is created in InitializeControls, so Text must not be read or set before that
        /// method has run.
        /// </summary>
        public TopPanel()
        {
            this.Name  = "pnlTopPanel";
            this.Background = Resources.pnl_top;
            
        }

        protected override void InitializeControls()
        {
            btnBack = new Button();
            btnBack.Name      = "btnBack";
            btnBack.Text      = "Back";
            btnBack.Background = Resources.btn;
            btnBack.Click += new EventHandler(btnBack_Click);

            lblText                        = new ScrollingLabel();
            lblText.Font                   = new Font(
                FontFamily.GenericSerif,
                10,
                FontStyle.Bold);
            lblText.Name                   = "lblText";
            lblText.ShadowColor            = Color.White;
            lblText.Format.Alignment       = StringAlignment.Center;
            lblText.Format.LineAlignment   = StringAlignment.Center;
            
            
            btnClose = new CloseButton();
            btnClose.Image = Resources.btn_close;
            // Stays hidden until the first OnResize has looked at the parent.
            btnClose.Visible = false;

            this.Controls.Add(btnBack);
            this.Controls.Add(btnClose);
            this.Controls.Add(lblText);
            base.InitializeControls();
        }

        protected override void OnResize()
        {
            // Back button in scaled units: at (3,3), 60 wide, and as tall as the panel minus 3
            // above and 3 below.
            Rectangle rect = new Rectangle();
            rect.Y      = Utils.ScaleY(3);
            rect.Width  = Utils.ScaleY(60);
            rect.X      = Utils.ScaleX(3);
            rect.Height = Height - rect.Top * 2;
            btnBack.Bounds = rect;

            rect.Width = Utils.ScaleX(14);
            rect.Height = Utils.ScaleY(14);
            rect.Y = Utils.ScaleY(5);
            // The close button is 14x14 and pinned 5 units from the right edge and 5 from the top.
            // For example, with Width 240 it starts at X = 240 - 14 - 5 = 221.
            rect.X = Width - rect.Width - Utils.ScaleX(5);

            btnClose.Bounds = rect;

            if (!isParentKnown)
            {
                // Visible only for a frm_Applications parent of type MyApps. Any other parent, or
                // no parent, leaves it hidden.
                btnClose.Visible = Parent is frm_Applications
                     && (((Parent as frm_Applications).Type == ApplicationsFrameType.MyApps));
                isParentKnown = true;
            }

            // The title's right limit is the close button's left edge when that button is visible,
            // otherwise the panel's width. Example at scale 1 with Width 240: Back.Right is 63, so
            // the label starts at 72. Its width is 221 - 72 - 5 = 144 with the close button and
            // 240 - 72 - 5 = 163 without it.
            int right = btnClose.Visible ?
                btnClose.Left :
                Width;

            rect.X = btnBack.Right + Utils.ScaleX(9);
            rect.Y = Utils.ScaleY(5);
            rect.Width = right - rect.X - Utils.ScaleX(5);
            rect.Height = Height - rect.Y - Utils.ScaleY(5);
            lblText.Bounds = rect;

            base.OnResize();
        }

        protected override void OnDrawControl(Graphics g)
        {
            base.OnDrawControl(g);

            // A silver line at Back.Right+3 and a white line at Back.Right+4 form a two-pixel
            // full-height divider.
            using (Pen p = new Pen(Color.Silver))
            {
                g.DrawLine(
                    p,
                    btnBack.Right + Utils.ScaleX(3),
                    0,
                    btnBack.Right + Utils.ScaleX(3),
                    Height);
            }

            using (Pen p = new Pen(Color.White))
            {
                g.DrawLine(
                    p,
                    btnBack.Right + Utils.ScaleX(4),
                    0,
                    btnBack.Right + Utils.ScaleX(4),
                    Height);
            }
        }

        protected override void ReleaseManagedResources()
        {
            _buttonClicked = null;
            base.ReleaseManagedResources();
        }

        

        /// <summary>
        /// A subscribed handler replaces the default back navigation entirely.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            if(_buttonClicked!=null)
                _buttonClicked();
            else
                MainForm.ShowPrevious();
        }
    }
}
