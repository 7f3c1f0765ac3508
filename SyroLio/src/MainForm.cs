/*
 * Shows a SearchBar's results in a list and drives downloads from it. SearchFinished refills the
 * list. A right-click builds a ContextMenuVideo for the clicked row. Download asks the bar for the
 * video's qualities, and their completion opens a menu of them. A picked quality goes through a
 * save dialog to SearchBar.DownloadVideo, whose progress and completion events fill the status
 * label. The chosen video and the dialog's file name are kept in fields between these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GarneLia;

namespace SyroLio
{
    /// <summary>
    /// The main window: the SearchBar at its top, the videos of the last search below it and a
    /// line of status text at its bottom. Right-clicking a video opens its ContextMenuVideo.
    /// </summary>
    class MainForm : Form
    {
        private SearchBar searchBar;
        private ListView listVideos;
        private Label labelStatus;
        private SaveFileDialog saveFileDialog;
        /// <summary>
        /// Replaced on every right-click. The Play and Download handlers read the video from the
        /// latest menu.
        /// </summary>
        private ContextMenuVideo menuVideo;
        private ContextMenuStrip menuQualities;
        /// <summary>
        /// Kept from the Download click until a quality is picked, because quality_Click builds the
        /// file name from its title.
        /// </summary>
        private Video downloadVideo;

        public MainForm()
        {
            InitializeComponent();
            searchBar.SearchFinished += searchBar_SearchFinished;
            searchBar.ExtractVideoURLCompleted += searchBar_ExtractVideoURLCompleted;
            searchBar.DownloadProgressChanged += (s, e) => labelStatus.Text = string.Format("Downloading: {0} %", e.ProgressPercentage);
            searchBar.DownloadCompleted += searchBar_DownloadCompleted;
        }

        /// <summary>
        /// Posts its work with BeginInvoke, which queues it on the UI thread without blocking the
        /// thread that raised the event.
        /// </summary>
        private void searchBar_SearchFinished(object sender, SearchFinishedEventArgs e)
        {
            // raised on a worker thread
            BeginInvoke((Action)(() =>
            {
                listVideos.Items.Clear();
                // OK leaves the label empty. Any other status shows its enum name, for example
                // NO_MORE_RESULTS.
                labelStatus.Text = e.Status == SearchBar.SearchStats.OK ? "" : e.Status.ToString();
                // The list is already cleared, so a search that did not succeed leaves it empty.
                if (e.Result == null)
                    return;
                // Each row keeps its Video in Tag, which listVideos_MouseUp casts back when the
                // row is right-clicked.
                foreach (Video video in e.Result.Videos)
                    listVideos.Items.Add(new ListViewItem(new[] { video.Title, video.Uploader }) { Tag = video });
            }));
        }

        private void listVideos_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewItem item = listVideos.GetItemAt(e.X, e.Y);
            // Left clicks and clicks on empty space below the rows do nothing.
            if (e.Button != MouseButtons.Right || item == null)
                return;
            menuVideo = new ContextMenuVideo((Video)item.Tag);
            menuVideo.playToolStripMenuItem.Click += playToolStripMenuItem_Click;
            menuVideo.downloadToolStripMenuItem.Click += downloadToolStripMenuItem_Click;
            menuVideo.Show(listVideos, e.Location);
        }

        private void playToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the video page with the system's default handler for the address.
                Process.Start(menuVideo.VideoInfo.URL);
            }
            catch (Win32Exception)
            {
                // Mono on Linux finds xdg-open but does not hand it the address
                Process.Start("xdg-open", menuVideo.VideoInfo.URL);
            }
        }

        private void downloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            downloadVideo = menuVideo.VideoInfo;
            labelStatus.Text = "Finding the download qualities...";
            searchBar.ExtractVideoURLs(downloadVideo);
        }

        private void searchBar_ExtractVideoURLCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only when Error is null, because RunWorkerCompletedEventArgs.Result
            // throws for a failed worker. A null or other result type ends as null through "as".
            List<VideoQuality> qualities = e.Error == null ? e.Result as List<VideoQuality> : null;
            if (qualities == null || qualities.Count == 0)
            {
                labelStatus.Text = "No download quality found for this video.";
                return;
            }
            labelStatus.Text = "Pick a quality.";
            menuQualities = new ContextMenuStrip();
            foreach (VideoQuality quality in qualities)
                menuQualities.Items.Add(quality.ToString(), null, quality_Click).Tag = quality;
            // Opens at the mouse position, converted to the list's own coordinates.
            menuQualities.Show(listVideos, listVideos.PointToClient(Cursor.Position));
        }

        private void quality_Click(object sender, EventArgs e)
        {
            menuQualities.Close();
            VideoQuality quality = (VideoQuality)((ToolStripItem)sender).Tag;
            // For example, the title "Cat plays the piano" with the extension "mp4" gives "Cat
            // plays the piano.mp4". An empty extension adds no dot.
            string name = downloadVideo.Title + (string.IsNullOrEmpty(quality.Extension) ? "" : "." + quality.Extension);
            // Every character that is invalid in a file name becomes an underscore, for example
            // "AC/DC.mp4" becomes "AC_DC.mp4".
            saveFileDialog.FileName = string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                searchBar.DownloadVideo(quality.DownloadURL, saveFileDialog.FileName);
        }

        private void searchBar_DownloadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is tested first, so both a canceled and an aborted download show as
            // canceled.
            if (e.Cancelled)
                labelStatus.Text = "Download canceled.";
            else if (e.Error != null)
                labelStatus.Text = "Download failed: " + e.Error.Message;
            else
                labelStatus.Text = "Downloaded to " + saveFileDialog.FileName;
        }

        private void InitializeComponent()
        {
            this.searchBar = new GarneLia.SearchBar();
            this.listVideos = new System.Windows.Forms.ListView();
            this.labelStatus = new System.Windows.Forms.Label();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // searchBar
            // 
            this.searchBar.Location = new System.Drawing.Point(0, 0);
            this.searchBar.Name = "searchBar";
            // 
            // listVideos
            // 
            this.listVideos.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listVideos.Columns.Add("Title", 380);
            this.listVideos.Columns.Add("Uploader", 180);
            this.listVideos.FullRowSelect = true;
            this.listVideos.Location = new System.Drawing.Point(0, 127);
            this.listVideos.Name = "listVideos";
            this.listVideos.Size = new System.Drawing.Size(600, 253);
            this.listVideos.View = System.Windows.Forms.View.Details;
            this.listVideos.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listVideos_MouseUp);
            // 
            // labelStatus
            // 
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(600, 20);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.listVideos);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.searchBar);
            this.Name = "MainForm";
            this.Text = "SyroLio";
            this.ResumeLayout(false);
        }
    }
}
