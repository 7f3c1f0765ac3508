/*
 * Read-only record of one video's display fields, filled once through the constructor. Each
 * property only returns its private backing field, and nothing in the class assigns those fields
 * again, so values stay as constructed.
 */
namespace GarneLia
{
    public class Video
    {
        /// <summary>
        /// Arguments are stored exactly as given, with no null or format checks; note that thumb
        /// becomes UrlThumbnail and embed becomes EmbedCode.
        /// </summary>
        public Video(string title, string uploader, string desc, string thumb, string url, string embed)
        {
            _title = title;
            _uploader = uploader;
            _desc = desc;
            _thumb = thumb;
            _url = url;
            _embed = embed;
        }
        private string _title;
        public string Title
        {
            get { return _title; }
        }
        private string _uploader;
        public string Uploader
        {
            get { return _uploader; }
        }
        private string _desc;
        public string Description
        {
            get { return _desc; }
        }
        private string _thumb;
        public string UrlThumbnail
        {
            get { return _thumb; }
        }
        private string _url;
        public string URL
        {
            get { return _url; }
        }
        private string _embed;
        public string EmbedCode
        {
            get { return _embed; }
        }
    }
}
