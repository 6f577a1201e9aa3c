/*
 * Drives download, install and uninstall through the details screen's download button. The
 * button's text steps through Download, Install, Uninstall and Retry. Installer actions are
 * checked in a log file with one tab-separated line per action. A test counts the lines before an
 * action and reads only the new ones afterwards. Tests that change what is installed, or that need
 * a newer market version, run on their own server via Market.Other. That keeps the installed state
 * seen by other tests unchanged. The auto-update tests accept the update prompt at login, then
 * follow the download and either the install or the failure.
 */
using System.IO;
using System.Linq;

using Dallevia.Communication;
using Dallevia.MobileControls;
using Xunit;

using Button = Dallevia.MobileControls.Button;

namespace Dallevia.Tests
{
    /// <summary>
    /// Download, install and uninstall, and the auto-update, each on a market server of its own.
    /// </summary>
    public class InstallTests : ProgramTest
    {
        /// <summary>
        /// The installer appends one line per action, such as "install" or "remove" followed by
        /// tab-separated arguments.
        /// </summary>
        private const string INSTALLER_LOG = "/tmp/dallevia-installer.log";

        private static string[] Installs()
        {
            // A missing log counts as no actions yet.
            return File.Exists(INSTALLER_LOG) ? File.ReadAllLines(INSTALLER_LOG) : new string[0];
        }

        /// <summary>
        /// Opens the details of an application and returns its download button, whose text shows
        /// the install state.
        /// </summary>
        private Button OpenDetails(string UniqueName)
        {
            Start();
            LogIn();
            WaitFor<frm_ShowCase>();
            frm_AppDetails.LoadFrame(UniqueName, UniqueName);
            WaitFor<frm_AppDetails>();
            return Find<Button>("btnDownload");
        }

        /// <summary>
        /// Asks the server again instead of trusting the screen, so the result reflects what the
        /// server now records.
        /// </summary>
        private static bool Installed(string UniqueName)
        {
            ApplicationDetails details = new ApplicationDetails(UniqueName);
            details.Sync();
            return details.Installed;
        }

        [Fact]
        public void Download_installs_the_application_and_uninstall_removes_it()
        {
            using (Market.Other(Market.Port + 4))
                Ui.Run(() =>
                {
                    Button button = OpenDetails("calendar_pro");
                    Assert.Equal("Download", button.Text);
                    Ui.Click(button);
                    // The download runs in the background. The button turns to Install when it
                    // ends, and the cab is saved in the cache under the application's unique name.
                    Assert.True(Ui.Until(() => button.Text == "Install"), "downloaded: " + button.Text);
                    Assert.True(File.Exists(Path.Combine(MainForm.CacheFolder, "calendar_pro.cab")));

                    int installs = Installs().Length;
                    Ui.Click(button);
                    Assert.Equal("Uninstall", button.Text);
                    // Install completes within the click. The button reads Uninstall right away,
                    // and exactly one new log line installs the cached cab.
                    Assert.StartsWith("install\t" + Path.Combine(MainForm.CacheFolder, "calendar_pro.cab"), Installs().Skip(installs).Single());
                    Assert.True(Installed("calendar_pro"));
                    Session.Current.MyApps.Browse(1);
                    Assert.Contains("calendar_pro", Session.Current.MyApps.Items.Select(a => a.UniqueName));

                    Ui.Click(button);
                    Assert.Equal("Download", button.Text);
                    // Uninstall adds one remove line after the install line, and the server no
                    // longer reports the application as installed.
                    Assert.StartsWith("remove\t/windows/ctlpnl.exe\tcplmain.cpl,10", Installs().Skip(installs + 1).Single());
                    Assert.False(Installed("calendar_pro"));
                });
        }

        [Fact]
        public void Downloading_an_outdated_application_replaces_it_and_drops_the_update_count()
        {
            using (Market.Other(Market.Port + 5))
                Ui.Run(() =>
                {
                    Button button = OpenDetails("abc_notes");
                    // abc_notes is one of the two applications with updates. Installing the new
                    // download drops NewUpdates to 1, and a later uninstall leaves it at 1.
                    Assert.Equal(2, Session.Current.NewUpdates);
                    Ui.Click(button);
                    Assert.True(Ui.Until(() => button.Text == "Install"), "downloaded: " + button.Text);
                    Ui.Click(button);

                    Assert.Equal(1, Session.Current.NewUpdates);
                    ApplicationDetails details = new ApplicationDetails("abc_notes");
                    details.Sync();
                    Assert.True(details.Installed && details.IsLatestVersion);

                    Ui.Click(button);
                    Assert.Equal("Download", button.Text);
                    Assert.Equal(1, Session.Current.NewUpdates);
                });
        }

        [Fact]
        public void A_link_the_downloader_refuses_says_the_application_is_unavailable()
        {
            Ui.Run(() =>
            {
                Button button = OpenDetails("retro_radio");
                Ui.Click(button);
                // The result of Until is not asserted here. The checks that follow show whether
                // the button reached Retry and the refusal message appeared.
                Ui.Until(() => button.Text == "Retry");

                Assert.Equal(new[] { "This application is temporary unavailable for download.\nPlease try again later or contact the author." }, Ui.Messages);
                Assert.Equal("Retry", button.Text);
            });
        }

        [Fact]
        public void Auto_update_downloads_the_setup_and_installs_it_keeping_the_cache()
        {
            // The server reports a newer market version, so login offers an update. NextAnswer
            // answers that prompt with Yes.
            using (Market.Other(Market.Port + 6, "--market-version", "2.0"))
                Ui.Run(() =>
                {
                    Start();
                    Ui.NextAnswer = System.Windows.Forms.DialogResult.Yes;
                    LogIn();
                    WaitFor<frm_AutoUpdate>();
                    Button next = Find<Button>("btnNextStep");
                    Assert.True(Ui.Until(() => next.Text == "Install"), "downloaded: " + next.Text);
                    Assert.StartsWith("Download complete!", Find<Label>("lblDownload").Text);

                    int installs = Installs().Length;
                    // Install closes the program and keeps setup.cab in the cache. The installer
                    // runs after that, so the test polls until the log grows.
                    Ui.Click(next);
                    Ui.Pump(500);

                    Assert.True(Form.IsDisposed);
                    Assert.True(File.Exists(Path.Combine(MainForm.CacheFolder, "setup.cab")));
                    Assert.True(Ui.Until(() => Installs().Length > installs), "the setup ran");
                    Assert.StartsWith("install\t" + Path.Combine(MainForm.CacheFolder, "setup.cab"), Installs().Last());
                });
        }

        [Fact]
        public void A_short_update_download_fails_and_back_returns_to_login()
        {
            // With this link the update download fails. No setup.cab is left behind, and the
            // next-step button leads back to the login screen.
            using (Market.Other(Market.Port + 7, "--market-version", "2.0", "--market-link", "http://ad.qwapi.com/track"))
                Ui.Run(() =>
                {
                    Start();
                    Ui.NextAnswer = System.Windows.Forms.DialogResult.Yes;
                    LogIn();
                    WaitFor<frm_AutoUpdate>();
                    Assert.True(Ui.Until(() => Find<Label>("lblDownload").Text.StartsWith("Download failed!")));

                    Assert.False(File.Exists(Path.Combine(MainForm.CacheFolder, "setup.cab")));

                    Ui.Click(Find<Button>("btnNextStep"));
                    WaitFor<frm_Login>();
                });
        }
    }
}
