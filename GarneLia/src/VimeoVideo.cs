using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarneLia
{
    /// <summary>
    /// Vimeo's search answer: "videos" holds the page and its counts.
    /// </summary>
    class VimeoVideo
    {
        public VideoVimeos Videos { get; set; }
    }

    class VimeoOwner
    {
        public string Display_Name { get; set; }
    }

    class VimeoThumbs
    {
        public List<VimeoThumbnail> Thumbnail { get; set; }
    }

    class VimeoThumbnail
    {
        [JsonProperty("_content")]
        public string Content { get; set; }
    }

    /// <summary>
    /// The "request" part of a video's player configuration, which names its files.
    /// </summary>
    class VimeoRequest
    {
        public VimeoFiles Files { get; set; }
    }

    class VimeoFiles
    {
        public VimeoH264 H264 { get; set; }
    }

    class VimeoH264
    {
        public VimeoHD Hd { get; set; }
        public VimeoMobile Mobile { get; set; }
        public VimeoSD Sd { get; set; }
    }
}
