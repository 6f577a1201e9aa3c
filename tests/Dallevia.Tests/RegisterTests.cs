/*
 * Drives the registration screen on the shared window thread. Each test opens the program, clicks
 * from the login screen to registration, fills the three fields and clicks register. It then
 * checks the message-box texts that Ui collected and which frame is current. One theory expects
 * one specific message per invalid field, with registration left open. One test registers a fresh
 * address, expects the welcome message and a valid session, then repeats the address and expects a
 * refusal. One test checks the breadcrumb list that MainForm keeps.
 */
using System;
using System.Collections.Generic;

using Dallevia.Communication;
using Dallevia.MobileControls;
using Xunit;

using Button = Dallevia.MobileControls.Button;
using TextBox = Dallevia.MobileControls.TextBox;

namespace Dallevia.Tests
{
    public class RegisterTests : ProgramTest
    {
        /// <summary>
        /// Must run inside Ui.Run, because it creates and clicks forms; the btnRegister clicked
        /// here belongs to the login frame.
        /// </summary>
        private frm_Register OpenRegister()
        {
            Start();
            Ui.Click(Find<Button>("btnRegister"));
            return WaitFor<frm_Register>();
        }

        /// <summary>
        /// Find searches only the current frame, so after OpenRegister this btnRegister is the
        /// registration screen's button, not the login screen's button of the same name.
        /// </summary>
        private void Register(string Email, string Password, string Fullname)
        {
            Find<TextBox>("tbEmail").Text = Email;
            Find<TextBox>("tbPassword").Text = Password;
            Find<TextBox>("tbFullname").Text = Fullname;
            Ui.Click(Find<Button>("btnRegister"));
        }

        [Theory]
        [InlineData("Not an address", "secret", "Jane Doe", "Your email address is incorrect.")]
        [InlineData("jane@example.com", "abc", "Jane Doe", "The length of your Password must be between 4 and 32 symbols.")]
        [InlineData("jane@example.com", "secret", "Jan", "The length of your Full name must be between 4 and 32 symbols.")]
        public void Register_checks_each_field(string Email, string Password, string Fullname, string Message)
        {
            Ui.Run(() =>
            {
                OpenRegister();
                Register(Email, Password, Fullname);

                // Each invalid row yields exactly one message, so a second complaint from another
                // field would fail the test.
                Assert.Equal(new[] { Message }, Ui.Messages);
                Assert.IsType<frm_Register>(Current);
            });
        }

        [Fact]
        public void Register_logs_the_new_user_in_thanks_him_and_refuses_the_same_email_again()
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            Ui.Run(() =>
            {
                OpenRegister();
                Register(email, "secret", "Jane Doe");
                WaitFor<frm_ShowCase>();

                Assert.Equal(new[] { "Thank you for registering Jane Doe!\rYou are now logged in." }, Ui.Messages);
                Assert.True(Session.Current.IsValid);

                Form.Close();
                // Clearing the messages makes the next assertion see only what the second attempt
                // produced.
                Ui.Messages.Clear();
                OpenRegister();
                Register(email, "secret", "Jane Doe");

                Assert.Equal(new[] { "Please check all input fields for errors and try again." }, Ui.Messages);
                Assert.IsType<frm_Register>(Current);
            });
        }

        [Fact]
        public void Back_from_register_restores_the_login_screen_and_its_breadcrumb()
        {
            Ui.Run(() =>
            {
                // A null target reads _Breadcrumbs as a static field, so it outlives each form;
                // clearing it drops entries left by earlier tests.
                List<FrameStartupInfo> breadcrumbs = (List<FrameStartupInfo>)Ui.Field(typeof(MainForm), null, "_Breadcrumbs");
                breadcrumbs.Clear();
                OpenRegister();
                // Opening registration from login pushes exactly one entry, which records
                // frm_Login as the screen to return to.
                Assert.Equal(typeof(frm_Login), Assert.Single(breadcrumbs).Type);

                Ui.Click(Find<Button>("btnBack"));
                WaitFor<frm_Login>();

                // Going back pops that entry again.
                Assert.Empty(breadcrumbs);
            });
        }
    }
}
