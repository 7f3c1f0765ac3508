/*
 * Implements a Windows Forms search box that queries one of four video hosts, offers live query
 * suggestions, and extracts and downloads video files. Typing raises TextChanged, which starts an
 * asynchronous suggestion request; its reply is parsed and marshalled back into the suggestion
 * list. Enter or the search button runs StartSearch, which fixes lastquery and calls
 * GetSearchResultOnPage. That method builds a host-specific HttpWebRequest, starts it
 * asynchronously and guards it with a thread-pool timeout, and the completion callback turns the
 * reply into a SearchResult and raises SearchFinished. ExtractVideoURLs and DownloadVideo run on
 * background workers and report through their own events, while the static timeout and last web
 * exception are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using System.Drawing;
using GarneLia.Properties;
using Newtonsoft.Json;
using System.Web;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Xml.Serialization;

namespace GarneLia
{
    /// <summary>
    /// Holds all search, suggestion and download state for one control instance. IsSearching blocks
    /// overlapping searches, and showListDrop and showListSuggestion record which popup the next
    /// toggle should open.
    /// </summary>
    public class SearchBar : UserControl
    {
        /// <summary>
        /// Outcome codes carried by SearchFinishedEventArgs. OK comes with a filled SearchResult
        /// and every other value with a null result. EMPTY_RESULT means the reply had no result
        /// container; NO_MORE_RESULTS means the container was there but held no items.
        /// </summary>
        public enum SearchStats
        {
            OK, TIMEOUT, EMPTY_RESULT, NO_MORE_RESULTS, NO_INTERNET_CONNECTION, UNKNOWN_INTERNET_CONNECTION_ERROR, UNKNOWN_ERROR
        }

        /// <summary>
        /// The numeric order of these values is used as an index into listLogo and must match the
        /// item order of listVideoHost, which the designer fills as Youtube, Vimeo, Dailymotion,
        /// Veoh. Reordering either one breaks host selection.
        /// </summary>
        public enum VideoHosts
        {
            YOUTUBE, VIMEO, DAILYMOTION, VEOH
        }

        

        /// <summary>
        /// Timeout in milliseconds, shared by all instances. It is applied to
        /// HttpWebRequest.Timeout, to ReadWriteTimeout and to the thread-pool wait that aborts a
        /// search request, so 10000 gives each search ten seconds.
        /// </summary>
        static int _requesttimeout = 10000;

        #region Private Field

        /// <summary>
        /// Inverted toggle: true means the host list is hidden and the next click on the dropdown
        /// should show it. showDrop and hideDrop keep this flag in step with the list's visibility.
        /// </summary>
        private bool showListDrop = true;

        /// <summary>
        /// Page number the user asked for, in 1-based terms. It is stored before the host-specific
        /// conversion, so result objects report the requested page.
        /// </summary>
        private int curpage = 0;
        /// <summary>
        /// Same inverted meaning as showListDrop, for the suggestion list. True means the list is
        /// hidden, so a Down key press in the box fetches suggestions instead of moving focus.
        /// </summary>
        private bool showListSuggestion = true;
        /// <summary>
        /// Set only after ProcessSuggestingFinished has filled the list. It is reset at the start
        /// of every suggestion request and on any failure, so Down moves into the list only when it
        /// holds a finished result.
        /// </summary>
        private bool suggSuccess = false;
        /// <summary>
        /// One-shot switch for textSearch_TextChanged. A value of 1 makes the next text change skip
        /// fetching suggestions and moves it to 2; after that, changes fetch again.
        /// </summary>
        private int swSugg = 0;
        /// <summary>
        /// Query used for every page request. Only StartSearch replaces it from the box, so paging
        /// keeps searching the same words even if the box was edited.
        /// </summary>
        string lastquery;
        VideoHosts selectedVideoHost = VideoHosts.YOUTUBE;

        /// <summary>
        /// The regular font and the italic placeholder font. The textbox handlers use the italic
        /// style to tell the placeholder text from real input.
        /// </summary>
        readonly Font defaultFontSearch = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        readonly Font placeholderFontSearch = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

        private string searchPlaceholder = "search query...";
        /// <summary>
        /// Logos indexed by the VideoHosts value, in the same order as the enum.
        /// </summary>
        private Bitmap[] listLogo = { Resources.youtube, Resources.vimeo, Resources.dailymotion, Resources.veoh };

        /// <summary>
        /// Suggestion endpoint; the URL-encoded box content is appended directly after q=.
        /// </summary>
        string suggestUrl = "http://suggestqueries.google.com/complete/search?client=youtube&ds=yt&q=";
        /// <summary>
        /// Results requested per page from every host. It is also used to turn a page number into
        /// the 1-based start index for YOUTUBE.
        /// </summary>
        readonly int perpage = 10;

        /// <summary>
        /// Host query templates. {0} takes the URL-encoded query and {1} the page size. {2} takes
        /// the paging value prepared by GetSearchResultOnPage, which is a page number, a 1-based
        /// start index or a zero-based offset depending on the host.
        /// </summary>
        readonly string vimeoURI = "http://vimeo.com/api/rest/v2?format=json&method=vimeo.videos.search&query={0}&per_page={1}&page={2}&sort=relevant&full_response=1";
        readonly string youtubeURI = "https://gdata.youtube.com/feeds/api/videos?orderby=relevance&q={0}&max-results={1}&start-index={2}&v=2&format=5&alt=jsonc";
        readonly string dailymotionURI = "https://api.dailymotion.com/videos?fields=description,id%2Cowner%2Cthumbnail_180_url%2Ctitle&search={0}&sort=relevance&limit={1}&page={2}";
        readonly string veohURI = "http://www.veoh.com/rest/v2/execute.xml?method=veoh.search.video&sort=most+viewed&userQuery={0}&safe=false&maxResults={1}&offset={2}&apiKey=YOUR_VEOH_API_KEY";
        /// <summary>
        /// Milliseconds before a pending suggestion request is aborted by SuggestingTimedOut.
        /// Suggestion requests set no HttpWebRequest.Timeout, so this wait is their only limit.
        /// </summary>
        readonly int SUGGESTION_TIMEOUT = 2000;    //in ms

        // indicating whether currently searching
        bool IsSearching = false;

        // indicating wheter currently get suggestion
        bool IsSuggesting = false;

        // searching thread
        System.Threading.RegisteredWaitHandle requestWaitHandle;

        // downloader
        FileDownloader downloader;

        /// <summary>
        /// Most recent network error from searching or suggesting, shared across instances and
        /// readable through LastWebException. A timed-out suggestion stores a synthetic Timeout
        /// exception here.
        /// </summary>
        private static WebException _lastWebException;
        #endregion


        #region Contructor
        /// <summary>
        /// Starts in placeholder state. The designer puts the placeholder text in the box and the
        /// italic font set here marks it, so textSearch_Enter clears it on first focus. Both popups
        /// start hidden, which sets their toggle flags to true.
        /// </summary>
        public SearchBar()
        {
            InitializeComponent();

            textSearch.Font = placeholderFontSearch;

            //hide dropdown (video hosts)

            hideDrop();
            hideSuggestion();
            loading.BringToFront();

            //hide loading indicator
            loading.Hide();

            lastquery = null;
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Key handling for the search box. Down either requests suggestions (when the list is
        /// hidden) or moves focus into an already filled list and selects its first entry. Return
        /// hides suggestions and starts a new search from page 1, and Escape only hides the
        /// suggestion list.
        /// </summary>
        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                //fire text change event to show suggestion

                if (showListSuggestion)
                    textSearch_TextChanged(sender, e);

                //set focus to suggestion list

                else
                {
                    // Focus moves only when the last suggestion request completed and produced at
                    // least one item, so an empty or failed list never takes focus.
                    if (suggSuccess)
                    {
                        if (listSuggestion.Items.Count > 0)
                        {
                            listSuggestion.Focus();
                            listSuggestion.SetSelected(0, true);
                        }
                    }
                }
            }
            else if (e.KeyCode == Keys.Return)
            {
                hideSuggestion();

                //start new search
                StartSearch();
            }
            else if (e.KeyCode == Keys.Tab)
            {
            }
            else if (e.KeyCode == Keys.Escape)
            {
                hideSuggestion();
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            //start new search
            StartSearch();
        }

        /// <summary>
        /// Keys typed while the suggestion list has focus. Enter copies the selected suggestion
        /// into the box. Printable characters (code 32 and up) are appended to the box and
        /// backspace (code 8) removes its last character; in both cases focus returns to the box
        /// with the caret at the end.
        /// </summary>
        private void listSuggestion_KeyPress(object sender, KeyPressEventArgs e)
        {
            //enter key pressed

            if (e.KeyChar == (char)13)
            {
                // Set before the text is replaced, so the TextChanged raised by that assignment
                // does not fetch suggestions for the chosen entry again.
                swSugg = 1;

                //get selected item

                ListBox l = sender as ListBox;
                if (l.SelectedItem != null)
                {
                    //enter search text box and move caret to the end
                    textSearch.Text = l.SelectedItem.ToString();
                    // A zero-length selection at the end places the caret after the inserted text.
                    textSearch.Select(textSearch.Text.Length, 0);

                    //hide suggestion list
                    hideSuggestion();
                }
            }
            else if (e.KeyChar >= 32)
            {
                //other than enter, backspace and escape pressed, insert character to search box

                textSearch.Text += e.KeyChar;
                textSearch.Select(textSearch.Text.Length, 0);
                textSearch.Focus();
            }
            else if (e.KeyChar == (char)8)
            {
                textSearch.Text = textSearch.Text.Remove(textSearch.Text.Length - 1);
                textSearch.Select(textSearch.Text.Length, 0);
                textSearch.Focus();
            }
        }

        /// <summary>
        /// A double click is treated exactly like pressing Enter on the selected entry.
        /// </summary>
        private void listSuggestion_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            listSuggestion_KeyPress(sender, new KeyPressEventArgs((char)13));
        }

        private void panelDropdown_MouseDown(object sender, MouseEventArgs e)
        {
            //change background color when mouse pressed

            panelDropdown.BackColor = Color.Turquoise;
        }

        /// <summary>
        /// Restores the normal colour and toggles the host list. Opening the list also closes the
        /// suggestion list, so the two popups never show together.
        /// </summary>
        private void panelDropdown_MouseUp(object sender, MouseEventArgs e)
        {
            panelDropdown.BackColor = Color.Transparent;

            //show list dropdown when dropdown button pressed

            if (showListDrop)
            {
                showDrop();
                hideSuggestion();
            }
            else
            {
                hideDrop();
            }
        }

        private void panelDropdown_MouseHover(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void panelDropdown_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// If the box is left empty, the placeholder is put back. The font is switched before the
        /// text, so the TextChanged raised by the assignment already sees the italic style and does
        /// not request suggestions for the placeholder.
        /// </summary>
        private void textSearch_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textSearch.Text))
            {
                textSearch.Font = placeholderFontSearch;
                textSearch.Text = searchPlaceholder;
            }
        }

        /// <summary>
        /// On focus, an italic font means the box still holds the placeholder, so it is cleared and
        /// switched to the regular font. Real text is left alone.
        /// </summary>
        private void textSearch_Enter(object sender, EventArgs e)
        {
            if (textSearch.Font.Style == System.Drawing.FontStyle.Italic)
            {
                textSearch.Font = defaultFontSearch;
                textSearch.Text = "";
            }
        }

        private void listSuggestion_KeyDown(object sender, KeyEventArgs e)
        {
            //if escape key pressed, hide suggestion list

            if (e.KeyCode == Keys.Escape)
            {
                hideSuggestion();
            }
        }

        /// <summary>
        /// Escape closes both popups. The designer attaches this handler to the control itself, to
        /// the dropdown panel and to its two pictures.
        /// </summary>
        private void panelDropdown_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.hideDrop();
                this.hideSuggestion();
            }
        }

        private void btnSearch_MouseHover(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void btnSearch_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// These four helpers are the only places that change popup visibility, and each keeps its
        /// inverted flag in step.
        /// </summary>
        private void showDrop()
        {
            showListDrop = false;
            listVideoHost.Show();
        }

        private void hideDrop()
        {
            showListDrop = true;
            listVideoHost.Hide();
        }

        private void showSuggestion()
        {
            showListSuggestion = false;
            listSuggestion.Show();
        }

        private void hideSuggestion()
        {
            showListSuggestion = true;
            listSuggestion.Hide();
        }

        /// <summary>
        /// The selected row index is cast straight to VideoHosts and used to pick the logo. This
        /// relies on the list, the enum and listLogo sharing one order. When the event reports no
        /// selection, host and logo stay as they were.
        /// </summary>
        private void listVideoHost_SelectedIndexChanged(object sender, EventArgs e)
        {
            //change selected video host and its logo

            ListView l = sender as ListView;
            if (l.SelectedIndices.Count > 0)
            {
                selectedVideoHost = (VideoHosts)(l.SelectedIndices[0]);
                logo.Image = listLogo[(int)selectedVideoHost];
            }
        }

        /// <summary>
        /// Clicking a host or pressing Enter in the list closes it and returns focus to the search
        /// box. The selection made in SelectedIndexChanged is kept.
        /// </summary>
        private void listVideoHost_MouseClick(object sender, MouseEventArgs e)
        {
            hideDrop();
            textSearch.Focus();
        }

        private void listVideoHost_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                hideDrop();
                textSearch.Focus();
            }
        }

        /// <summary>
        /// A click on the control's own background closes both popups and takes focus from the box,
        /// which triggers textSearch_Leave.
        /// </summary>
        private void SearchBar_MouseClick(object sender, MouseEventArgs e)
        {
            hideDrop();
            hideSuggestion();

            this.Focus();
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised once per search with the outcome and, on OK, the results. It is raised from the
        /// request's completion or timeout callback, which run on thread-pool threads, so handlers
        /// that touch controls must marshal to the UI thread themselves.
        /// </summary>
        public event EventHandler<SearchFinishedEventArgs> SearchFinished;

        /// <summary>
        /// Raised synchronously on the calling thread just before each search request is sent.
        /// </summary>
        public event EventHandler SearchStarted;

        /// <summary>
        /// These handlers are copied onto each new FileDownloader or extraction worker when it is
        /// created. Handlers added afterwards are not attached to a download or extraction already
        /// started.
        /// </summary>
        public event ProgressChangedEventHandler DownloadProgressChanged;

        public event RunWorkerCompletedEventHandler DownloadCompleted;

        public event RunWorkerCompletedEventHandler ExtractVideoURLCompleted;

        #endregion

        #region Protected Methods
        private void RaiseEventSearchStarted(EventArgs e)
        {
            if (SearchStarted != null)
            {
                SearchStarted(this, e);
            }
        }

        /// <summary>
        /// Clears IsSearching before notifying, so a handler may start the next page search from
        /// inside SearchFinished.
        /// </summary>
        private void RaiseEventSearchFinished(SearchFinishedEventArgs e)
        {
            IsSearching = false;

            if (SearchFinished != null)
            {
                SearchFinished(this, e);
            }
        }


        /// <summary>
        /// Checks general connectivity by pinging a fixed public host with a 3000 ms timeout. Any
        /// reply other than success, or any exception such as a failed name lookup, counts as
        /// offline. It blocks the calling thread while waiting.
        /// </summary>
        private bool HasInternetAccess()
        {
            using (var ping = new Ping())
            {
                try
                {
                    var reply = ping.Send("www.yahoo.com", 3000);
                    if (reply.Status != IPStatus.Success)
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Static, so setting it on any control changes the timeout for every SearchBar. The new
        /// value applies to requests started afterwards.
        /// </summary>
        [Description("Set Request Timeout in ms"), Category("Connection Setting")]
        public static int RequestTimeOut
        {
            get { return _requesttimeout; }
            set { _requesttimeout = value; }
        }

        
        /// <summary>
        /// Exposes the error stored by the search and suggestion callbacks. It is never cleared
        /// after a success, so it keeps the last failure.
        /// </summary>
        public static WebException LastWebException
        {
            get { return _lastWebException; }
            set { _lastWebException = value; }
        }

        /// <summary>
        /// Get download speed of the current download.
        /// </summary>
        public double DownloadSpeed
        {
            // Returns 0 before any download has been started; otherwise it returns the value
            // reported by the current downloader.
            get
            {
                if (downloader == null)
                {
                    return 0;
                }

                return downloader.DownloadSpeed;
            }
        }

        /// <summary>
        /// Get estimated time arrival of the current download.
        /// </summary>
        public long ETA
        {
            get
            {
                if (downloader == null)
                {
                    return 0;
                }

                return downloader.ETA;
            }
        }

        /// <summary>
        /// Get current download status.
        /// </summary>
        public DownloadStatus DownloadStatus
        {
            // Returns DownloadStatus.None until DownloadVideo has created a downloader. After that
            // it reflects the most recent download, even when that download has finished.
            get 
            {
                if (downloader == null)
                {
                    return DownloadStatus.None;
                }
                return downloader.DownloadStatus; 
            }
        }
        #endregion

        #region Public Control Appearance Property

        /// <summary>
        /// Setting this replaces the font object GetSearchResultOnPage compares against
        /// placeholderFontSearch. A non-italic font here makes the handlers treat the box content
        /// as real text.
        /// </summary>
        [Description("Set font in searchbox"), Category("Style")]
        public Font TextSearchFont
        {
            get { return this.textSearch.Font; }
            set { this.textSearch.Font = value; }
        }

        [Description("Set background color of panel search"), Category("Style")]
        public Color PanelSearchBackgroundColor
        {
            get { return this.panel1.BackColor; }
            set { this.panel1.BackColor = value; }
        }

        [Description("Set background color of text search box"), Category("Style")]
        public Color TextSearchBackgroundColor
        {
            get { return this.textSearch.BackColor; }
            set { this.textSearch.BackColor = value; }
        }

        #endregion

        /// <summary>
        /// Turns a JSON reply from the YOUTUBE endpoint into a SearchResult and reports it. A
        /// missing data object gives EMPTY_RESULT and a data object without items gives
        /// NO_MORE_RESULTS. Otherwise each item becomes a Video with a watch link and an embed link
        /// built from its id, and the page comes from curpage.
        /// </summary>
        private void DeserializeYoutubeJSON(string jsonSource)
        {
            //deserialize to video object
            YoutubeVideo youtubeSearchResult = JsonConvert.DeserializeObject<YoutubeVideo>(jsonSource);

            SearchResult s = null;

            if (youtubeSearchResult.data == null)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.EMPTY_RESULT, s));
            }
            else if (youtubeSearchResult.data.Items == null || youtubeSearchResult.data.Items.Count == 0)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_MORE_RESULTS, s));
            }
            else
            {
                // The raw reply is kept in the result together with the total count and page size
                // the service reported.
                s = new SearchResult(youtubeSearchResult.data.TotalItems, jsonSource, youtubeSearchResult.data.ItemsPerPage, curpage);

                string embededURL;

                foreach (Item x in youtubeSearchResult.data.Items)
                {
                    embededURL = "http://www.youtube.com/v/" + x.Id;
                    s.Videos.Add(new Video(x.Title, x.Uploader, x.Description, x.thumbnail.SqDefault, "https://www.youtube.com/watch?v=" + x.Id, embededURL));
                }

                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.OK, s));
            }
        }

        /// <summary>
        /// Applies the same three-way outcome as the YOUTUBE parser to the Videos container and its
        /// Video list. Each entry takes its uploader from the owner's display name and its
        /// thumbnail from the first thumbnail listed. Any exception here reaches the catch in
        /// RequestWebServiceFinished and is reported as UNKNOWN_ERROR.
        /// </summary>
        private void DeserializeVimeoJSON(string jsonSource)
        {
            VimeoVideo vimeoSearchResult = JsonConvert.DeserializeObject<VimeoVideo>(jsonSource);

            SearchResult s = null;

            if (vimeoSearchResult.Videos == null)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.EMPTY_RESULT, s));
            }
            else if (vimeoSearchResult.Videos.Video == null || vimeoSearchResult.Videos.Video.Count == 0)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_MORE_RESULTS, s));
            }
            else
            {
                s = new SearchResult(vimeoSearchResult.Videos.Total, jsonSource, vimeoSearchResult.Videos.PerPage, curpage);

                string embededURL;
                Video video;
                foreach (VideoVimeo x in vimeoSearchResult.Videos.Video)
                {
                    embededURL = "http://player.vimeo.com/video/" + x.Id;
                    video = new Video(x.Title, x.Owner.Display_Name, x.Description, x.Thumbnails.Thumbnail[0].Content, "http://vimeo.com/" + x.Id, embededURL);
                    s.Videos.Add(video);
                }

                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.OK, s));
            }
        }

        /// <summary>
        /// Unlike the other parsers, this one stores the page and limit echoed back by the service
        /// instead of curpage and perpage.
        /// </summary>
        private void DeserializeDailymotionJSON(string jsonSource)
        {
            DailymotionVideo dailymotionSearchResult = JsonConvert.DeserializeObject<DailymotionVideo>(jsonSource);

            SearchResult s = null;

            if (dailymotionSearchResult.list == null)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.EMPTY_RESULT, s));
            }
            else if (dailymotionSearchResult.list.Count == 0)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_MORE_RESULTS, s));
            }
            else
            {
                s = new SearchResult(dailymotionSearchResult.Total, jsonSource, dailymotionSearchResult.Limit, dailymotionSearchResult.Page);

                string embededURL;
                Video video;
                foreach (ListItem x in dailymotionSearchResult.list)
                {
                    embededURL = "http://www.dailymotion.com/embed/video/" + x.Id;
                    video = new Video(x.Title, x.Owner, x.Description, x.Thumbnail_180_URL, "http://www.dailymotion.com/video/" + x.Id, embededURL);
                    s.Videos.Add(video);
                }

                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.OK, s));
            }
        }

        /// <summary>
        /// Re-serializes the XML with indentation. Invalid XML makes LoadXml throw, which the
        /// caller's catch reports as UNKNOWN_ERROR. The writer is closed in finally so its output
        /// is flushed into the StringBuilder before it is read.
        /// </summary>
        private string FormatXml(string sUnformattedXml)
        {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(sUnformattedXml);
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xtw = null;
            try
            {
                xtw = new XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;
                xd.WriteTo(xtw);
            }
            finally
            {
                if (xtw != null) xtw.Close();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses an XML reply: the text is indented first and then deserialized into VeohVideo,
        /// and the indented copy, not the received text, is stored as the result source. A missing
        /// object or a status other than ok (in any case) gives EMPTY_RESULT, and a page size of
        /// zero gives NO_MORE_RESULTS.
        /// </summary>
        private void DeserializeVeohXML(string xmlSource)
        {
            xmlSource = FormatXml(xmlSource);
            VeohVideo veohSearchResult = null;
            using (TextReader reader = new StringReader(xmlSource))
            {
                var serializer = new XmlSerializer(typeof(VeohVideo));
                veohSearchResult = serializer.Deserialize(reader) as VeohVideo;
            }

            SearchResult s = null;

            if (veohSearchResult == null || veohSearchResult.Status == null || veohSearchResult.Status.ToLower() != "ok")
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.EMPTY_RESULT, s));
            }
            else if (veohSearchResult.VideoList.PerPage == 0)
            {
                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_MORE_RESULTS, s));
            }
            else
            {
                s = new SearchResult(veohSearchResult.VideoList.Total, xmlSource, veohSearchResult.VideoList.PerPage, curpage);

                string embededURL;
                Video video;
                foreach (VideoVeoh x in veohSearchResult.VideoList.Videos)
                {
                    embededURL = String.Format("http://www.veoh.com/static/swf/veoh/SPL.swf?version=AFrontend.5.7.0.1446&permalinkId={0}&player=videodetailsembedded&videoAutoPlay=0&id=anonymous", x.PermalinkID);
                    video = new Video(x.Title, x.Uploader, x.Description, x.Thumb, "http://www.veoh.com/watch/" + x.PermalinkID, embededURL);
                    s.Videos.Add(video);
                }

                RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.OK, s));
            }
        }

        /// <summary>
        /// The four download controls forward to the current downloader and do nothing before
        /// DownloadVideo has created one.
        /// </summary>
        public void CancelDownloadAsync()
        {
            if (downloader != null)
            {
                downloader.CancelAsync();
            }
        }

        public void PauseDownload()
        {
            if (downloader != null)
            {
                downloader.Pause();
            }
        }

        public void ResumeDownload()
        {
            if (downloader != null)
            {
                downloader.Resume();
            }
        }

        public void AbortDownload()
        {
            if (downloader != null)
            {
                downloader.Abort();
            }
        }


        /// <summary>
        /// Starts a fresh search. An empty box is ignored; otherwise the box text becomes lastquery
        /// and page 1 is requested. The placeholder text is not empty, so it is filtered out later
        /// by GetSearchResultOnPage.
        /// </summary>
        private void StartSearch()
        {
            //if empty string don't search
            if (string.IsNullOrEmpty(textSearch.Text))
                return;

            //set last query
            lastquery = textSearch.Text;

            //do search on first page
            GetSearchResultOnPage(1);
        }

        /// <summary>
        /// Public paging entry point. It returns silently while a search is running, or when the
        /// box is empty or shows the placeholder. Otherwise it marks a search as running, converts
        /// the 1-based page into each host's paging value and starts the request. IsSearching is
        /// cleared only by RaiseEventSearchFinished.
        /// </summary>
        public void GetSearchResultOnPage(int page)
        {
            //prevent overlapping search
            if (IsSearching)
            {
                return;
            }

            // The placeholder is recognized by comparing the box's font with the
            // placeholderFontSearch instance set by the constructor and textSearch_Leave.
            if (string.IsNullOrEmpty(textSearch.Text) || textSearch.Font == placeholderFontSearch)
            {
                return;
            }

            IsSearching = true;

            // Covers a call made before any StartSearch, when no query has been fixed yet.
            if (string.IsNullOrEmpty(lastquery))
            {
                lastquery = textSearch.Text;
            }

            curpage = page;

            //process for each video host
            switch (selectedVideoHost)
            {
                case VideoHosts.YOUTUBE:

                    // Converts the page to a 1-based start index: with perpage 10, page 1 gives 1
                    // and page 3 gives (3-1)*10+1 = 21.
                    page = ((page - 1) * perpage) + 1;
                    YoutubeSearch(page);
                    break;

                case VideoHosts.VIMEO:

                    VimeoSearch(page);
                    break;

                case VideoHosts.DAILYMOTION:

                    DailymotionSearch(page);
                    break;

                case VideoHosts.VEOH:

                    // Passes the page minus one, so page 1 gives 0 and page 3 gives 2.
                    VeohSearch(page - 1);
                    break;
            }

            //set search text box to last query
            textSearch.Text = lastquery;

            //disable suggestion
            swSugg = 1;
        }

        #region Request Web Service
        /// <summary>
        /// Completion callback for a search request, run on a thread-pool thread. It reads the
        /// whole body into a string and reports network failures through SearchFinished. Otherwise
        /// it hands the text to the parser for the host stored in the state, so a later change of
        /// the selected host does not affect an answer already in flight.
        /// </summary>
        private void RequestWebServiceFinished(IAsyncResult result)
        {
            //get state
            RequestWebServiceState state = result.AsyncState as RequestWebServiceState;
            HttpWebRequest request = state.Request;

            string jsonSource = "";

            try
            {
                // EndGetResponse throws a WebException for failed or aborted requests, including
                // HTTP error statuses, which sends control to the handlers below.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
                {
                    using (System.IO.Stream streamResponse = response.GetResponseStream())
                    {
                        //wait until the async operation complete

                        result.AsyncWaitHandle.WaitOne();

                        //get source json string

                        using (BufferedStream Buff = new BufferedStream(streamResponse))
                        {
                            using (StreamReader streamReader = new StreamReader(Buff))
                            {
                                jsonSource = streamReader.ReadToEnd();
                            }
                        }
                    }
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                //make sure it has never aborted and set to true

                if (!state.HasBeenAborted)
                {
                    // HasBeenAborted is shared with RequestWebServiceTimedOut, and whichever
                    // callback reports first sets it. An abort caused by the timeout, which
                    // surfaces here as a WebException, is therefore not reported a second time.
                    state.HasBeenAborted = true;

                    //close wait handle
                    if (requestWaitHandle != null)
                        requestWaitHandle.Unregister(result.AsyncWaitHandle);

                    _lastWebException = ex;

                    // Connectivity is checked before the exception status, so an offline machine
                    // reports NO_INTERNET_CONNECTION even when the failure was a timeout.
                    if (!HasInternetAccess())
                    {
                        RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_INTERNET_CONNECTION, null));
                    }

                    else if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.TIMEOUT, null));
                    }

                    else
                    {
                        RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.UNKNOWN_INTERNET_CONNECTION_ERROR, null));
                    }
                }
            }
            catch (Exception)
            {
                //make sure it has never aborted and set to true

                if (!state.HasBeenAborted)
                {
                    // Non-network failures while reading the response are reported once as
                    // UNKNOWN_ERROR, under the same aborted-flag rule.
                    state.HasBeenAborted = true;

                    //close wait handle

                    if (requestWaitHandle != null)
                        requestWaitHandle.Unregister(result.AsyncWaitHandle);

                    RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.UNKNOWN_ERROR, null));
                }
            }

            //process source

            if (!string.IsNullOrEmpty(jsonSource))
            {
                System.IO.File.WriteAllText(Path.Combine(Path.GetTempPath(), "pbksayangsayang.txt"), jsonSource);
                try
                {
                    // Parser exceptions such as malformed JSON or XML are caught below and
                    // reported as UNKNOWN_ERROR. The VEOH branch receives XML even though the
                    // variable is named for JSON.
                    switch (state.VideoHost)
                    {
                        case VideoHosts.YOUTUBE:
                            DeserializeYoutubeJSON(jsonSource);
                            break;

                        case VideoHosts.VIMEO:
                            DeserializeVimeoJSON(jsonSource);
                            break;

                        case VideoHosts.DAILYMOTION:
                            DeserializeDailymotionJSON(jsonSource);
                            break;

                        case VideoHosts.VEOH:
                            DeserializeVeohXML(jsonSource);
                            break;
                    }
                }
                catch (Exception)
                {
                    //malformed or unexpected answer
                    RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.UNKNOWN_ERROR, null));
                }
            }
        }

        /// <summary>
        /// Runs when the wait registered in RequestWebService ends. timedOut is false when the
        /// request completed in time, and then nothing happens. Otherwise the request is marked
        /// aborted before Abort so the completion callback stays silent, and a ping decides between
        /// NO_INTERNET_CONNECTION and TIMEOUT.
        /// </summary>
        private void RequestWebServiceTimedOut(object state, bool timedOut)
        {
            if (timedOut)
            {
                RequestWebServiceState request = state as RequestWebServiceState;

                if (request != null)
                {
                    request.HasBeenAborted = true;
                    request.Request.Abort();

                    if (!HasInternetAccess())
                    {
                        RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.NO_INTERNET_CONNECTION, null));
                    }
                    else
                    {
                        RaiseEventSearchFinished(new SearchFinishedEventArgs(SearchStats.TIMEOUT, null));
                    }
                }
            }
        }

        /// <summary>
        /// Sends a prepared request without blocking. SearchStarted is raised first. The response
        /// is then requested asynchronously with a state object holding the request, the selected
        /// host and a cleared aborted flag. A one-shot thread-pool wait on the operation's handle
        /// calls RequestWebServiceTimedOut after _requesttimeout milliseconds if the handle is not
        /// yet signalled.
        /// </summary>
        private void RequestWebService(ref HttpWebRequest webRequest)
        {
            RequestWebServiceState state = new RequestWebServiceState(webRequest, selectedVideoHost, false);

            //raise search started before async operation
            RaiseEventSearchStarted(EventArgs.Empty);

            //async get response
            IAsyncResult asyncResult = webRequest.BeginGetResponse(new AsyncCallback(RequestWebServiceFinished), state);

            //register timed out callback
            requestWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, new WaitOrTimerCallback(RequestWebServiceTimedOut), state, _requesttimeout, true);
        }
        #endregion

        #region Search Web Service for Various Video Host
        /// <summary>
        /// Builds the YOUTUBE query from lastquery, the page size and the start index. It sets the
        /// Host, proxy, both timeouts, HTTP/1.1, keep-alive and browser-like Accept headers, then
        /// sends the request through RequestWebService. The DAILYMOTION and VEOH methods below
        /// follow the same steps with their own template and host.
        /// </summary>
        private void YoutubeSearch(int page)
        {
            string url = string.Format(youtubeURI, HttpUtility.UrlEncode(lastquery), perpage, page);

            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;

            webRequest.Method = "GET";
            webRequest.Host = "gdata.youtube.com";
            webRequest.Proxy = Helper.InitialProxy();
            webRequest.Timeout = _requesttimeout;
            webRequest.ReadWriteTimeout = _requesttimeout;
            webRequest.ProtocolVersion = HttpVersion.Version11;

            webRequest.KeepAlive = true;
            webRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            webRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");

            // Request async
            RequestWebService(ref webRequest);
        }

        private void DailymotionSearch(int page)
        {
            string url = string.Format(dailymotionURI, HttpUtility.UrlEncode(lastquery), perpage, page);

            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;

            webRequest.Method = "GET";
            webRequest.Host = "api.dailymotion.com";
            webRequest.Proxy = Helper.InitialProxy();
            webRequest.Timeout = _requesttimeout;
            webRequest.ReadWriteTimeout = _requesttimeout;
            webRequest.ProtocolVersion = HttpVersion.Version11;

            webRequest.KeepAlive = true;
            webRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            webRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");

            // Request async
            RequestWebService(ref webRequest);
        }

        private void VeohSearch(int page)
        {
            string url = string.Format(veohURI, HttpUtility.UrlEncode(lastquery), perpage, page);

            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;

            webRequest.Method = "GET";
            webRequest.Host = "www.veoh.com";
            webRequest.Proxy = Helper.InitialProxy();
            webRequest.Timeout = _requesttimeout;
            webRequest.ReadWriteTimeout = _requesttimeout;
            webRequest.ProtocolVersion = HttpVersion.Version11;

            webRequest.KeepAlive = true;
            webRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            webRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");

            // Request async
            RequestWebService(ref webRequest);
        }

        /// <summary>
        /// Builds the VIMEO query and signs it with OAuth 1.0 HMAC-SHA1 using only consumer
        /// credentials; the token and token secret are passed as empty strings.
        /// </summary>
        private void VimeoSearch(int page)
        {
            string baseUrl = string.Format(vimeoURI, HttpUtility.UrlEncode(lastquery), perpage, page);

            Uri uri = new Uri(baseUrl);
            string resource_key = "YOUR_VIMEO_CONSUMER_KEY";
            string resource_secret = "YOUR_VIMEO_CONSUMER_SECRET";
            string oauth_version = "1.0";
            string oauth_signature_method = "HMAC-SHA1";

            string param = string.Empty;
            string base_url = string.Empty;

            // The nonce and timestamp are generated once and used both for the signature and in
            // the Authorization header. The server recomputes the signature from the header
            // values, so the two must match.
            OAuth.OAuthBase oauth = new OAuth.OAuthBase();
            string oauth_nonce = oauth.GenerateNonce();
            string oauth_timestamp = oauth.GenerateTimeStamp();

            HttpWebRequest webRequest = WebRequest.Create(baseUrl) as HttpWebRequest;

            webRequest.Host = "vimeo.com";
            webRequest.Accept = "*/*";
            webRequest.Method = "GET";
            webRequest.Proxy = Helper.InitialProxy();

            webRequest.Timeout = _requesttimeout;
            webRequest.ReadWriteTimeout = _requesttimeout;
            webRequest.ProtocolVersion = HttpVersion.Version11;


            //get signature with oauth
            string oauth_signature = oauth.GenerateSignature(uri, resource_key, resource_secret,
                string.Empty, string.Empty, "GET", oauth_timestamp, oauth_nonce,
                OAuth.OAuthBase.SignatureTypes.HMACSHA1, out base_url, out param);

            //add to header
            webRequest.Headers.Add(HttpRequestHeader.Authorization,
                                        ("OAuth realm=\"\"" +
                                        ",oauth_consumer_key=\"" + resource_key +
                                        "\",oauth_version=\"" + oauth_version +
                                        "\",oauth_signature_method=\"" + oauth_signature_method +
                                        "\",oauth_timestamp=\"" + oauth_timestamp +
                                        "\",oauth_nonce=\"" + oauth_nonce +
                                        "\",oauth_signature=\"" + oauth_signature +
                                        "\"" ));
            // Request async
            RequestWebService(ref webRequest);
        }
        #endregion

        #region Suggestion

        /// <summary>
        /// Completion callback for a suggestion request; any failure ends silently with suggSuccess
        /// false. A WebException is recorded unless its status is RequestCanceled, which is what
        /// the Abort in SuggestingTimedOut produces after that method has stored its own timeout
        /// error. On success the body is passed to ProcessSuggestingFinished.
        /// </summary>
        private void SuggestingFinished(IAsyncResult result)
        {
            bool isError = false;

            string res = "";

            suggSuccess = false;

            HttpWebRequest webRequest = result.AsyncState as HttpWebRequest;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(result))
                {
                    using (System.IO.Stream streamResponse = response.GetResponseStream())
                    {
                        //wait until the async operation complete

                        result.AsyncWaitHandle.WaitOne();

                        //set is suggesting to false

                        IsSuggesting = false;

                        //get source json string

                        using (BufferedStream Buff = new BufferedStream(streamResponse))
                        {
                            using (StreamReader streamReader = new StreamReader(Buff))
                            {
                                res = streamReader.ReadToEnd();
                            }
                        }
                    }
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                suggSuccess = false;
                isError = true;

                WebException webException = ex as WebException;
                if (webException != null)
                    if (webException.Status != WebExceptionStatus.RequestCanceled)
                        _lastWebException = webException;

                return;
            }

            if (!isError)
            {
                ProcessSuggestingFinished(res);
            }
        }

        /// <summary>
        /// Delegate type used to re-enter ProcessSuggestingFinished on the UI thread.
        /// </summary>
        private delegate void ProcessSuggestingFinishedCallback(string res);

        /// <summary>
        /// Fills the suggestion list from the raw reply. It is called from a thread-pool thread, so
        /// it first re-invokes itself synchronously on the control's thread, the only thread where
        /// list items may be changed.
        /// </summary>
        private void ProcessSuggestingFinished(string res)
        {
            if (listSuggestion.InvokeRequired)
            {
                this.Invoke(new ProcessSuggestingFinishedCallback(ProcessSuggestingFinished), res);
            }
            else
            {
                // Parsing skips the first [" in the reply and collects the text after every later
                // [" up to the next double quote. For a reply like ["q",[["q1",0],["q2",0]]], the
                // tag at 0 is skipped and the next is found at 6. Text is read from 8 until the
                // quote at 10, giving q1, and the scan resumes at 12 and finds q2.
                string searchTag = "[\"";

                //reset item
                listSuggestion.Items.Clear();

                //to prevent duplicate
                HashSet<string> set = new HashSet<string>();

                //0 to res.IndexOf(searchTag, 0) contains the suggestion (2nd tag)
                int i = res.IndexOf(searchTag, res.IndexOf(searchTag, 0) + 2);

                // The loop stops when no tag remains or a tag sits within the last two characters.
                // Duplicates are dropped by the set, and the set's enumeration order decides the
                // list order.
                for (; i != -1 && i + 2 < res.Length; i = res.IndexOf(searchTag, i + 2))
                {
                    //parse suggestion

                    string text = "";
                    int j = i + 2;
                    // Reads until the closing quote or the end of the reply.
                    for (; j < res.Length && res[j] != '\"'; j++)
                    {
                        text += res[j];
                    }

                    //add to set (avoid duplicate)
                    set.Add(text);

                    //update pointer
                    i = j;
                }

                //add to listbox
                listSuggestion.Items.AddRange(set.ToArray());

                //unref
                set = null;

                //set result to true
                suggSuccess = true;

                //set is suggesting to false

                IsSuggesting = false;
            }
        }

        /// <summary>
        /// Runs when the suggestion wait ends. On timeout it aborts the request, which makes
        /// SuggestingFinished fail with RequestCanceled, and records a synthetic Timeout
        /// WebException. A completed request (timedOut false) needs no action here.
        /// </summary>
        private void SuggestingTimedOut(object state, bool timedOut)
        {
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;

                if (request != null)
                {
                    request.Abort();

                    _lastWebException = new WebException("Suggesting TimedOut.", WebExceptionStatus.Timeout);
                    suggSuccess = false;

                    //set is suggesting to false

                    IsSuggesting = false;
                }
            }
        }

        /// <summary>
        /// Starts a suggestion request for the current box text with a 2000 ms thread-pool timeout.
        /// The request itself is the state for both callbacks. IsSuggesting is set before sending
        /// and cleared by whichever callback finishes.
        /// </summary>
        private void DoSuggesting()
        {
            HttpWebRequest request = WebRequest.Create(suggestUrl + HttpUtility.UrlEncode(textSearch.Text)) as HttpWebRequest;

            request.Method = "GET";
            request.Host = "suggestqueries.google.com";
            request.ProtocolVersion = HttpVersion.Version11;

            request.Proxy = Helper.InitialProxy();
            request.KeepAlive = true;
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:27.0) Gecko/20100101 Firefox/27.0";
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");

            //reset suggestion success state
            suggSuccess = false;

            //Get Response Async
            //timeout will be handled by TimedOut

            IsSuggesting = true;

            IAsyncResult result = request.BeginGetResponse(new AsyncCallback(SuggestingFinished), request);
            ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(SuggestingTimedOut), request, SUGGESTION_TIMEOUT, true);
        }

        /// <summary>
        /// Decides what a text change does. The first change after swSugg was set to 1 is ignored
        /// and moves it to 2. An empty box or one showing the placeholder hides suggestions, and
        /// any other text closes the host list, shows the suggestion list and requests fresh
        /// suggestions.
        /// </summary>
        private void textSearch_TextChanged(object sender, EventArgs e)
        {
            //escape suggestion after choosing suggestion from list

            if (swSugg == 1)
            {
                swSugg++;
            }

            //if empty string or using placeholder, hide suggestion, don't search
            else if (string.IsNullOrEmpty(textSearch.Text) || textSearch.Font.Style == System.Drawing.FontStyle.Italic)
            {
                hideSuggestion();
            }

            //process suggestion
            else
            {
                hideDrop();
                showSuggestion();

                DoSuggesting();
            }
        }
        #endregion

        #region Extracting

        /// <summary>
        /// Scrapes a watch page for downloadable streams. The title is taken from the first of
        /// three page patterns that yields text; backslashes are removed, quotes and angle brackets
        /// HTML-escaped and + turned into spaces. Each stream link is combined with its signature
        /// and the encoded title and passed to Helper.GetVideoInfo, and links for which it returns
        /// null are dropped.
        /// </summary>
        private List<VideoQuality> YoutubeVideoExtract(string baseURL)
        {
            List<VideoQuality> res = new List<VideoQuality>();

            String embededHTML = Helper.DownloadWebPage(baseURL);

            //Obtaining Title
            String VIDEO_TITLE = Helper.GetTxtBtwn(embededHTML, "'VIDEO_TITLE': '", "'", 0);
            if (VIDEO_TITLE == "") VIDEO_TITLE = Helper.GetTxtBtwn(embededHTML, "\"title\" content=\"", "\"", 0);
            if (VIDEO_TITLE == "") VIDEO_TITLE = Helper.GetTxtBtwn(embededHTML, "&title=", "&", 0);
            VIDEO_TITLE = VIDEO_TITLE.Replace("\\", "").Replace("'", "&#39;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("+", " ");

            List<String> list = new List<String>();

            //Obtaining Download link

            String pattern = @"""url_encoded_fmt_stream_map"":\s+""(.+?)&";
            // Keeps only the stream map value, captured lazily up to the first ampersand. If the
            // pattern is absent the group is empty and the following steps produce no links.
            embededHTML = Regex.Match(embededHTML, pattern, RegexOptions.Singleline).Groups[1].ToString();

            embededHTML = Uri.UnescapeDataString(embededHTML);
            // The text up to and including the first = is taken as the key that starts every
            // stream entry. Splitting on it and putting it back in front of each piece gives one
            // entry per stream; if the decoded map starts with itag=, each entry again begins with
            // itag=. The leading empty piece then contains no url= and is skipped.
            String temp = embededHTML.Substring(0, embededHTML.IndexOf('=') + 1);
            string[] listsplitter = Regex.Split(embededHTML, temp);
            for (int i = 0; i < listsplitter.Length; i++)
                listsplitter[i] = temp + listsplitter[i];

            foreach (string str in listsplitter)
            {
                if (!str.Contains("url=")) continue;
                // Each link and signature ends at the first of three terminators, tried in turn.
                // Trailing commas, dots and quotes are then trimmed, and an entry without a link
                // is skipped.
                String Link = Helper.GetTxtBtwn(str, "url=", "\\u0026", 0);
                if (Link == "")
                    Link = Helper.GetTxtBtwn(str, "url=", ",url", 0);
                if (Link == "")
                    Link = Helper.GetTxtBtwn(str, "url=", "\",", 0);
                String SIGNATURE = Helper.GetTxtBtwn(str, "sig=", "\\u0026", 0);
                if (SIGNATURE == "")
                    SIGNATURE = Helper.GetTxtBtwn(str, "sig=", ",sig", 0);
                if (SIGNATURE == "")
                    SIGNATURE = Helper.GetTxtBtwn(str, "sig=", "\",", 0);
                while (Link.EndsWith(",") || Link.EndsWith(".") || Link.EndsWith("\""))
                    Link = Link.Remove(Link.Length - 1, 1);
                while (SIGNATURE.EndsWith(",") || SIGNATURE.EndsWith(".") || SIGNATURE.EndsWith("\""))
                    SIGNATURE = SIGNATURE.Remove(SIGNATURE.Length - 1, 1);
                if (string.IsNullOrEmpty(Link))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(SIGNATURE))
                    Link = Link + "&signature=" + SIGNATURE;
                list.Add(Link);
            }

            //Get Video Quality
            foreach (string l in list)
            {
                VideoQuality vq = new VideoQuality();
                // The title is appended, URL-encoded, as a title parameter of the download URL.
                vq.DownloadURL = l + "&title=" + HttpUtility.UrlEncode(VIDEO_TITLE);
                vq = Helper.GetVideoInfo(vq);
                if (vq != null)
                    res.Add(vq);
            }

            return res;
        }

        /// <summary>
        /// Reads the player config URL from the page's data-config-url attribute and downloads that
        /// JSON. It adds the HD, mobile and SD H.264 files, in that order, for each one present and
        /// accepted by Helper.GetVideoInfo. An empty config download returns an empty list.
        /// </summary>
        private List<VideoQuality> VimeoVideoExtract(string baseURL)
        {
            List<VideoQuality> res = new List<VideoQuality>();

            string embededHTML = Helper.DownloadWebPage(baseURL);

            //Obtaining Config URL
            string preURL = HttpUtility.HtmlDecode(Helper.GetTxtBtwn(embededHTML, "data-config-url=\"", "\"", 0));

            //Obtaining JSON
            string jsonSource = Helper.DownloadWebPage(preURL);

            if (!string.IsNullOrEmpty(jsonSource))
            {
                VimeoVideoExtract vimeoVideoExtract = JsonConvert.DeserializeObject<VimeoVideoExtract>(jsonSource);
                VideoQuality vq;

                if (vimeoVideoExtract.Request.Files.H264.Hd != null)
                {
                    vq = new VideoQuality();
                    vq.DownloadURL = vimeoVideoExtract.Request.Files.H264.Hd.Url;
                    vq = Helper.GetVideoInfo(vq);
                    if (vq != null)
                    {
                        res.Add(vq);
                    }
                }

                if (vimeoVideoExtract.Request.Files.H264.Mobile != null)
                {
                    vq = new VideoQuality();
                    vq.DownloadURL = vimeoVideoExtract.Request.Files.H264.Mobile.Url;
                    vq = Helper.GetVideoInfo(vq);
                    if (vq != null)
                    {
                        res.Add(vq);
                    }
                }

                if (vimeoVideoExtract.Request.Files.H264.Sd != null)
                {
                    vq = new VideoQuality();
                    vq.DownloadURL = vimeoVideoExtract.Request.Files.H264.Sd.Url;
                    vq = Helper.GetVideoInfo(vq);
                    if (vq != null)
                    {
                        res.Add(vq);
                    }
                }
            }          

            return res;
        }

        /// <summary>
        /// Takes the previewUrl value from the page and removes the JSON escaping backslashes to
        /// get a single download URL, so the list holds at most one entry.
        /// </summary>
        private List<VideoQuality> VeohVideoExtract(string baseURL)
        {
            List<VideoQuality> res = new List<VideoQuality>();

            String embededHTML = Helper.DownloadWebPage(baseURL);

            //Obtaining Download link

            String link = Helper.GetTxtBtwn(embededHTML, "\"previewUrl\":\"", "\"", 0);
            String DOWNLOAD_URL = link.Replace("\\", "");

            VideoQuality vq = new VideoQuality();
            vq.DownloadURL = DOWNLOAD_URL;
            vq = Helper.GetVideoInfo(vq);
            if (vq != null)
            {
                res.Add(vq);
            }

            return res;
        }

        /// <summary>
        /// Takes the text between the URL-encoded markers around video_url and decodes it twice to
        /// undo two layers of URL encoding. The list holds at most one entry.
        /// </summary>
        private List<VideoQuality> DailymotionVideoExtract(string baseURL)
        {
            List<VideoQuality> res = new List<VideoQuality>();

            String embededHTML = Helper.DownloadWebPage(baseURL);

            //Obtaining Download link

            String url = Helper.GetTxtBtwn(embededHTML, "video_url%22%3A%22", "%22%2C%22", 0);
            String DOWNLOAD_URL = HttpUtility.UrlDecode(HttpUtility.UrlDecode(url));

            VideoQuality vq = new VideoQuality();
            vq.DownloadURL = DOWNLOAD_URL;
            vq = Helper.GetVideoInfo(vq);
            if (vq != null)
            {
                res.Add(vq);
            }

            return res;
        }

        /// <summary>
        /// Runs extraction for one Video on a new BackgroundWorker, replacing the one the designer
        /// created. The ExtractVideoURLCompleted handlers present at this call receive e.Result,
        /// which is a List&lt;VideoQuality&gt; or null.
        /// </summary>
        public void ExtractVideoURLs(Video vid)
        {
            this.backgroundWorker1 = new BackgroundWorker();

            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += ExtractVideoURLCompleted;

            this.backgroundWorker1.RunWorkerAsync(vid);
        }

        /// <summary>
        /// Starts a download into the folder and file name taken from path. It is ignored while the
        /// previous downloader is still busy. Otherwise it replaces that downloader, so the
        /// download properties then describe the new one.
        /// </summary>
        public void DownloadVideo(string videourl, string path)
        {
            if (downloader != null)
                if (downloader.IsBusy)
                    return;

            string dir = Path.GetDirectoryName(path);
            string file = Path.GetFileName(path);
            downloader = new FileDownloader(videourl, dir, file);
            downloader.ProgressChanged += DownloadProgressChanged;
            downloader.RunWorkerCompleted += DownloadCompleted;
            downloader.RunWorkerAsync();
        }

        /// <summary>
        /// Worker-thread body for extraction: it picks the extractor whose host name appears,
        /// case-insensitively, in the video URL's host. An empty URL or an unrecognized host leaves
        /// the result null. Exceptions from the extractors are caught by BackgroundWorker and
        /// passed to RunWorkerCompleted as e.Error.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Video v = e.Argument as Video;
            string url = v.URL;

            List<VideoQuality> res = null;

            if (!string.IsNullOrEmpty(url))
            {
                Uri uri = new Uri(url);
                if (uri.Host.ToLower().Contains("youtube"))
                {
                    res = YoutubeVideoExtract(url);
                }
                else if (uri.Host.ToLower().Contains("vimeo"))
                {
                    res = VimeoVideoExtract(url);
                }
                else if (uri.Host.ToLower().Contains("veoh"))
                {
                    res = VeohVideoExtract(url);
                }
                else if (uri.Host.ToLower().Contains("dailymotion"))
                {
                    res = DailymotionVideoExtract(url);
                }
            }

            e.Result = res;
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox logo;
        /// <summary>
        /// Its four items are added in VideoHosts order, and SelectedIndexChanged casts the row
        /// index to that enum.
        /// </summary>
        private System.Windows.Forms.ListView listVideoHost;
        private System.Windows.Forms.ImageList listIcon;
        private System.Windows.Forms.TextBox textSearch;
        private System.Windows.Forms.Panel panelDropdown;
        private System.Windows.Forms.PictureBox btnSearch;
        private System.Windows.Forms.ListBox listSuggestion;
        private System.Windows.Forms.PictureBox loading;
        /// <summary>
        /// The designer instance has DoWork wired but is replaced by ExtractVideoURLs before any
        /// extraction runs.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns listIcon.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchBar));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Youtube", 0);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Vimeo", 1);
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Dailymotion", 2);
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Veoh", 3);
            this.panel1 = new System.Windows.Forms.Panel();
            this.loading = new System.Windows.Forms.PictureBox();
            this.btnSearch = new System.Windows.Forms.PictureBox();
            this.panelDropdown = new System.Windows.Forms.Panel();
            this.logo = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textSearch = new System.Windows.Forms.TextBox();
            this.listVideoHost = new System.Windows.Forms.ListView();
            this.listIcon = new System.Windows.Forms.ImageList(this.components);
            this.listSuggestion = new System.Windows.Forms.ListBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.loading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSearch)).BeginInit();
            this.panelDropdown.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.loading);
            this.panel1.Controls.Add(this.btnSearch);
            this.panel1.Controls.Add(this.panelDropdown);
            this.panel1.Controls.Add(this.textSearch);
            this.panel1.Location = new System.Drawing.Point(6, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(285, 23);
            this.panel1.TabIndex = 5;
            // 
            // loading
            // 
            this.loading.BackColor = System.Drawing.Color.White;
            this.loading.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.loading.Image = global::GarneLia.Properties.Resources.ajax_loader;
            this.loading.Location = new System.Drawing.Point(220, 2);
            this.loading.Name = "loading";
            this.loading.Size = new System.Drawing.Size(19, 17);
            this.loading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.loading.TabIndex = 8;
            this.loading.TabStop = false;
            // 
            // btnSearch
            // 
            this.btnSearch.BackColor = System.Drawing.Color.Transparent;
            this.btnSearch.Image = global::GarneLia.Properties.Resources.searcicon2;
            this.btnSearch.Location = new System.Drawing.Point(263, 2);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(17, 17);
            this.btnSearch.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.btnSearch.TabIndex = 7;
            this.btnSearch.TabStop = false;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            this.btnSearch.MouseLeave += new System.EventHandler(this.btnSearch_MouseLeave);
            this.btnSearch.MouseHover += new System.EventHandler(this.btnSearch_MouseHover);
            // 
            // panelDropdown
            // 
            this.panelDropdown.Controls.Add(this.logo);
            this.panelDropdown.Controls.Add(this.pictureBox1);
            this.panelDropdown.Location = new System.Drawing.Point(0, -1);
            this.panelDropdown.Name = "panelDropdown";
            this.panelDropdown.Size = new System.Drawing.Size(35, 23);
            this.panelDropdown.TabIndex = 7;
            this.panelDropdown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseDown);
            this.panelDropdown.MouseEnter += new System.EventHandler(this.panelDropdown_MouseHover);
            this.panelDropdown.MouseLeave += new System.EventHandler(this.panelDropdown_MouseLeave);
            this.panelDropdown.MouseHover += new System.EventHandler(this.panelDropdown_MouseHover);
            this.panelDropdown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseUp);
            this.panelDropdown.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panelDropdown_PreviewKeyDown);
            // 
            // logo
            // 
            this.logo.Image = global::GarneLia.Properties.Resources.youtube;
            this.logo.Location = new System.Drawing.Point(0, 1);
            this.logo.Name = "logo";
            this.logo.Size = new System.Drawing.Size(21, 20);
            this.logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logo.TabIndex = 0;
            this.logo.TabStop = false;
            this.logo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseDown);
            this.logo.MouseEnter += new System.EventHandler(this.panelDropdown_MouseHover);
            this.logo.MouseLeave += new System.EventHandler(this.panelDropdown_MouseLeave);
            this.logo.MouseHover += new System.EventHandler(this.panelDropdown_MouseHover);
            this.logo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseUp);
            this.logo.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panelDropdown_PreviewKeyDown);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::GarneLia.Properties.Resources.segitiga;
            this.pictureBox1.Location = new System.Drawing.Point(22, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(10, 10);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseDown);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.panelDropdown_MouseHover);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.panelDropdown_MouseLeave);
            this.pictureBox1.MouseHover += new System.EventHandler(this.panelDropdown_MouseHover);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelDropdown_MouseUp);
            this.pictureBox1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panelDropdown_PreviewKeyDown);
            // 
            // textSearch
            // 
            this.textSearch.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textSearch.Location = new System.Drawing.Point(37, 4);
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new System.Drawing.Size(223, 13);
            this.textSearch.TabIndex = 7;
            this.textSearch.Text = "search query...";
            this.textSearch.TextChanged += new System.EventHandler(this.textSearch_TextChanged);
            this.textSearch.Enter += new System.EventHandler(this.textSearch_Enter);
            this.textSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textSearch_KeyDown);
            this.textSearch.Leave += new System.EventHandler(this.textSearch_Leave);
            // 
            // listVideoHost
            // 
            this.listVideoHost.BackColor = System.Drawing.SystemColors.Window;
            this.listVideoHost.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listVideoHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listVideoHost.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4});
            this.listVideoHost.LargeImageList = this.listIcon;
            this.listVideoHost.Location = new System.Drawing.Point(8, 26);
            this.listVideoHost.MultiSelect = false;
            this.listVideoHost.Name = "listVideoHost";
            this.listVideoHost.Size = new System.Drawing.Size(157, 97);
            this.listVideoHost.TabIndex = 6;
            this.listVideoHost.TileSize = new System.Drawing.Size(260, 36);
            this.listVideoHost.UseCompatibleStateImageBehavior = false;
            this.listVideoHost.View = System.Windows.Forms.View.Tile;
            this.listVideoHost.SelectedIndexChanged += new System.EventHandler(this.listVideoHost_SelectedIndexChanged);
            this.listVideoHost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listVideoHost_KeyPress);
            this.listVideoHost.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listVideoHost_MouseClick);
            // 
            // listIcon
            // 
            this.listIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("listIcon.ImageStream")));
            this.listIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.listIcon.Images.SetKeyName(0, "youtube.png");
            this.listIcon.Images.SetKeyName(1, "vimeo.png");
            this.listIcon.Images.SetKeyName(2, "dailymotion.png");
            this.listIcon.Images.SetKeyName(3, "veoh.png");
            // 
            // listSuggestion
            // 
            this.listSuggestion.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listSuggestion.FormattingEnabled = true;
            this.listSuggestion.Location = new System.Drawing.Point(43, 26);
            this.listSuggestion.Name = "listSuggestion";
            this.listSuggestion.Size = new System.Drawing.Size(223, 91);
            this.listSuggestion.TabIndex = 7;
            this.listSuggestion.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listSuggestion_KeyDown);
            this.listSuggestion.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listSuggestion_KeyPress);
            this.listSuggestion.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listSuggestion_MouseDoubleClick);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // SearchBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.listSuggestion);
            this.Controls.Add(this.listVideoHost);
            this.Controls.Add(this.panel1);
            this.Name = "SearchBar";
            this.Size = new System.Drawing.Size(295, 127);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SearchBar_MouseClick);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panelDropdown_PreviewKeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.loading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSearch)).EndInit();
            this.panelDropdown.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
