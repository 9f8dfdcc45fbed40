/*
 * Runs the game's ads from one persistent object: Chartboost interstitials and More Apps, a Unity
 * Ads rewarded video, and an AdMob banner at the bottom of the screen. OnEnable subscribes the
 * Chartboost callbacks and creates and loads the banner, and OnDisable removes them and clears the
 * static flags. Static entry points let other scripts pace interstitials through ShowAdMaybe and
 * play videos after registering a receiver object. Each frame, Update records whether a new touch
 * began outside the banner, and callers read this through AnyTouchInput.
 */
using UnityEngine;
using System;
using ChartboostSDK;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;

public class AdManagerScript : MonoBehaviour {


	/// <summary>
	/// Counts interstitials shown through ShowAdMaybe; each one makes later ads less likely.
	/// </summary>
	private static int adsShown = 0;

	private float bannerHeight = 50;
	
	private static bool initialized = false;
	private static bool admobStarted = false;
	private static BannerView bannerView = null;
	
	private static bool blockStupidTouches = false;   // once the banner has loaded, touches over it are ignored
	
	private static bool anyTouchInput = false;
	
	public static bool loaded = false;
	
	private static AdManagerScript instance;
	
	void Start () {
		DontDestroyOnLoad(gameObject);
		loaded = true;
		instance = this;
		
		// Scales the 50-unit banner height to the screen width, e.g. a 640-pixel-wide screen gives
		// 640 / 320 * 50 = 100 pixels.
		bannerHeight = Screen.width / 320f;
		bannerHeight *= 50;
	}
	
	public static bool ChartboostAdShowing() {	
		return Chartboost.isImpressionVisible();
	}
	
	public static void CacheInterstitial(CBLocation location) {
		if(!Chartboost.hasInterstitial(location)) {
			Chartboost.cacheInterstitial(location);
		}
	}
	
	static int requestCount = 0;
	
	/// <summary>
	/// While no ad has been shown, the first request is skipped; after that, the first two are
	/// skipped. Later requests show with chance requestCount*16 out of 64 plus up to 64 extra. With
	/// adsShown 0, the second request passes on 32 of the 64 values from Range(0,64), the third on
	/// 48 and the fourth always. With adsShown 4 or more, the third passes on 48 of 128. A
	/// successful show resets requestCount to 0.
	/// </summary>
	public static bool ShowAdMaybe(CBLocation location) {
		requestCount++;
		if((requestCount > 1 && adsShown == 0) || requestCount > 2) {
			int extraAdChance = adsShown;
			extraAdChance *= 16;
			if (extraAdChance > 64) {extraAdChance = 64;}
			
			if(UnityEngine.Random.Range(0,64+extraAdChance) < requestCount * 16) {
				bool didShow = ShowOrCacheInterstitial(location);
				if(didShow) {
					requestCount = 0; 
					adsShown++;
					return true;
				}
			} 
		}
		return false;
	}
	
	/// <summary>
	/// Returns false when nothing is cached yet, so ShowAdMaybe keeps counting and retries on a
	/// later request.
	/// </summary>
	public static bool ShowOrCacheInterstitial(CBLocation location) {
		if(Chartboost.hasInterstitial(location)){
			Chartboost.showInterstitial(location);
			return true;
		} 
		else {
			CacheInterstitial(location);
			return false;
		}				
	}
	
	public static void CacheMoreApps() {
		Chartboost.cacheMoreApps(CBLocation.Default);
	}
	
	public static void ShowMoreApps() {
		Chartboost.showMoreApps(CBLocation.Default);
	}
	
	public static bool AnyTouchInput() {
		return anyTouchInput;
	}
	
	public string androidZoneID = "rewardedVideoZone";
	public string iosZoneID = "defaultVideoAndPictureZone";
	
	private static bool videoAdsInitialized = false;
	public static bool videosAvailable = false;
	
	private static GameObject waitingObject = null;
	
	void OnEnable() {
		// Static flags keep the callbacks and the banner to a single set even when the object is
		// enabled again.
		if(!initialized) {
			initialized = true;
	
			// Chartboost
			Chartboost.didFailToLoadInterstitial += failedInterstitial;
			Chartboost.didCloseInterstitial += closedInterstitial;
			Chartboost.didDismissInterstitial += closedInterstitial;
			Chartboost.didDisplayInterstitial += showingInterstitial;
			Chartboost.didFailToLoadMoreApps += failedMoreApps;
		}
		
		if(!admobStarted) {
			string adUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
			bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
			AdRequest request = new AdRequest.Builder()
			    .AddTestDevice(AdRequest.TestDeviceSimulator)
			    .AddTestDevice("YOUR_TEST_DEVICE_ID")
			    .Build();
		    Debug.Log("load request");
		    
		    // Load the banner with the request.
		    bannerView.LoadAd(request);
			
			bannerView.AdLoaded += HandleAdLoaded;
			bannerView.AdFailedToLoad += HandleAdFailed;
			
			Debug.Log ("Add Handler");
			
			admobStarted = true;
		}
		
		if(!videoAdsInitialized) {
			videoAdsInitialized = true;
		}
	}
	
