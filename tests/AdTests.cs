using System;
using System.IO;
using System.Reflection;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AdTests : IDisposable
{
    readonly AdManagerScript ads;
    /// <summary>
    /// The Chartboost stub caches by reference, because CBLocation does not override Equals, so
    /// every call in a test must pass this same instance.
    /// </summary>
    readonly CBLocation location = new CBLocation("test");

    public AdTests()
    {
        Host.Clear();
        Chartboost.networkHasAds = true;
        // Closes whatever an earlier test left on screen, since the stub keeps that in static
        // fields.
        Chartboost.PlayerCloses();
        BannerView.networkFills = true;
        Advertisement.videos.Clear();
        LivesScript.showingInterstitial = false;
        foreach (string counter in new[] { "requestCount", "adsShown" })
        { typeof(AdManagerScript).GetField(counter, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0); }
        // AddComponent runs OnEnable at once through Host.Add, while Start waits for the first
        // frame.
        ads = new GameObject().AddComponent<AdManagerScript>();
    }

    public void Dispose()
    {
        // Setting enabled to false runs the manager's OnDisable through the stub's setter, before
        // the next constructor's Host.Clear drops it from the loop.
        ads.enabled = false;
    }

    internal static void Frame()
    {
        // From time t the end is t + 1/30 - 1/60 = t + 1/60, so one frame runs and time passes the
        // end; the half-frame margin keeps float rounding from adding a second frame.
        Host.Run(1f / 30f, 1f / 30f);
    }

    static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // Swaps the console writer so that Debug.Log output is captured; the finally block puts it
        // back even when the action throws.
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// The host empties Input.touches at the end of the frame, before AnyTouchInput is asked, so a
    /// true answer has to come from what the manager kept during its Update.
    /// </summary>
    static bool TouchAt(float y, TouchPhase phase = TouchPhase.Began)
    {
        Input.touches = new[] { new Touch { phase = phase, position = new Vector2 { y = y } } };
        Frame();
        return AdManagerScript.AnyTouchInput();
    }

    [Fact]
    public void StartKeepsTheObjectAndScalesTheBannerToTheScreen()
    {
        Frame();
        Assert.True(Host.IsKept(ads.gameObject));
        Assert.True(AdManagerScript.loaded);
        // With the stub's fixed 640-pixel width, a touch at y 100 is expected to be ignored and
        // one at 101 to count, so the boundary sits just above 100.
        Assert.False(TouchAt(100));
        Assert.True(TouchAt(101));
    }

    [Fact]
    public void OnEnableLoadsABannerForTheTestDevicesAndAttachesTheHandlersOnce()
    {
        // The stub answers a load only on the next frame, so no banner shows before the first one.
        Assert.Null(BannerView.shown);
        Frame();
        Assert.Equal(new[] { AdRequest.TestDeviceSimulator, "YOUR_TEST_DEVICE_ID" }, BannerView.shown.request.testDevices);
        // This runs OnDisable and OnEnable again; had the handlers been added a second time, the
        // failure below would log two lines instead of one.
        ads.enabled = false;
        ads.enabled = true;
        Chartboost.networkHasAds = false;
        // Set beforehand so that the failed load visibly clears it.
        LivesScript.showingInterstitial = true;
        string log = Logged(() => AdManagerScript.CacheInterstitial(location));
        Assert.Equal("Error: test - NoAdFound" + Environment.NewLine, log);
        Assert.False(LivesScript.showingInterstitial);
    }

    [Fact]
    public void ShowAdMaybeShowsFromTheSecondRequestAndRestartsAfterAShow()
    {
        // Caches an interstitial so that a request allowed to show has one.
        Chartboost.cacheInterstitial(location);
        // With seed 1 the first draw, 15 of 64, is under the second request's 32.
        UnityEngine.Random.InitState(1);
        Assert.False(AdManagerScript.ShowAdMaybe(location));
        Assert.True(AdManagerScript.ShowAdMaybe(location));
        Assert.True(Chartboost.isImpressionVisible());
        Chartboost.PlayerCloses();
        Chartboost.cacheInterstitial(location);
        // First again, then second with an ad shown: neither may show.
        Assert.False(AdManagerScript.ShowAdMaybe(location));
        Assert.False(AdManagerScript.ShowAdMaybe(location));
        // The loop's first call is the third request after the restart, and requests grows by one
        // per refusal, so it ends as the number of the request that showed.
        int requests = 3;
        while (!AdManagerScript.ShowAdMaybe(location))
        { requests++; }
        // With one ad shown the fifth request's 80 of 80 always shows.
        Assert.InRange(requests, 3, 5);
    }

    [Fact]
    public void AnInterstitialIsShownWhenCachedAndCachedOtherwise()
    {
        Assert.False(AdManagerScript.ShowOrCacheInterstitial(location));
        Chartboost.networkHasAds = false;
        // The stub reports a failure on every cacheInterstitial call while the network is empty,
        // so the empty log shows the manager did not ask again for a location already cached.
        Assert.Equal("", Logged(() => AdManagerScript.CacheInterstitial(location)));
        // The cached ad is shown, and the stub's display event is expected to set LivesScript's
        // flag.
        Assert.True(AdManagerScript.ShowOrCacheInterstitial(location));
        Assert.True(AdManagerScript.ChartboostAdShowing());
        Assert.True(LivesScript.showingInterstitial);
        // Closing fires the stub's dismiss and close events, which are expected to clear the flag
        // again.
        Chartboost.PlayerCloses();
        Assert.False(AdManagerScript.ChartboostAdShowing());
        Assert.False(LivesScript.showingInterstitial);
    }

    [Fact]
    public void MoreAppsShowsAtTheDefaultLocationAndItsFailureIsLogged()
    {
        AdManagerScript.CacheMoreApps();
        AdManagerScript.ShowMoreApps();
        Assert.True(AdManagerScript.ChartboostAdShowing());
        Chartboost.PlayerCloses();
        Chartboost.networkHasAds = false;
        // With the network empty, the stub's cacheMoreApps fires the failure event, which is
        // expected to be logged.
        Assert.Contains("More Apps error: NoAdFound", Logged(AdManagerScript.CacheMoreApps));
    }

    /// <summary>
    /// Its handlers are private; Host.Call also looks up non-public methods, so a message sent by
    /// name still reaches them.
    /// </summary>
    class Receiver : MonoBehaviour
    {
        public string message;
        void DoVideoReward() { message = "DoVideoReward"; }
        void CancelVideoReward() { message = "CancelVideoReward"; }
    }

    [Theory]
    [InlineData(ShowResult.Finished, "DoVideoReward")]
    [InlineData(ShowResult.Skipped, "CancelVideoReward")]
    [InlineData(ShowResult.Failed, "CancelVideoReward")]
    public void AVideoResultReachesTheDelegateOnce(ShowResult result, string message)
    {
        Frame();
        var receiver = new GameObject().AddComponent<Receiver>();
        // The stub's Show answers at once with this result through the callback.
        Advertisement.videos["rewardedVideoZone"] = result;
        AdManagerScript.SetVideoCompletionDelegate(receiver.gameObject);
        Assert.True(AdManagerScript.ShowVideo());
        Assert.Equal(message, receiver.message);
        receiver.message = null;
        // The delegate is expected to be used up, so a second result reaches no one.
        AdManagerScript.ShowVideo();
        Assert.Null(receiver.message);
    }

    [Fact]
    public void VideosAvailableFollowsTheZone()
    {
        Frame();
        AdManagerScript.UpdateVideosAvailable();
        Assert.False(AdManagerScript.videosAvailable);
        Advertisement.videos["rewardedVideoZone"] = ShowResult.Finished;
        AdManagerScript.UpdateVideosAvailable();
        Assert.True(AdManagerScript.videosAvailable);
    }

    [Fact]
    public void PauseHidesTheBannerAndResumeShowsItAndFindsVideos()
    {
        Frame();
        BannerView banner = BannerView.shown;
        AdManagerScript.videosAvailable = false;
        Host.Pause(true);
        Assert.Null(BannerView.shown);
        // The stub's zone-less IsReady counts any zone, including this one that is not the
        // rewarded zone.
        Advertisement.videos["other"] = ShowResult.Finished;
        Host.Pause(false);
        Assert.Same(banner, BannerView.shown);
        Assert.True(AdManagerScript.videosAvailable);
    }

    [Fact]
    public void OnDisableDestroysTheBannerSoTheNextOnEnableLoadsAFreshOne()
    {
        Frame();
        ads.enabled = false;
        Assert.Null(BannerView.shown);
        // The fresh banner's load will fail, and the failure is logged on the next frame.
        BannerView.networkFills = false;
        ads.enabled = true;
        Assert.Contains("No fill", Logged(Frame));
        // With no banner on screen, even a touch at y 10 counts, unlike the one at 100 under a
        // banner.
        Assert.True(TouchAt(10));
    }

    [Fact]
    public void ATouchCountsOnlyInTheFrameItBeganAndNotUnderAnImpression()
    {
        Assert.True(TouchAt(300));
        Frame();
        // A frame with no touch clears the answer.
        Assert.False(AdManagerScript.AnyTouchInput());
        // Only the Began phase counts.
        Assert.False(TouchAt(300, TouchPhase.Moved));
        AdManagerScript.ShowMoreApps();
        // The stub's showMoreApps puts an impression on screen, under which touches are ignored.
        Assert.False(TouchAt(300));
    }

    [Fact]
    public void EscapeQuitsUnlessAnImpressionIsOnScreen()
    {
        AdManagerScript.ShowMoreApps();
        Input.keyUp = KeyCode.Escape;
        Frame();
        Assert.False(Host.quit);
        Chartboost.PlayerCloses();
        // The host clears keyUp after every frame, so the key is set again.
        Input.keyUp = KeyCode.Escape;
        Frame();
        Assert.True(Host.quit);
    }
}
