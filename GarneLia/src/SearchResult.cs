/*
 * Holds what a search hands back: a SearchResult for one page with the counts the site answered,
 * event arguments that carry it with a status, and per-request state that pairs an HttpWebRequest
 * with its video host.
 */
using System.Collections.Generic;

namespace GarneLia
{
    /// <summary>
    /// One page of a search: its videos, the counts that the site answered and the answer itself.
    /// </summary>
    public class SearchResult
    {
        public SearchResult(int total, string source, int perPage, int page)
        {
            Total = total;
            Source = source;
            PerPage = perPage;
            Page = page;
            // Videos starts empty and is filled by whoever builds the result. The private setter
            // fixes the list object, not its contents.
            Videos = new List<Video>();
        }

        public int Total { get; private set; }
        public string Source { get; private set; }
        public int PerPage { get; private set; }
        public int Page { get; private set; }
        public List<Video> Videos { get; private set; }
    }

    public class SearchFinishedEventArgs : System.EventArgs
    {
        public SearchFinishedEventArgs(SearchBar.SearchStats status, SearchResult result)
        {
            Status = status;
            Result = result;
        }

        public SearchBar.SearchStats Status { get; private set; }

        /// <summary>
        /// Null unless Status is OK.
        /// </summary>
        public SearchResult Result { get; private set; }
    }

    class RequestWebServiceState
    {
        public RequestWebServiceState(System.Net.HttpWebRequest request, SearchBar.VideoHosts videoHost, bool hasBeenAborted)
        {
            Request = request;
            VideoHost = videoHost;
            HasBeenAborted = hasBeenAborted;
        }

        public System.Net.HttpWebRequest Request { get; private set; }
        public SearchBar.VideoHosts VideoHost { get; private set; }
        /// <summary>
        /// The only member that can change after construction, so a request can be marked as
        /// aborted after it was made.
        /// </summary>
        public bool HasBeenAborted { get; set; }
    }
}
