using System.Collections.Generic;

namespace GarneLia
{
    /// <summary>
    /// YouTube's search answer (JSON-C): the "data" object with its counts and items.
    /// </summary>
    class YoutubeVideo
    {
        public YoutubeData data { get; set; }
    }

    class YoutubeData
    {
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; }
        public List<Item> Items { get; set; }
    }

    class Thumbnail
    {
        public string SqDefault { get; set; }
    }
}
