// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service that can't be had here: it
// shows no video, logs the placement and reports the video watched to its end.
using System;

namespace UnityEngine.Advertisements {
    public enum ShowResult { Finished, Skipped, Failed }

    public class ShowOptions { public Action<ShowResult> resultCallback; }

    public static class Advertisement {
        public static bool IsReady() => true;

        public static void Show(string placementId, ShowOptions options) {
            Debug.Log("ad video " + placementId);
            options.resultCallback(ShowResult.Finished);
        }
    }
}
