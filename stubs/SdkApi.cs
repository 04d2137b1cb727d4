// Stand-in for the ad SDK (SDK.Api), an ad service that can't be had here: banners and
// interstitials are log lines, and an interstitial raises the events a shown ad would.
using System;
using UnityEngine;

namespace SDK.Api {
    public class AdListenerEventAgr : EventArgs { }

    public class BannerAdControl {
        public void showBanner(int position) { Debug.Log("ad banner show " + position); }
        public void hideBanner() { Debug.Log("ad banner hide"); }
    }

    public class InterstitialAdControl {
        public event EventHandler<AdListenerEventAgr> AdLoaded, AdDismissed, AdError;

        public void setAdListener() { }

        public void loadAndShowAds(string placement) {
            Debug.Log("ad interstitial " + placement);
            AdLoaded?.Invoke(this, new AdListenerEventAgr());
            AdDismissed?.Invoke(this, new AdListenerEventAgr());
        }
    }
}
