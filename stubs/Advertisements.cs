// Stand-in for Unity Ads: no network is reached. videos holds the zones that have a video, each
// with how the player's viewing of it ends.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static readonly Dictionary<string, ShowResult> videos = new Dictionary<string, ShowResult>();

        public static bool IsReady(string zoneId)
        {
            return videos.ContainsKey(zoneId);
        }

        public static bool IsReady()
        {
            return videos.Count > 0;
        }

        public static void Show(string zoneId, ShowOptions options)
        {
            if (videos.TryGetValue(zoneId, out ShowResult result))
            { options.resultCallback?.Invoke(result); }
        }
    }
}
