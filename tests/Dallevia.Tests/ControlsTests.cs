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
                CategoriesList list = new CategoriesList();
                list.Bounds = new Rectangle(0, 0, 240, 100);
                object clicked = null;
                list.ItemClicked += Item => clicked = Item;

                list.Load(new ChildCategory("Games", "arcade,puzzle,cards"));
                var rows = Lists.Items(list).Cast<CategoryListItem>().ToList();

                Assert.Equal(new[] { 0, 30, 60, 90 }, rows.Select(r => r.Top));
                Assert.Equal("All Applications", rows[3].Title);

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
            string name = (string)typeof(MainForm).Assembly.GetType("Dallevia.MobileControls.ApplicationDownloader")
                .GetMethod("FileNameFromUrl").Invoke(null, new object[] { Url });

            Assert.Equal(File == null ? "" : System.IO.Path.Combine(MainForm.CacheFolder, File), name);
        }

        [Fact]
        public void Helpers_time_save_files_and_cut_text()
        {
            long start = Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Start();
            System.Threading.Thread.Sleep(50);
            Assert.InRange(Dallevia.Diagnostincs.Performance.HighPrecisionTimer.Stop(start), 40e6, 5e9);

            string file = System.IO.Path.GetTempFileName();
            Assert.True(Dallevia.IO.File.SaveToFile("text", file));
            Assert.Equal("text", System.IO.File.ReadAllText(file));
            Assert.False(Dallevia.IO.File.SaveToFile("", file));

            Assert.Equal(new[] { "a", "b" }, Dallevia.IO.String.Substrings("<p>a</p><p> </p><p>b</p>", "<p>", "</p>"));
            Assert.Equal("", Dallevia.IO.String.Substring("<p>a", "<p>", "</p>"));
            Assert.Matches("^[0-9A-F]+-[0-9A-F]+$", Dallevia.IO.Device.UID);
        }

        [Fact]
        public void Files_of_the_program_sit_beside_it()
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

            Assert.Equal(folder, Dallevia.IO.Path.CurrentDirectory);
            Assert.Equal(folder, Dallevia.IO.Directory.CurrentDirectory);
            Assert.Equal(System.IO.Path.Combine(folder, "Cache"), MainForm.CacheFolder);
        }
    }
}
