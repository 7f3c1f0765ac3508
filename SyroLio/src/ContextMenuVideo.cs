/*
 * Builds a right-click menu for one Video with Play and Download items; callers attach click
 * handlers through the public properties, since the menu wires no actions itself.
 */
using System.Windows.Forms;
using GarneLia;

namespace SyroLio
{
    class ContextMenuVideo : System.Windows.Forms.ContextMenuStrip
    {
        public ToolStripMenuItem playToolStripMenuItem { get; private set; }
        public ToolStripMenuItem downloadToolStripMenuItem { get; private set; }
        public Video VideoInfo { get; private set; }

        public ContextMenuVideo(Video vid)
        {
            // Keeps the video so a click handler can tell which item the menu was opened for.
            VideoInfo = vid;
            playToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            playToolStripMenuItem.Name = "playToolStripMenuItem";
            playToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            playToolStripMenuItem.Text = "Play";
            // downloadToolStripMenuItem
            downloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            downloadToolStripMenuItem.Name = "downloadToolStripMenuItem";
            downloadToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            downloadToolStripMenuItem.Text = "Download";
            // Items show in the order added, so Play sits above Download.
            this.Items.Add(playToolStripMenuItem);
            this.Items.Add(downloadToolStripMenuItem);
        }
    }
}
