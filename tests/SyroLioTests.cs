/*
 * Drives the main window through a search, the video context menu and a download, then checks the
 * list, the status label, the browser request and the saved file. Each test gets a fresh random
 * folder under the temp path. Set-up makes it and tear-down deletes it recursively, so files from
 * one test never reach another. RightClickTheVideoFound is the shared route to the video menu: it
 * searches, waits for exactly one result and right-clicks inside that row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarneLia;
using NUnit.Framework;
using SyroLio;

namespace Tests
{
    /// <summary>
    /// SyroLio's main window, driven as its user does, against the stand-in for the video sites.
    /// </summary>
    public class SyroLioTests : FormTest
    {
        /// <summary>
        /// Made anew before each test, so a path built from it is unique to that test.
        /// </summary>
        private string folder;

        protected override Form CreateForm()
        {
            return new MainForm();
        }

        [SetUp]
        public void MakeFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
        }

        [TearDown]
        public void RemoveFolder()
        {
            Directory.Delete(folder, true);
        }

        private ListView Videos
        {
            get { return Field<ListView>(form, "listVideos"); }
        }

        private ContextMenuVideo RightClickTheVideoFound(string query)
        {
            Search(SearchBar.VideoHosts.YOUTUBE, query);
            // Waiting for exactly one item means the query must match a single video, so more or
            // fewer results fail here rather than on the wrong row.
            Assert.IsTrue(WaitFor(() => Videos.Items.Count == 1), "the video is listed");
            Rectangle bounds = Videos.Items[0].Bounds;
            // The click lands 5 pixels inside the first row's top-left corner, so it hits that
            // item rather than a gap or the header.
            On(Videos, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 5, bounds.Y + 5, 0));
            return Field<ContextMenuVideo>(form, "menuVideo");
        }

        [Test]
        public void ASearchFillsTheList()
        {
            Search(SearchBar.VideoHosts.YOUTUBE, "cat");
            Assert.IsTrue(WaitFor(() => Videos.Items.Count == 10), "ten videos listed");
            Assert.AreEqual("Cat plays the piano", Videos.Items[0].Text);
            Assert.AreEqual("nora", Videos.Items[0].SubItems[1].Text);

            Search(SearchBar.VideoHosts.YOUTUBE, "zebra");
            Label status = Field<Label>(form, "labelStatus");
            // A query with no match leaves the list empty and puts this text in the status label.
            Assert.IsTrue(WaitFor(() => status.Text == "NO_MORE_RESULTS"), "the status is shown");
            Assert.AreEqual(0, Videos.Items.Count);
        }

        [Test]
        public void PlayOpensTheVideosPageInTheBrowser()
        {
            ContextMenuVideo menu = RightClickTheVideoFound("piano");
            Assert.AreEqual(new[] { "Play", "Download" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            string log = Path.Combine(folder, "opened");
            // The test expects the requested address to be written to this file, ending in a
            // newline.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            try
            {
                menu.playToolStripMenuItem.PerformClick();
                Assert.IsTrue(WaitFor(() => File.Exists(log) && File.ReadAllText(log) == "https://www.youtube.com/watch?v=cat01\n"),
                    "the browser is asked for the page");
            }
            finally
            {
                // Cleared even when the wait fails, so the variable never reaches later tests.
                Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
            }
        }

        [Test]
        public void DownloadListsTheQualitiesAndDownloadsThePickedOne()
        {
            RightClickTheVideoFound("piano").downloadToolStripMenuItem.PerformClick();
            // The quality menu's field is null until the qualities are shown, so its appearance
            // marks the end of the lookup.
            Assert.IsTrue(WaitFor(() => Field<ContextMenuStrip>(form, "menuQualities") != null), "the qualities are listed");
            ContextMenuStrip qualities = Field<ContextMenuStrip>(form, "menuQualities");
            // The expected labels are built with VideoQuality.ToString, so the test follows that
            // format rather than fixing one.
            Assert.AreEqual(new[] { 0.25, 0.5, 0.125 }.Zip(new[] { "mp4", "flv", "3gpp" },
                    (size, extension) => new VideoQuality { Extension = extension, SizeInMB = size }.ToString()),
                qualities.Items.Cast<ToolStripItem>().Select(i => i.Text));

            string path = Path.Combine(folder, "piano.mp4");
            string proposed = null;
            // A Forms timer ticks on the UI thread, so it can find and answer the save dialog
            // while the dialog is open. It stops after answering once.
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                // The dialog is taken to be any other open form with an accept button whose combo
                // box already holds a name containing .mp4.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.AcceptButton != null);
                ComboBox name = dialog == null ? null : dialog.Controls.OfType<ComboBox>().FirstOrDefault(c => c.Text.Contains(".mp4"));
                if (name == null)
                    return;
                answer.Stop();
                proposed = name.Text;
                name.Text = path;
                dialog.AcceptButton.PerformClick();
            };
            List<string> status = new List<string>();
            // Subscribed before the click, so every status text is recorded in order, including
            // short-lived progress text.
            Field<Label>(form, "labelStatus").TextChanged += (s, e) => status.Add(((Label)s).Text);
            answer.Start();
            qualities.Items[0].PerformClick();

            // Checked without waiting, so the dialog must already have been answered when the
            // click returned.
            Assert.AreEqual("Cat plays the piano.mp4", proposed);
            Assert.IsTrue(WaitFor(() => status.Contains("Downloaded to " + path)), "the download ends");
            Assert.That(status, Has.Some.StartsWith("Downloading: "));
            // 262144 is 0.25 × 1024 × 1024, which matches the size listed for the first quality.
            Assert.AreEqual(262144, new FileInfo(path).Length);
        }
    }
}
