using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Dallevia.Communication;
using Dallevia.MobileControls;
using Xunit;

namespace Dallevia.Tests
{
    /// <summary>
    /// Rules of the base controls that every screen rests on.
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
