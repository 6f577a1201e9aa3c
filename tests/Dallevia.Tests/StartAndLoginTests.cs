/*
 * Covers starting the main window, logging in and closing the program. Tests set up outside state
 * first, either by storing credentials with Criptography.Store or by starting a second market
 * server with Market.Other. Inside Ui.Run they then call Start, fill the login frame through LogIn
 * and wait for the resulting frame. The ProgramTest constructor deletes the store file and the
 * cache folder beforehand. Each test therefore begins with no remembered credentials unless it
 * stores some itself.
 */
using System.IO;
using System.Windows.Forms;

using Dallevia.Communication;

using Dallevia.MobileControls;
using Xunit;

using Button = Dallevia.MobileControls.Button;

using Criptography = Dallevia.IO.Criptography;
using TextBox = Dallevia.MobileControls.TextBox;

namespace Dallevia.Tests
{
    public class StartAndLoginTests : ProgramTest
    {
        [Fact]
        public void Start_shows_the_login_screen_filled_from_the_stored_credentials()
        {
            // Stored before Start so the login frame reads these values when it loads.
            Criptography.Store("someone@example.com", "secret1", true);
            Ui.Run(() =>
            {
                Start();

                Assert.Equal("Dallevia 1.0", Form.Text);
                Assert.Equal("someone@example.com", Find<TextBox>("tbEmail").Text);
                Assert.Equal("secret1", Find<TextBox>("tbPassword").Text);
                Assert.True(Find<Checkbox>("chRememberPassword").Checked);
                // Starting the program creates the cache folder, which the constructor had
                // removed.
                Assert.True(Directory.Exists(MainForm.CacheFolder));
            });
        }

        [Fact]
        public void Typing_fills_a_field_and_the_soft_keyboard_shows_while_it_has_the_focus()
        {
            Ui.Run(() =>
            {
                Start();
                TextBox password = Find<TextBox>("tbPassword");

                // The protected focus and key handlers are invoked through reflection instead of
                // real window messages.
                Ui.Call(password, "OnGotFocus", System.EventArgs.Empty);
                Assert.True(InputPanel.Visible);
                // '\b' is a backspace: "pw1" loses its '1' and then '2' is typed, giving "pw2".
                foreach (char key in "pw1\b2")
                    Ui.Call(password, "OnKeyPress", new KeyPressEventArgs(key));
                Assert.Equal("pw2", password.Text);

                Ui.Call(password, "OnLostFocus", System.EventArgs.Empty);
                Assert.False(InputPanel.Visible);

                // Without a parent form the keyboard still shows and hides.
                InputPanel.ParentForm = null;
                InputPanel.Visible = true;
                Assert.True(InputPanel.Visible);
                InputPanel.Visible = false;
                // Reattaches the keyboard to the main window for the rest of the test.
                InputPanel.ParentForm = Form;
            });
        }

        /// <summary>
        /// The rows cover a malformed address, a password that is too short, and a password the
        /// server refuses; all three end with the same message.
        /// </summary>
        [Theory]
        [InlineData("demo", "demo1234")]
        [InlineData("demo@example.com", "abc")]
        [InlineData("demo@example.com", "wrong-password")]
        public void Login_fails_on_short_fields_and_on_the_servers_refusal(string Email, string Password)
        {
            Ui.Run(() =>
            {
                Start();
                LogIn(Email, Password);

                Assert.Equal(new[] { "Login failed! Please check your user name or password and try again." }, Ui.Messages);
                Assert.IsType<frm_Login>(Current);
                // The constructor deleted the store file, so its absence shows that a failed login
                // writes nothing.
                Assert.False(File.Exists(StoreFile));
            });
        }

        [Fact]
        public void Login_remembers_the_password_only_when_asked_and_opens_the_showcase()
        {
            Ui.Run(() =>
            {
                Start();
                LogIn(Remember: false);
                WaitFor<frm_ShowCase>();
                string email, password;
                bool remember;
                // When Remember is false, Load returns false but still yields the address with an
                // empty password, so the email is kept and the password is not.
                Assert.False(Criptography.Load(out email, out password, out remember));
                Assert.Equal("demo@example.com", email);
                Assert.Equal("", password);

                // Closing and calling Start again replaces Form with a new main window, which
                // rereads the store.
                Form.Close();
                Start();
                LogIn(Remember: true);
                WaitFor<frm_ShowCase>();
                Assert.Equal("Demo User", Session.Current.User.Nickname);

                Form.Close();
                Start();
                // This third start shows the credentials saved by the second login, which had
                // Remember set.
                Assert.Equal("demo@example.com", Find<TextBox>("tbEmail").Text);
                Assert.Equal("demo1234", Find<TextBox>("tbPassword").Text);
            });
        }

        [Theory]
        [InlineData(DialogResult.Yes, typeof(frm_AutoUpdate))]
        [InlineData(DialogResult.No, typeof(frm_ShowCase))]
        [InlineData(DialogResult.Cancel, typeof(frm_Login))]
        public void Login_offers_a_newer_market_version(DialogResult Answer, System.Type Screen)
        {
            // The second server listens on the next port and reports version 2.0. Disposing it
            // after Ui.Run points requests back to the main server.
            using (Market.Other(Market.Port + 1, "--market-version", "2.0"))
                Ui.Run(() =>
                {
                    Start();
                    // The timer answers the box as soon as it appears, so the answer must be set
                    // before logging in. Yes leads to the update screen, No to the showcase, and
                    // Cancel stays on login.
                    Ui.NextAnswer = Answer;
                    LogIn();
                    // Waits for the expected frame to be alone on the form and for the box text to
                    // be captured; the extra pump lets any late box show before the assertion.
                    Ui.Until(() => Current.GetType() == Screen && Form.Controls.Count == 1 && Ui.Messages.Count > 0);
                    Ui.Pump(300);

                    Assert.Equal(new[] { "Dallevia 2.0 is available for download. Do you wish to update your version now?" }, Ui.Messages);
                    Assert.IsType(Screen, Current);
                });
        }

        [Fact]
        public void F4_closes_the_program_deleting_the_cache_and_desyncing_the_session()
        {
            Ui.Run(() =>
            {
                Start();
                LogIn();
                WaitFor<frm_ShowCase>();
                Assert.True(Session.Current.IsValid);

                // The key is raised through the main form's own handler, as if F4 were released on
                // it.
                Ui.Call(Form, "OnKeyUp", new KeyEventArgs(Keys.F4));
                // Pumping lets the close and the cleanup it triggers finish before the checks.
                Ui.Pump(100);

                Assert.True(Form.IsDisposed);
                Assert.False(Directory.Exists(MainForm.CacheFolder));
                Assert.False(Session.Current.IsValid);
            });
        }
    }
}
