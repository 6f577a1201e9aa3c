/*
 * Tests the base controls and helpers on their own, without logging in: list layout and keyboard
 * focus, the downloader's file naming and failure handling, star taps, the timer, file saving,
 * substring helpers, the device UID and the program's folders. The downloader's type is internal,
 * so it is reached by reflection through MainForm's assembly.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Dallevia.Communication;
using Dallevia.MobileControls;
using Xunit;

namespace Dallevia.Tests
{
    /// <summary>
    /// Rules of the base controls that every screen rests on, and the helpers.
    /// </summary>
    public class ControlsTests
    {
        [Fact]
        public void A_list_lays_its_rows_out_and_clicks_the_row_the_keys_focus()
        {
            Ui.Run(() =>
            {
                // The list is 240 by 100 pixels. It gets four rows spaced 30 apart: three tags
                // plus "All Applications". The row at 90 still gets a position even though it runs
                // past the bottom edge.
                CategoriesList list = new CategoriesList();
                list.Bounds = new Rectangle(0, 0, 240, 100);
                object clicked = null;
                list.ItemClicked += Item => clicked = Item;

                list.Load(new ChildCategory("Games", "arcade,puzzle,cards"));
                var rows = Lists.Items(list).Cast<CategoryListItem>().ToList();

                Assert.Equal(new[] { 0, 30, 60, 90 }, rows.Select(r => r.Top));
                Assert.Equal("All Applications", rows[3].Title);

                // Four Down presses and one Up leave the focus on the third row. Enter then raises
                // ItemClicked with that same row object.
                list.DoKeyDown(new KeyEventArgs(Keys.Down));
                list.DoKeyDown(new KeyEventArgs(Keys.Down));
                list.DoKeyDown(new KeyEventArgs(Keys.Down));
                list.DoKeyDown(new KeyEventArgs(Keys.Down));
                list.DoKeyDown(new KeyEventArgs(Keys.Up));
                list.DoKeyDown(new KeyEventArgs(Keys.Enter));

                Assert.Same(rows[2], clicked);
                list.Dispose();
            });
        }

        [Theory]
        [InlineData("http://mirror.example.net/cab/app.cab", "app.cab")]
        [InlineData("http://files.example/cab/app.cab", null)]
        [InlineData("http://mirror.example.net/cab/app.zip", null)]
        [InlineData("http://mirror.example.net/.cab", null)]
        public void The_downloader_takes_cab_links_of_plain_http_hosts_only(string Url, string File)
        {
            // FileNameFromUrl is a static method on the internal downloader type, so it is invoked
            // by reflection. A cab link on the accepted host maps to that file name inside the
            // cache folder. Every other case in the data returns an empty string: another host,
            // another extension, or an empty file name.
            string name = (string)typeof(MainForm).Assembly.GetType("Dallevia.MobileControls.ApplicationDownloader")
                .GetMethod("FileNameFromUrl").Invoke(null, new object[] { Url });

            Assert.Equal(File == null ? "" : System.IO.Path.Combine(MainForm.CacheFolder, File), name);
        }

        [Fact]
        public void A_failed_download_keeps_the_file_downloaded_before()
        {
            Market.Start();
            System.Type type = typeof(MainForm).Assembly.GetType("Dallevia.MobileControls.ApplicationDownloader");
            object downloader = System.Activator.CreateInstance(type, true);
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kept.cab");
            System.IO.File.WriteAllText(file, "downloaded before");

            // Start is given a link to a missing resource and a target file that already has
            // content.
            type.GetMethod("Start", new[] { typeof(string), typeof(string) }).Invoke(downloader, new object[] { "http://mirror.example.net/missing", file });

            // The download runs in the background, so the test polls the private _Downloading flag
            // until it clears. The old content must survive, and the temporary file ending in "_"
            // must be gone.
            Assert.True(Ui.Until(() => !(bool)Ui.Field(type, downloader, "_Downloading")), "the download ended");
            Assert.Equal("downloaded before", System.IO.File.ReadAllText(file));
            Assert.False(System.IO.File.Exists(file + "_"));
        }

        [Fact]
        public void A_tap_sets_the_star_drawn_under_it()
        {
            Ui.Run(() =>
            {
                StarsPanel stars = new StarsPanel();
                stars.ReadOnly = false;
                stars.Bounds = new Rectangle(0, 0, 100, 12);

                // On a 100-pixel-wide panel, a tap at x = 30 is expected to set three stars.
                Ui.Call(stars, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 30, 6, 0));

                Assert.Equal(3, stars.Stars);
                stars.Dispose();
            });
        }

        [Fact]
        public void Helpers_time_save_files_and_cut_text()
        {
            // Stop with the value from Start measures a 50 ms sleep. The range of 40e6 to 5e9 fits
            // that sleep counted in nanoseconds. The second pair ignores Start's return value and
            // calls Stop with no argument, so the timer itself keeps the last start.
            long start = Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Start();
            System.Threading.Thread.Sleep(50);
            Assert.InRange(Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Stop(start), 40e6, 5e9);
            Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Start();
            System.Threading.Thread.Sleep(50);
            Assert.InRange(Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Stop(), 40e6, 5e9);

            string file = System.IO.Path.GetTempFileName();
            Assert.True(Dallevia.IO.File.SaveToFile("text", file));
            Assert.Equal("text", System.IO.File.ReadAllText(file));
            // SaveToFile reports false for empty text.
            Assert.False(Dallevia.IO.File.SaveToFile("", file));

            // Substrings drops any piece that is blank after trimming. Substring returns "" when
            // the closing marker is missing.
            Assert.Equal(new[] { "a", "b" }, Dallevia.IO.String.Substrings("<p>a</p><p> </p><p>b</p>", "<p>", "</p>"));
            Assert.Equal("", Dallevia.IO.String.Substring("<p>a", "<p>", "</p>"));
            // The UID must be two groups of uppercase hex digits joined by a hyphen.
            Assert.Matches("^[0-9A-F]+-[0-9A-F]+$", Dallevia.IO.Device.UID);
        }

        [Fact]
        public void Files_of_the_program_sit_beside_it()
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

            // Both current-directory helpers must resolve to the assembly's folder. The cache
            // folder is the "Cache" subfolder beneath it.
            Assert.Equal(folder, Dallevia.IO.Path.CurrentDirectory);
            Assert.Equal(folder, Dallevia.IO.Directory.CurrentDirectory);
            Assert.Equal(System.IO.Path.Combine(folder, "Cache"), MainForm.CacheFolder);
        }
    }
}
