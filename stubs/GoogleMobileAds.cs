// Stand-in for the Google Mobile Ads plugin: no network is reached. Whether the network fills a
// banner is plain state; a load answers on the next frame of the host, as the plugin answers later.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdSize { SmartBanner }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        public const string TestDeviceSimulator = "SIMULATOR";
        public readonly List<string> testDevices = new List<string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId)
            {
                request.testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return request;
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;

        public override string ToString()
        {
            return Message;
        }
    }

    public class BannerView
    {
        public static bool networkFills = true;
        // The banner on screen, if any.
        public static BannerView shown;
        public AdRequest request { get; private set; }

        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
        }

        public void LoadAd(AdRequest adRequest)
        {
            request = adRequest;
            Host.nextFrame.Add(() =>
            {
                if (networkFills)
                { AdLoaded?.Invoke(this, EventArgs.Empty); }
                else
                { AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }); }
            });
        }

        public void Show()
        {
            shown = this;
        }

        public void Hide()
        {
            if (shown == this)
            { shown = null; }
        }

        public void Destroy()
        {
            Hide();
        }
    }
}
