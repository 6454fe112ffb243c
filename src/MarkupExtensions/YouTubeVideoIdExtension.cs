using System;
using System.Net.Http;
using Dalrero.Web;

namespace Dalrero.MarkupExtensions
{
    /// <summary>
    /// Finds the stream address of a YouTube video from YouTube's video-info address.
    /// </summary>
    public class YouTubeVideoIdExtension
    {
        public string VideoId { get; set; }

        /// <summary>
        /// The first stream's address. Throws when YouTube gives none, which the callers catch.
        /// </summary>
        public string ProvideValueString(IServiceProvider serviceProvider)
        {
            string sInfo;
            using (var client = new HttpClient())
            {
                sInfo = client.GetStringAsync("http://www.youtube.com/get_video_info?video_id=" + Uri.EscapeDataString(VideoId)).GetAwaiter().GetResult();
            }

            var info = HttpUtility.ParseQueryString(sInfo);
            if (!info.ContainsKey("url_encoded_fmt_stream_map"))
            {
                throw new InvalidOperationException("No stream for YouTube video " + VideoId + ": " + (info.ContainsKey("reason") ? info["reason"] : sInfo));
            }

            var stream = HttpUtility.ParseQueryString(info["url_encoded_fmt_stream_map"].Split(',')[0]);
            return stream["url"];
        }
    }
}
