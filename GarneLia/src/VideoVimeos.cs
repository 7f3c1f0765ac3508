/*
 * Plain mutable data holders for Vimeo-style results: a paged list wrapper, a per-video record
 * with owner and thumbnails, a request wrapper, three width/height/URL types named mobile, HD and
 * SD, and a general Item. Each property only reads or writes its backing field with no validation,
 * so anything never assigned stays null or zero. All these types are internal to the assembly,
 * unlike the public Veoh types.
 */
using System.Collections.Generic;

namespace GarneLia
{
    /// <summary>
    /// Page, PerPage and Total are stored independently; nothing checks that the list's count
    /// matches PerPage or that Page stays within range of Total.
    /// </summary>
    class VideoVimeos
    {
        /// <summary>
        /// Null until a list is assigned, so readers must check before iterating.
        /// </summary>
        private List<VideoVimeo> _videos;
        private int _page;
        private int _perpage;
        private int _total;

        /// <summary>
        /// Despite the singular name, this exposes the whole list; the setter replaces the list
        /// reference rather than adding to it.
        /// </summary>
        public List<VideoVimeo> Video
        {
            get { return _videos; }
            set { _videos = value; }
        }
        public int Page
        {
            get { return _page; }
            set { _page = value; }
        }
        public int PerPage
        {
            get { return _perpage; }
            set { _perpage = value; }
        }
        public int Total
        {
            get { return _total; }
            set { _total = value; }
        }
    }

    /// <summary>
    /// Owner and Thumbnails hold references to VimeoOwner and VimeoThumbs objects and stay null
    /// unless set; Duration defaults to zero.
    /// </summary>
    class VideoVimeo
    {
        private int _duration;
        private string _title;
        private string _desc;
        private string _id;
        private VimeoOwner _owner;
        private VimeoThumbs _thumbs;


        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Description
        {
            get { return _desc; }
            set { _desc = value; }
        }
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public VimeoOwner Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        public VimeoThumbs Thumbnails
        {
            get { return _thumbs; }
            set { _thumbs = value; }
        }

    }

    /// <summary>
    /// Only wraps a VimeoRequest reference; a null Request means none was assigned.
    /// </summary>
    class VimeoVideoExtract
    {
        private VimeoRequest _request;

        public VimeoRequest Request
        {
            get { return _request; }
            set { _request = value; }
        }
    }

    /// <summary>
    /// VimeoMobile, VimeoHD and VimeoSD have identical members but are separate types, so one
    /// cannot be passed where another is expected.
    /// </summary>
    class VimeoMobile
    {
        private int _height;
        private int _width;
        private string _url;

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }

    class VimeoHD
    {
        private int _height;
        private int _width;
        private string _url;

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }

    class VimeoSD
    {
        private int _height;
        private int _width;
        private string _url;

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }

    /// <summary>
    /// Unlike VideoVimeo, Item keeps the uploader as a plain string and uses a Thumbnail type
    /// instead of VimeoThumbs.
    /// </summary>
    class Item
    {
        private string _id;
        private string _title;
        private string _desc;
        private string _uploader;
        private Thumbnail _thumbnail;
        private int _duration;


        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Description
        {
            get { return _desc; }
            set { _desc = value; }
        }
        public string Uploader
        {
            get { return _uploader; }
            set { _uploader = value; }
        }
        /// <summary>
        /// This property name is lowercase, unlike its siblings, so any code or mapping that binds
        /// by name must use the exact spelling thumbnail.
        /// </summary>
        public Thumbnail thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; }
        }
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

    }
}
