/*
 * Tests searching through the SearchBar on each site: the fields of a found video, paging through
 * a result, suggestions while typing, and error statuses. The error statuses come from an
 * unreachable proxy or from a local listener that answers with a body that is not XML. Each search
 * goes through FormTest.Search and Finished. So every result checked here arrived by the bar's
 * SearchStarted and SearchFinished events.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using GarneLia;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Searches through the SearchBar against the stand-in for the video sites (stubs/).
    /// </summary>
    public class SearchTests : FormTest
    {
        /// <summary>
        /// Each case gives the page URL and a fragment of the embed code that the site's first
        /// video must carry.
        /// </summary>
        [TestCase(SearchBar.VideoHosts.YOUTUBE, "https://www.youtube.com/watch?v=cat01", "http://www.youtube.com/v/cat01")]
        [TestCase(SearchBar.VideoHosts.VIMEO, "http://vimeo.com/cat01", "http://player.vimeo.com/video/cat01")]
        [TestCase(SearchBar.VideoHosts.DAILYMOTION, "http://www.dailymotion.com/video/cat01", "http://www.dailymotion.com/embed/video/cat01")]
        [TestCase(SearchBar.VideoHosts.VEOH, "http://www.veoh.com/watch/cat01", "permalinkId=cat01")]
        public void SearchFindsTheMatchingVideosPageByPage(SearchBar.VideoHosts site, string url, string embed)
        {
            SearchFinishedEventArgs e = Search(site, "piano");
            Assert.AreEqual(SearchBar.SearchStats.OK, e.Status);
            Video video = e.Result.Videos.Single();
            Assert.AreEqual("Cat plays the piano", video.Title);
            Assert.AreEqual("nora", video.Uploader);
            Assert.AreEqual("A grey cat plays a short tune.", video.Description);
            StringAssert.Contains("cat01", video.UrlThumbnail);
            Assert.AreEqual(url, video.URL);
            StringAssert.Contains(embed, video.EmbedCode);

            e = Search(site, "cat");
            Assert.AreEqual(SearchBar.SearchStats.OK, e.Status);
            // 11 videos at 10 a page give a full first page, one video on page 2 and none on page
            // 3.
            Assert.AreEqual(11, e.Result.Total);
            Assert.AreEqual(10, e.Result.Videos.Count);
            // Paging raises the same events as a search, so Finished waits for it too.
            bar.GetSearchResultOnPage(2);
            e = Finished();
            Assert.AreEqual(SearchBar.SearchStats.OK, e.Status);
            Assert.AreEqual(2, e.Result.Page);
            Assert.AreEqual("Old cat, new tricks", e.Result.Videos.Single().Title);
            bar.GetSearchResultOnPage(3);
            Assert.AreEqual(SearchBar.SearchStats.NO_MORE_RESULTS, Finished().Status);

            // A query that matches nothing gives NO_MORE_RESULTS, not OK with an empty list.
            Assert.AreEqual(SearchBar.SearchStats.NO_MORE_RESULTS, Search(site, "zebra").Status);
            // A query holding "&" must still reach the site whole and match exactly one video.
            Assert.AreEqual("Cat in the snow", Search(site, "cat & snow").Result.Videos.Single().Title);
        }

        [Test]
        public void SuggestionsFillTheListAndOneIsTaken()
        {
            TextBox text = Private<TextBox>("textSearch");
            ListBox list = Private<ListBox>("listSuggestion");
            text.Focus();
            text.Text = "cat";
            // Suggestions arrive some time after typing, so the test waits for the list to show
            // all eight.
            Assert.IsTrue(WaitFor(() => list.Visible && list.Items.Count == 8), "suggestions for cat");
            // Down from the box selects the first suggestion.
            On(text, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Assert.AreEqual(0, list.SelectedIndex);
            // Enter on the list takes the selected suggestion into the box and hides the list.
            On(list, "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.AreEqual("cat plays the piano", text.Text);
            Assert.IsFalse(list.Visible);

            Func<string, bool> showsOnly = item => list.Visible && list.Items.Count == 1 && (string)list.Items[0] == item;
            text.Text = "cat in";
            Assert.IsTrue(WaitFor(() => showsOnly("cat in the snow")), "suggestions for cat in");
            // Escape hides the list without taking a suggestion.
            On(text, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.IsFalse(list.Visible);
            text.Text = "cat on";
            Assert.IsTrue(WaitFor(() => showsOnly("cat on the stairs")), "suggestions for cat on");
            list.SelectedIndex = 0;
            // A double-click takes the selected suggestion, as Enter does.
            On(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.AreEqual("cat on the stairs", text.Text);
        }

        [Test]
        public void AFailedRequestOrAMalformedAnswerEndsInAnError()
        {
            // Kept so that the finally block can restore it for later tests.
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            // Cleared so that the assert below only sees an exception from this search.
            SearchBar.LastWebException = null;
            // The test relies on searches using the proxy named in http_proxy. Nothing normally
            // listens on port 9 of the loopback address, so the request fails.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            try
            {
                SearchBar.SearchStats status = Search(SearchBar.VideoHosts.DAILYMOTION, "cat").Status;
                // The refused connection may surface as any of these three statuses.
                Assert.That(status, Is.AnyOf(SearchBar.SearchStats.NO_INTERNET_CONNECTION, SearchBar.SearchStats.TIMEOUT,
                    SearchBar.SearchStats.UNKNOWN_INTERNET_CONNECTION_ERROR));
                Assert.IsNotNull(SearchBar.LastWebException);

                // a proxy that answers with a body that is no XML
                listener.Start();
                // Accepts a single connection, reads the request once and answers with "no xml",
                // whose 6 bytes match the Content-Length.
                listener.BeginAcceptTcpClient(accepted =>
                {
                    using (TcpClient client = listener.EndAcceptTcpClient(accepted))
                    using (NetworkStream stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: 6\r\nConnection: close\r\n\r\nno xml");
                        stream.Write(answer, 0, answer.Length);
                    }
                }, null);
                // Port 0 let the system pick a free port. It can be read from LocalEndpoint once
                // Start has run.
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.AreEqual(SearchBar.SearchStats.UNKNOWN_ERROR, Search(SearchBar.VideoHosts.VEOH, "cat").Status);
            }
            finally
            {
                // Runs even when an assert fails, so later tests get the original proxy and no
                // open listener.
                listener.Stop();
                Environment.SetEnvironmentVariable("http_proxy", proxy);
            }
            // With the proxy restored, a new search succeeds, so an error leaves the bar usable.
            Assert.AreEqual(SearchBar.SearchStats.OK, Search(SearchBar.VideoHosts.VEOH, "cat").Status, "a new search after the error");
        }
    }
}
