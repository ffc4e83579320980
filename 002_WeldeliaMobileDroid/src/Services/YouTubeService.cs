/*
 * Validates YouTube links, extracts the video id, builds a thumbnail URL, and fetches the title
 * from a get_video_info query. GetArgs is the shared helper: it parses the text after the first
 * given separator as a query string and returns one key's value.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Weldelia.Mobile.DependencyServices;

namespace Weldelia.Mobile.Droid.Services
{
    public class YouTubeService : IYouTubeService
    {
        public bool CheckUrl(string url)
        {
            // Accepts an optional http or https scheme and an optional www, then youtu.be or
            // youtube.com and a non-empty path without spaces; case is ignored.
            return new Regex(@"^(https?\:\/\/)?(www\.)?((youtu\.be)|(youtube\.com))\/[^ ]+$", RegexOptions.IgnoreCase).IsMatch(url);
        }

        public string GetTitle(string url)
        {
            // WELDELIA_YOUTUBE (e.g. "http://127.0.0.1:53630/") points the lookup at another server.
            string path = string.Format("{0}get_video_info?video_id={1}", System.Environment.GetEnvironmentVariable("WELDELIA_YOUTUBE") ?? "http://youtube.com/", GetIdVideo(url));
            // The response body is parsed from just after its first '&'.
            return GetArgs(new WebClient().DownloadString(path), "title", '&');
        }

        /// <summary>
        /// Reads the id from the path of short youtu.be or shorts links, otherwise the "v" query value.
        /// </summary>
        public string GetIdVideo(string url)
        {
            var shortLink = Regex.Match(url, @"(youtu\.be\/|youtube\.com\/shorts\/)([^?&#\/]+)", RegexOptions.IgnoreCase);
            if (shortLink.Success)
                return shortLink.Groups[2].Value;
            return GetArgs(url, "v", '?');
        }

        public string GetThumbnailUrl(string url)
        {
            return string.Format("http://img.youtube.com/vi/{0}/0.jpg", GetIdVideo(url));
        }

        string GetArgs(string args, string key, char query)
        {
            var iqs = args.IndexOf(query);
            // With no separator the result is an empty string. A separator as the last character
            // parses an empty query, which gives null. For example, youtube.com/watch?v=ab&t=5
            // with '?' yields ab.
            return iqs == -1 ? string.Empty : HttpUtility.ParseQueryString(iqs < args.Length - 1 ? args.Substring(iqs + 1) : string.Empty)[key];
        }
    }
}
