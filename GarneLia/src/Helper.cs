using System;
using System.Net;

namespace GarneLia
{
    static class Helper
    {
        /// <summary>
        /// The system's proxy; under Mono it comes from the http_proxy variable.
        /// </summary>
        public static IWebProxy InitialProxy()
        {
            return WebRequest.GetSystemWebProxy();
        }

        /// <summary>
        /// The page at url as text, or "" when it can't be had.
        /// </summary>
        public static string DownloadWebPage(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Proxy = InitialProxy();
                    client.Encoding = System.Text.Encoding.UTF8;
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The text between the first start marker at or after index from and the end marker
        /// that follows it, or "" when either is missing.
        /// </summary>
        public static string GetTxtBtwn(string text, string start, string end, int from)
        {
            int begin = text.IndexOf(start, from, StringComparison.Ordinal);
            if (begin < 0)
                return "";
            begin += start.Length;
            int finish = text.IndexOf(end, begin, StringComparison.Ordinal);
            if (finish < 0)
                return "";
            return text.Substring(begin, finish - begin);
        }

        /// <summary>
        /// Asks the download URL for its length and type and fills SizeInMB and Extension
        /// ("video/x-flv" gives "flv"). Null when the URL does not answer.
        /// </summary>
        public static VideoQuality GetVideoInfo(VideoQuality vq)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(vq.DownloadURL);
                request.Method = "HEAD";
                request.Proxy = InitialProxy();
                request.Timeout = SearchBar.RequestTimeOut;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    vq.SizeInMB = Math.Max(response.ContentLength, 0) / (1024.0 * 1024.0);
                    string type = response.ContentType.Split(';')[0].Trim();
                    string subtype = type.Substring(type.IndexOf('/') + 1);
                    vq.Extension = subtype.StartsWith("x-") ? subtype.Substring(2) : subtype;
                }
                return vq;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
