/*
 * Tests of the SearchBar's own look and behaviour, with no search sent: its images, the
 * placeholder text in the search box and the logo shown for the picked site. Focus changes are
 * followed by Pump, so the bar's focus handlers run before the asserts.
 */
using System.Drawing;
using System.Windows.Forms;
using GarneLia;
using NUnit.Framework;

namespace Tests
{
    public class SearchBarTests : FormTest
    {
        [Test]
        public void OpensWithItsImages()
        {
            // One icon for each of the four sites the other tests pick from.
            Assert.AreEqual(4, Private<ImageList>("listIcon").Images.Count);
            Assert.IsNotNull(Private<PictureBox>("logo").Image);
            Assert.IsNotNull(Private<PictureBox>("btnSearch").Image);
            Assert.IsNotNull(Private<PictureBox>("loading").Image);
        }

        [Test]
        public void PlaceholderClearsOnEnterAndReturnsWhenLeftEmpty()
        {
            TextBox text = Private<TextBox>("textSearch");
            // With the focus elsewhere, the box shows the placeholder in italics.
            other.Focus();
            Pump(50);
            Assert.AreEqual("search query...", text.Text);
            Assert.IsTrue(text.Font.Italic);
            bool started = false;
            bar.SearchStarted += (s, e) => started = true;
            // Return while the placeholder shows must not raise SearchStarted.
            On(text, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.IsFalse(started, "no search on the placeholder");

            // Entering the box removes the placeholder and the italics.
            text.Focus();
            Pump(50);
            Assert.AreEqual("", text.Text);
            Assert.IsFalse(text.Font.Italic);
            On(text, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.IsFalse(started, "no search on an empty box");

            text.Text = "cats";
            other.Focus();
            Pump(50);
            Assert.AreEqual("cats", text.Text, "a typed query stays");
            text.Focus();
            // Emptied and then left, the box shows the placeholder again.
            text.Text = "";
            other.Focus();
            Pump(50);
            Assert.AreEqual("search query...", text.Text);
        }

        [Test]
        public void PickingASiteShowsItsLogo()
        {
            PickSite(SearchBar.VideoHosts.VIMEO);
            // AreSame requires the very Bitmap from listLogo at the site's index, not a copy.
            Assert.AreSame(Private<Bitmap[]>("listLogo")[(int)SearchBar.VideoHosts.VIMEO], Private<PictureBox>("logo").Image);
            Assert.IsFalse(Private<ListView>("listVideoHost").Visible, "the list closes on the click");
        }
    }
}
