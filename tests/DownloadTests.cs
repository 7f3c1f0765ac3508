/*
 * Tests finding a video's download qualities and downloading them through the SearchBar. Qualities
 * runs a search and waits for ExtractVideoURLCompleted. StartDownload resets the recorded events,
 * starts a download into a fresh temporary folder and waits for its first progress report, so each
 * test then inspects a download that is already under way. The handlers added in Listen record
 * every progress percent and the last completion for the assertions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using GarneLia;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Finding a video's qualities and downloading them, against the stand-in for the video sites.
    /// </summary>
    public class DownloadTests : FormTest
    {
        /// <summary>
        /// A new randomly named folder for each test. RemoveFolder deletes it with its contents.
        /// </summary>
        private string folder;
        /// <summary>
        /// Created once for the fixture and cleared by StartDownload, not by Listen.
        /// </summary>
        private readonly List<int> progress = new List<int>();
        private RunWorkerCompletedEventArgs completed;

        /// <summary>
        /// NUnit runs the base class's OpenForm first, so bar already exists when these handlers
        /// are added.
        /// </summary>
        [SetUp]
        public void Listen()
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            bar.DownloadProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            bar.DownloadCompleted += (s, e) => completed = e;
        }

        [TearDown]
        public void RemoveFolder()
        {
            Directory.Delete(folder, true);
        }

        private List<VideoQuality> Qualities(SearchBar.VideoHosts site, string query)
        {
            // Single throws unless the search returns exactly one video.
            Video video = Search(site, query).Result.Videos.Single();
            List<VideoQuality> qualities = null;
            bar.ExtractVideoURLCompleted += (s, e) => qualities = (List<VideoQuality>)e.Result;
            bar.ExtractVideoURLs(video);
            // WaitFor pumps messages, so the completion event can arrive on this thread while the
            // test waits.
            Assert.IsTrue(WaitFor(() => qualities != null), "ExtractVideoURLCompleted");
            return qualities;
        }

        private string StartDownload(string url)
        {
            string path = Path.Combine(folder, "video");
            // Clearing both fields means the waits and assertions below only see events from this
            // download.
            completed = null;
            progress.Clear();
            bar.DownloadVideo(url, path);
            // Waiting for the first progress makes sure the download is running before the test
            // checks, pauses, cancels or aborts it.
            Assert.IsTrue(WaitFor(() => progress.Count > 0), "DownloadProgressChanged");
            return path;
        }

        [TestCase(SearchBar.VideoHosts.YOUTUBE, "r1.googlevideo.com", "mp4 flv 3gpp")]
        [TestCase(SearchBar.VideoHosts.VIMEO, "pdl.vimeocdn.com", "mp4 flv 3gpp")]
        [TestCase(SearchBar.VideoHosts.DAILYMOTION, "vid2.ec.dmcdn.net", "mp4")]
        [TestCase(SearchBar.VideoHosts.VEOH, "content.veoh.com", "mp4")]
        public void QualitiesAreFoundAndDownloaded(SearchBar.VideoHosts site, string host, string extensions)
        {
            List<VideoQuality> qualities = Qualities(site, "piano");
            Assert.AreEqual(extensions, string.Join(" ", qualities.Select(q => q.Extension)));
            // Take trims the expected sizes to the number of qualities, so a site with one quality
            // is compared with 0.25 only.
            Assert.AreEqual(new[] { 0.25, 0.5, 0.125 }.Take(qualities.Count), qualities.Select(q => q.SizeInMB));
            StringAssert.StartsWith("http://" + host + "/videos/cat01/0", qualities[0].DownloadURL);

            string path = StartDownload(qualities[0].DownloadURL);
            // Checked right after the first progress. 262144 bytes take 32 blocks of 8192, so the
            // download is normally not finished yet.
            Assert.AreEqual(DownloadStatus.Downloading, bar.DownloadStatus);
            Assert.Greater(bar.DownloadSpeed, 0);
            Assert.IsTrue(WaitFor(() => completed != null), "DownloadCompleted");
            Assert.IsFalse(completed.Cancelled);
            Assert.IsNull(completed.Error);
            Assert.AreEqual(DownloadStatus.Completed, bar.DownloadStatus);
            Assert.AreEqual(100, progress.Last());
            // The last block leaves total minus received at 0, so the ETA ends at 0.
            Assert.AreEqual(0, bar.ETA);
            byte[] file = File.ReadAllBytes(path);
            // 262144 bytes are the 0.25 MB announced for the first quality.
            Assert.AreEqual(262144, file.Length);
            Assert.AreEqual("cat01/0\ncat01/0\n", Encoding.ASCII.GetString(file, 0, 16));

            // Searching "train" gives one video whose page yields no quality, so the list is
            // empty.
            Assert.IsEmpty(Qualities(site, "train"), "a page that names no file");
        }

        [Test]
        public void ADownloadPausesResumesAndIsCanceledOrAborted()
        {
            // This file has 524288 bytes, twice the first one, so the pause falls in the middle of
            // it.
            string path = StartDownload("http://content.veoh.com/videos/cat01/1");
            bar.PauseDownload();
            Assert.AreEqual(DownloadStatus.Paused, bar.DownloadStatus);
            // The first 300 ms let a block already under way reach the file. Only the next 700 ms
            // must show no growth.
            Pump(300);
            long paused = new FileInfo(path).Length;
            Pump(700);
            Assert.AreEqual(paused, new FileInfo(path).Length, "a paused download stops growing");
            Assert.IsNull(completed);
            bar.ResumeDownload();
            Assert.IsTrue(WaitFor(() => completed != null), "DownloadCompleted");
            Assert.AreEqual(DownloadStatus.Completed, bar.DownloadStatus);
            Assert.AreEqual(524288, new FileInfo(path).Length);

            StartDownload("http://content.veoh.com/videos/cat01/1");
            // CancelAsync stops the download at the next block and ends as Canceled.
            bar.CancelDownloadAsync();
            Assert.IsTrue(WaitFor(() => completed != null), "DownloadCompleted");
            Assert.IsTrue(completed.Cancelled);
            Assert.AreEqual(DownloadStatus.Canceled, bar.DownloadStatus);

            StartDownload("http://content.veoh.com/videos/cat01/1");
            bar.AbortDownload();
            // The 2000 ms limit, instead of the default 15000, checks that Abort ends the download
            // promptly.
            Assert.IsTrue(WaitFor(() => completed != null, 2000), "an aborted download ends at once");
            Assert.IsTrue(completed.Cancelled);
            Assert.AreEqual(DownloadStatus.Aborted, bar.DownloadStatus);
        }
    }
}
