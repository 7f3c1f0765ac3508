using System.Collections.Generic;

namespace GarneLia
{
    /// <summary>
    /// Dailymotion's search answer: one page of "list" with its counts.
    /// </summary>
    class DailymotionVideo
    {
        public List<ListItem> list { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Page { get; set; }
    }

    class ListItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Description { get; set; }
        public string Thumbnail_180_URL { get; set; }
    }
}
