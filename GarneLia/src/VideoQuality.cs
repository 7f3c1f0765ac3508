/*
 * Describes one downloadable format by extension, size and URL, and turns it into a short display
 * label.
 */
namespace GarneLia
{
    public class VideoQuality
    {
        public string Extension { get; set; }
        public double SizeInMB { get; set; }
        public string DownloadURL { get; set; }

        /// <summary>
        /// Example: Extension "mp4" with SizeInMB 12.5 gives "mp4 12.500 MB" (decimal separator
        /// from the current culture); a null or empty Extension shows "&lt;unknown&gt;".
        /// </summary>
        public override string ToString()
        {
            return (string.IsNullOrEmpty(Extension) ? "<unknown>" : Extension) +
                    " " + string.Format("{0:F3} MB", SizeInMB);
        }
    }
}