	public static bool ShowVideo() {
		if(videoAdsInitialized) {
			ShowOptions options = new ShowOptions();
			options.resultCallback = instance.AdCallbackhandler;
			if (Advertisement.IsReady(instance.androidZoneID))
			{
			    Advertisement.Show(instance.androidZoneID, options);
			}
			
			return true;
		} else {
		  	videosAvailable = false;
		  	return false;	
		}
	}	
	
	/// <summary>
	/// Finished sends DoVideoReward, and Skipped or Failed sends CancelVideoReward, to the object
	/// set with SetVideoCompletionDelegate. Clearing it afterwards means each registration gets at
	/// most one message.
	/// </summary>
	void AdCallbackhandler(ShowResult result) {
		
		switch (result) {
		case ShowResult.Finished:
			      
			if(waitingObject) {
				waitingObject.SendMessage("DoVideoReward");
			}
			
			break;
			
		case ShowResult.Skipped:
		case ShowResult.Failed:
			if(waitingObject) {
				waitingObject.SendMessage("CancelVideoReward");
			}
			
			break;
		}

		waitingObject = null;
	}
	
	public static void SetVideoCompletionDelegate(GameObject completionDelegate) {
		waitingObject = completionDelegate;
	}
	
	/// <summary>
	/// Unlike OnApplicationPause, this also sets videosAvailable back to false when the zone is not
	/// ready.
	/// </summary>
	public static void UpdateVideosAvailable() {
		if (Advertisement.IsReady (instance.androidZoneID)) {
			videosAvailable = true;
		} else {
			videosAvailable = false;
		}
	}
	
	void failedInterstitial(CBLocation location, CBImpressionError error) {
		LivesScript.FailedInterstitial();
		
		Debug.Log("Error: " + location + " - " + error);
	}
	
	/// <summary>
	/// Closing and dismissing an interstitial both report to LivesScript through the same call used
	/// for a load failure.
	/// </summary>
	void closedInterstitial(CBLocation location) {
		LivesScript.FailedInterstitial();
	}
	
	void failedMoreApps(CBImpressionError error) {
		Debug.Log("More Apps error: " + error);
	}
	
	void showingInterstitial(string location) {
		LivesScript.StartShowingInterstitial();
		Debug.Log("showing interstitial: " + location);
	}
	
	// Ad callback
	
 	void HandleAdLoaded(object sender, EventArgs args)
    {
      	Debug.Log(args);
      	
      	// From now on Update ignores touches that begin within bannerHeight of the bottom edge,
      	// where the banner sits.
      	blockStupidTouches = true;
      	
      	bannerView.Show();
    }
    
    void HandleAdFailed(object sender, EventArgs args)
    {
      Debug.Log(args);
      
    }
    
    /// <summary>
    /// Hides the banner while the app is paused and shows it again on resume.
    /// </summary>
    void OnApplicationPause(bool paused) {
    	if (admobStarted && bannerView != null) {
    		if (paused) {
    			bannerView.Hide();
    		} else {
    			bannerView.Show();
    		}
    	}
    	
    	// Only ever sets videosAvailable to true here, and it checks the default placement rather
    	// than androidZoneID.
    	if (!paused && videoAdsInitialized && Advertisement.IsReady()) {
			videosAvailable = true;
		}   		
    }

	void OnDisable() {
		// Clearing these flags lets the next OnEnable subscribe again and build a new banner.
		initialized = false;
		Chartboost.didFailToLoadInterstitial -= failedInterstitial;
		Chartboost.didCloseInterstitial -= closedInterstitial;
		Chartboost.didDismissInterstitial -= closedInterstitial;
		Chartboost.didDisplayInterstitial -= showingInterstitial;
		Chartboost.didFailToLoadMoreApps -= failedMoreApps;
		
		bannerView.AdLoaded -= HandleAdLoaded;
		bannerView.AdFailedToLoad -= HandleAdFailed;
		
		bannerView.Destroy();
		bannerView = null;
		admobStarted = false;
		blockStupidTouches = false;
		
		Debug.Log ("Remove Handler");
	}
	
	public void Update () {
		// Reset every frame, so the flag only reports touches that began in this frame.
		anyTouchInput = false;
		
		// Escape, the Android back key, quits the app unless a Chartboost impression is on screen.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			bool anyInterstitials = false;
			if(Chartboost.isImpressionVisible()) {
				Debug.Log("oops, guess not");
				anyInterstitials = true;
			} 
			
			if(!anyInterstitials) {
				Application.Quit();
			}
		}
		
			
		for (int i = 0; i < Input.touchCount; ++i)
		{
			switch(Input.touches[i].phase) {
			case TouchPhase.Began:
				// Touch positions count upward from the bottom of the screen, so a y above
				// bannerHeight lies above the bottom banner.
				if(!blockStupidTouches || (blockStupidTouches && Input.touches[i].position.y > bannerHeight)) {
					if(!ChartboostAdShowing()) {
						anyTouchInput = true;
					}
				}
				break;
				
			case TouchPhase.Canceled:
			case TouchPhase.Ended:
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				break;
			}
		}
	
	}
}
