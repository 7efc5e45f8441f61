/*
 * Drives ads from three sources: rewarded videos and interstitials through the Supersonic Agent, a
 * bottom banner through GoogleMobileAds, and a rewarded ad through AdTrial. Each display request
 * stores one callback, shows a black screen and fades the master volume, then shows the ad once
 * the black screen is up. SDK events set flags, and TriggerVideoCallback or
 * TriggerInterstitialCallback restores screen and sound and invokes then clears the callback. A
 * delayed ClearAndResetAds keyed "ResetAds" acts as a timeout; open, start, reward or show events
 * cancel it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Supersonic;
using Adtrial;
using GoogleMobileAds.Api;
using GoogleMobileAds;

public class AdsMediationManager : MonoBehaviour
{
    #region references
    /// <summary>
    /// When set, banner requests register this device as a test device.
    /// </summary>
    public static string TestDeviceId;
    #endregion

    #region singleton

    private static AdsMediationManager _instance;
    public static AdsMediationManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }
    #endregion

    #region variables
    /// <summary>
    /// Set by Initialize and reused by every init call, including the interstitial re-init retries.
    /// </summary>
    static string _ironSourceAppkey;

    /// <summary>
    /// These three flags are reset per video request; TriggerVideoCallback passes the first two to
    /// the caller as (displayed, watched till end).
    /// </summary>
    private bool _wastheVideoDisplayed;
    private bool _wastheVideoWatchedTillEnd;
    private bool _videoClosed;
    private string _currentVideoPlacementId;
    private HyperCubePlatform.RewardedVideoCallback _videoCB;

    private HyperCubePlatform.AdWarmupCallback _rewardedVideoWarmupCB;

    /// <summary>
    /// Counts the interstitial re-init attempts made by WarmUpInterstitial; it is capped at 10 and
    /// not reset anywhere in this class.
    /// </summary>
    private int _interstitialInitAttempts;
    /// <summary>
    /// True while a load is outstanding, so availability checks do not start another load.
    /// </summary>
    private bool _warmingUpInterstitial;
    private bool _interstitialInitialized;
    private bool _interstitialDisplayed;
    private string _currentInterstitialPlacementId;
    private HyperCubePlatform.AdWarmupCallback _interstitialCB;

    private HyperCubePlatform.AdDisplayCallback _bannerCB;
    private BannerView _bannerView;
    private AdRequest _bannerRequester;
    private bool _bannerDisplayed;
    /// <summary>
    /// Set once a banner has loaded; later requests show the existing view instead of loading a new
    /// one.
    /// </summary>
    private bool _bannerLoaded;
    private string _bannerPlacementId;

    private HyperCubePlatform.RewardedVideoCallback _ATCb;
    #endregion

    #region API    

    /// <summary>
    /// Each subscription is mirrored in OnDisable, so a re-enabled component does not get duplicate
    /// handlers.
    /// </summary>
    void OnEnable()
    {
        //SupersonicEvents
        SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent += VideoStartEvent;
        SupersonicEvents.onVideoEndEvent += VideoEndEvent;
        SupersonicEvents.onRewardedVideoShowFailEvent += VideoFailedDisplay;
        SupersonicEvents.onInterstitialInitSuccessEvent += InterstitialInitSuccessEvent;
        SupersonicEvents.onInterstitialInitFailedEvent += InterstitialInitFailEvent;
        SupersonicEvents.onInterstitialReadyEvent += InterstitialReadyEvent;
        SupersonicEvents.onInterstitialLoadFailedEvent += InterstitialLoadFailedEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent += InterstitialShowSuccessEvent;
        SupersonicEvents.onInterstitialShowFailedEvent += InterstitialShowFailEvent;
        SupersonicEvents.onInterstitialClickEvent += InterstitialAdClickedEvent;
        SupersonicEvents.onInterstitialOpenEvent += InterstitialAdOpenedEvent;
        SupersonicEvents.onInterstitialCloseEvent += InterstitialAdClosedEvent;

        //AdTrial
        AdTrial.OnReady += OnAdTrialReady;
        AdTrial.OnAdNoReward += OnAdTrialRewardFailed;
        AdTrial.OnNoAdAvailable += OnAdTrialFailedFindingAnAd;
        AdTrial.OnAdRewarded += OnAdTrialRewardSuccess;
    }

    void OnDisable()
    {
        //SupersonicEvents
        SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
        SupersonicEvents.onVideoEndEvent -= VideoEndEvent;
        SupersonicEvents.onRewardedVideoShowFailEvent -= VideoFailedDisplay;
        SupersonicEvents.onInterstitialInitSuccessEvent -= InterstitialInitSuccessEvent;
        SupersonicEvents.onInterstitialInitFailedEvent -= InterstitialInitFailEvent;
        SupersonicEvents.onInterstitialReadyEvent -= InterstitialReadyEvent;
        SupersonicEvents.onInterstitialLoadFailedEvent -= InterstitialLoadFailedEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialShowSuccessEvent;
        SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialShowFailEvent;
        SupersonicEvents.onInterstitialClickEvent -= InterstitialAdClickedEvent;
        SupersonicEvents.onInterstitialOpenEvent -= InterstitialAdOpenedEvent;
        SupersonicEvents.onInterstitialCloseEvent -= InterstitialAdClosedEvent;
        // Destroys the native banner view and drops its request along with the event
        // subscriptions.
        ClearAdTrialListners();
        if (_bannerView != null)
        {
            _bannerView.Hide();
            _bannerView.Destroy();
            _bannerView = null;
            _bannerRequester = null;
        }
    }

    public void Initialize()
    {
        if (AdTrial.Instance.Available)
        {
            Debug.Log("AdTrial is setup and ready");
        }

        // The same key and device id are used to initialize both rewarded video and interstitials.
        _ironSourceAppkey = HyperCubeSettings.Instance.IronSourceAndroidAppKey;
        Agent.start();
        Agent.shouldTrackNetworkState(true);
        // Interstitials count as uninitialized until InterstitialInitSuccessEvent arrives, and
        // that handler starts the first load.
        _interstitialInitialized = false;

        Agent.initRewardedVideo(_ironSourceAppkey, NativeFeaturesManager.Instance.GetDeviceUID());
        Agent.initInterstitial(_ironSourceAppkey, NativeFeaturesManager.Instance.GetDeviceUID());
    }

    //VIDEO
    private void VideoEndEvent()
    {
        Debug.Log("Video finished playing");
    }

    private void VideoStartEvent()
    {
        // A started video cancels the timeout and marks the video as displayed, which becomes the
        // first callback argument.
        CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        Debug.Log("Video start playing");
        _wastheVideoDisplayed = true;        
    }

    private void VideoFailedDisplay(SupersonicError obj)
    {
        Debug.Log("Failed display video");
        // Ends the request at once with the flags as they currently stand.
        TriggerVideoCallback();
    }

    private void VideoAvailabilityChangedEvent(bool obj)
    {
        Debug.Log("Video availibility changed : is available = " + obj);
    }

    private void RewardedVideoAdClosedEvent()
    {
        Debug.Log("video closed");
        _videoClosed = true;
        // The close handler is delayed by .5 under the key EndVideoHandler. A reward event that
        // arrives just after close cancels it and delivers the callback itself, with the reward
        // flag set.
        CallbackInvoker.Instance.InvokeCallback(HandleVideoCloseEvent, null, .5f, "EndVideoHandler");
    }

    void HandleVideoCloseEvent(System.Object param)
    {
        if (!_wastheVideoWatchedTillEnd)
        {
            Debug.Log("User didn't watch rewarded video till end");
        }        
        TriggerVideoCallback();
    }

    void RewardedVideoAdRewardedEvent(SupersonicPlacement obj)
    {
        CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        // Close and reward events can arrive in either order. If close came first, the callback
        // fires here; if not, the later close event finishes the request.
        CallbackInvoker.Instance.CancelScheduledCallback("EndVideoHandler");
        Debug.Log("User watched rewarded video till end");
        _wastheVideoWatchedTillEnd = true;

        if (_videoClosed)
        {
            TriggerVideoCallback();
        }
    }

    void RewardedVideoAdOpenedEvent()
    {
        CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        Debug.Log("RewardedVideo ad view is about to be opened");
    }

    void RewardedVideoInitFailEvent(SupersonicError obj)
    {
        Debug.LogWarning("Init rewarded video error : " + obj.getDescription() + " errC :: " + obj.getErrorCode());
    }

    void RewardedVideoInitSuccessEvent()
    {
        Debug.Log("Init rewarded video success");
    }

    public bool IsRewardedVideAvailable()
    {
        return Agent.isRewardedVideoAvailable();
    }

    /// <summary>
    /// Only one rewarded video may be pending. A request made while _videoCB is set is ignored, and
    /// its callback is never called. The video is shown later, in BlackScreenEnabledForVideo, once
    /// the canvas reports the black screen is up.
    /// </summary>
    public void DisplayRewardedVideo(string placementId, HyperCubePlatform.RewardedVideoCallback callback)
    {
        Debug.Log("Asking for video display : " + placementId);

        if (_videoCB != null)
        {
            Debug.LogWarning("Ad not cleared, wait for reinit before requesting another video");
            return;
        }

        _currentVideoPlacementId = placementId;
        _wastheVideoDisplayed = false;
        _videoClosed = false;
        _wastheVideoWatchedTillEnd = false;
        _videoCB = callback;


        HyperCubeCanvas.Instance.EnableBlackScreen(BlackScreenEnabledForVideo);
        SoundsManager.Instance.FadeOffMasterVolume();
    }

    void BlackScreenEnabledForVideo(System.Object param)
    {
        if (_currentVideoPlacementId != null)
        {
            CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
            // Arms a delayed ClearAndResetAds (delay 4, key ResetAds) before showing. If no open,
            // start, reward or show event cancels it, the pending request is ended and
            // interstitials are re-initialized.
            CallbackInvoker.Instance.InvokeCallback(ClearAndResetAds, null, 4, "ResetAds");
            Agent.showRewardedVideo(_currentVideoPlacementId);
        }
        else
        {
            Debug.LogError("Placement id is null when asking to display video");
            TriggerVideoCallback();
        }
    }

    void TriggerVideoCallback()
    {
        // Screen and volume are restored even when no callback is pending, because error and
        // timeout paths also come through here.
        HyperCubeCanvas.Instance.DisableBlackScreen();
        SoundsManager.Instance.FadeOnMasterVolume();
        if (_videoCB != null)
        {
            _videoCB.Invoke(_wastheVideoDisplayed, _wastheVideoWatchedTillEnd);
            // Analytics: watching to the end logs WatchRewardedAd, being displayed without
            // finishing logs ClosedRewardedAd, and otherwise nothing is logged.
            if (_wastheVideoWatchedTillEnd)
            {
                AnalyticsManager.Instance.TrackDesign("WatchRewardedAd", null, new Dictionary<string, object> { { "PlacementID", _currentVideoPlacementId } });
            }
            else if (_wastheVideoDisplayed)
            {
                AnalyticsManager.Instance.TrackDesign("ClosedRewardedAd", null, new Dictionary<string, object> { { "PlacementID", _currentVideoPlacementId } });
            }
            _currentVideoPlacementId = null;
            _videoClosed = false;
            _wastheVideoDisplayed = false;
            _wastheVideoWatchedTillEnd = false;
            // Clearing _videoCB is what lets the next DisplayRewardedVideo through.
            _videoCB = null;
        }
    }

    //INTERSTITIAL
    void InterstitialAdClosedEvent()
    {
        Debug.Log("Interstitial closed");
        _warmingUpInterstitial = false;
        // Closing starts loading the next interstitial right away, then reports the result of this
        // one.
        Agent.loadInterstitial();
        TriggerInterstitialCallback();
    }

    void InterstitialAdOpenedEvent()
    {
        CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        Debug.Log("Interstitial opened");
    }

    void InterstitialAdClickedEvent()
    {
        Debug.Log("Interstitial clicked");
        AnalyticsManager.Instance.TrackDesign("InterstitialClicked", null, new Dictionary<string, object> { { "PlacementID", _currentInterstitialPlacementId } });
    }

    void InterstitialShowFailEvent(SupersonicError obj)
    {
        Debug.Log("Fail display interstitial");
        // A failed show is reported to the caller as false.
        _interstitialDisplayed = false;
        TriggerInterstitialCallback();
    }

    void InterstitialShowSuccessEvent()
    {
        Debug.Log("Success display interstitial");
        CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        AnalyticsManager.Instance.TrackDesign("InterstitialDisplayed", null, new Dictionary<string, object> { { "PlacementID", _currentInterstitialPlacementId } });
        // This flag becomes the argument passed to the interstitial callback when the ad closes.
        _interstitialDisplayed = true;
    }

    void InterstitialLoadFailedEvent(SupersonicError obj)
    {
        // Clearing the flag lets the next IsAnInterstitialAvailable call retry the load.
        _warmingUpInterstitial = false;
    }

    void InterstitialReadyEvent()
    {
        Debug.Log("Interstitial ready for display");
    }

    void InterstitialInitFailEvent(SupersonicError obj)
    {
        Debug.LogError("Interstitial Load Failed / code: " + obj.getCode() + ", description : " + obj.getDescription());
        // Leaving this false makes WarmUpInterstitial retry init instead of loading.
        _interstitialInitialized = false;
    }

    void InterstitialInitSuccessEvent()
    {
        Debug.Log("Interstitial Init Success");
        _interstitialInitialized = true;
        WarmUpInterstitial();
    }

    /// <summary>
    /// Also acts as a warm-up. When nothing is ready and no load is running, it starts one, so the
    /// answer is false now but may be true on a later call.
    /// </summary>
    public bool IsAnInterstitialAvailable()
    {
        bool displayAvailable = Agent.isInterstitialReady();
        if (!displayAvailable && !_warmingUpInterstitial)
        {
            WarmUpInterstitial();
        }
        return displayAvailable;
    }

    /// <summary>
    /// Until init succeeds, each call retries init, up to 10 attempts in total. After init it
    /// starts a load only if none is running. Example: init failed and all 10 attempts are spent,
    /// so every call does nothing.
    /// </summary>
    void WarmUpInterstitial()
    {
        if (!_interstitialInitialized && _interstitialInitAttempts < 10)
        {
            _interstitialInitAttempts++;
            Agent.initInterstitial(_ironSourceAppkey, NativeFeaturesManager.Instance.GetDeviceUID());
            return;
        }

        if (!_warmingUpInterstitial && _interstitialInitialized)
        {
            _warmingUpInterstitial = true;
            Agent.loadInterstitial();
        }
    }

    public void DisplayInterstitial(string placementId, HyperCubePlatform.AdWarmupCallback callback = null)
    {
        Debug.Log("Asking for interstitial display : " + placementId);
        // A request made when nothing is ready is answered at once with false and leaves no state
        // behind.
        if (!Agent.isInterstitialReady())
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }
        _interstitialCB = callback;
        _currentInterstitialPlacementId = placementId;
        _interstitialDisplayed = false;

        HyperCubeCanvas.Instance.EnableBlackScreen(BlackScreenEnabledForInterstitial);
        SoundsManager.Instance.FadeOffMasterVolume();
    }

    void BlackScreenEnabledForInterstitial(System.Object param)
    {
        if (_currentInterstitialPlacementId != null)
        {
            CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
            // Same timeout as for videos: unless an open or show event cancels it within the delay
            // of 4, ClearAndResetAds ends the request.
            CallbackInvoker.Instance.InvokeCallback(ClearAndResetAds, null, 4, "ResetAds");
            Agent.showInterstitial(_currentInterstitialPlacementId);
        }
        else
        {
            Debug.LogError("Placement id is null when asking to display interstitial");
            TriggerInterstitialCallback();
        }
    }

    void TriggerInterstitialCallback()
    {
        HyperCubeCanvas.Instance.DisableBlackScreen();
        SoundsManager.Instance.FadeOnMasterVolume();
        if (_interstitialCB != null)
        {
            // The placement id is cleared before the callback runs, and the callback is dropped
            // after it.
            _currentInterstitialPlacementId = null;
            _interstitialCB(_interstitialDisplayed);
            _interstitialCB = null;
        }
    }
    #endregion

    #region AdMob
    /// <summary>
    /// Destroys any existing view before creating a new smart-size banner at the bottom and loading
    /// it; the banner is displayed later, in OnBannerLoaded.
    /// </summary>
    void InitBanner()
    {
        Debug.Log("Initializing banner");
        if (_bannerView != null)
        {
            _bannerView.Hide();
            _bannerView.Destroy();
        }
        _bannerView = new BannerView(HyperCubeSettings.GetBannerId(), AdSize.SmartBanner, AdPosition.Bottom);
        _bannerView.OnAdLoaded += OnBannerLoaded;
        _bannerView.OnAdFailedToLoad += BannerFailedToLoad;
        _bannerView.OnAdOpening += OnBannerClicked;
        _bannerView.OnAdClosed += OnBannerClosed;
        _bannerView.OnAdLeavingApplication += OnBannerMadeLeaveApp;

        var builder = new AdRequest.Builder();
        if (!string.IsNullOrEmpty(TestDeviceId))
        {
            builder.AddTestDevice(TestDeviceId);
        }
        _bannerRequester = builder.Build();
        _bannerView.LoadAd(_bannerRequester);
    }

    void OnBannerMadeLeaveApp(object sender, System.EventArgs e)
    {
        Debug.Log("User leaving from app");
    }

    void OnBannerClosed(object sender, System.EventArgs e)
    {
        Debug.Log("Banner Closed");
        _bannerDisplayed = false;
    }

    void OnBannerClicked(object sender, System.EventArgs e)
    {
        Debug.Log("Banner Clicked");
        AnalyticsManager.Instance.TrackDesign("BannerClicked", null, new Dictionary<string, object> { { "PlacementID", _bannerPlacementId } });
    }
    /// <summary>
    /// A failed load destroys the view and reports false, and since _bannerLoaded is false the next
    /// RequestBanner builds a new banner.
    /// </summary>
    void BannerFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        Debug.Log("Banner failed to load");
        _bannerLoaded = false;
        _bannerDisplayed = false;
        if (_bannerView != null)
        {
            _bannerView.Hide();
            _bannerView.Destroy();
            _bannerView = null;
            _bannerRequester = null;
        }
        ReportBannerState();
    }

    /// <summary>
    /// Shows the banner as soon as it loads and reports true to the pending callback.
    /// </summary>
    void OnBannerLoaded(object sender, System.EventArgs e)
    {
        Debug.Log("Banner loaded");
        _bannerLoaded = true;
        if (_bannerView != null)
        {
            AnalyticsManager.Instance.TrackDesign("BannerDisplayed", null, new Dictionary<string, object> { { "PlacementID", _bannerPlacementId } });
            _bannerView.Show();
            _bannerDisplayed = true;
            ReportBannerState();
        }
        else
        {
            Debug.LogError("Cannot display banner on load, banner view is null");
        }
    }

    /// <summary>
    /// The first request, or one after a failed load, creates and loads a banner and reports later.
    /// Once a banner has loaded, later requests show the existing view and report at once.
    /// </summary>
    public void RequestBanner(string placementId, HyperCubePlatform.AdDisplayCallback callback = null)
    {
        Debug.Log("Requesting banner");
        _bannerPlacementId = placementId;
        _bannerCB = callback;
        _bannerDisplayed = false;
        if (!_bannerLoaded)
        {
            InitBanner();
        }
        else if (_bannerView != null)
        {
            _bannerView.Show();
            _bannerDisplayed = true;
            ReportBannerState();
        }
        else
        {
            Debug.LogError("Failed to show banner");
            ReportBannerState();
        }
    }

    /// <summary>
    /// Hides without destroying, so a later RequestBanner can show the same loaded view again.
    /// </summary>
    public void HideBanner()
    {
        if (_bannerView != null)
        {
            _bannerView.Hide();
        }
    }

    /// <summary>
    /// Each banner callback is invoked at most once and cleared after use.
    /// </summary>
    void ReportBannerState()
    {
        if (_bannerCB != null)
        {
            Debug.Log("calling cb with result :: " + _bannerDisplayed);
            _bannerCB.Invoke(_bannerDisplayed);
            _bannerCB = null;
        }
        else
        {
            Debug.Log("no cb to call with result :: " + _bannerDisplayed);
        }
    }

    #endregion

    #region AndroidRewardedMediation
    /// <summary>
    /// AdTrial results hide the black screen and pass (true, true) or (false, false) to the pending
    /// callback. Volume is never faded for these ads.
    /// </summary>
    void OnAdTrialRewardSuccess()
    {
        Debug.Log("AdTrial succeeded rewarding");
        if (_ATCb != null)
        {
            HyperCubeCanvas.Instance.DisableBlackScreen();
            _ATCb(true, true);
            _ATCb = null;
        }
    }

    void OnAdTrialFailedFindingAnAd()
    {
        Debug.Log("AdTrial failed finding an ad to display");
    }

    void OnAdTrialRewardFailed()
    {
        Debug.Log("AdTrial failed to reward");
        if (_ATCb != null)
        {
            HyperCubeCanvas.Instance.DisableBlackScreen();
            _ATCb(false, false);
            _ATCb = null;
        }
    }

    void OnAdTrialReady(bool success)
    {
        if (success)
        {
            Debug.Log("AdTrial is Ready");
        }
        else
        {
            Debug.Log("AdTrial failed Init");
        }
    }

    void ClearAdTrialListners()
    {
        AdTrial.OnReady -= OnAdTrialReady;
        AdTrial.OnAdNoReward -= OnAdTrialRewardFailed;
        AdTrial.OnNoAdAvailable -= OnAdTrialFailedFindingAnAd;
        AdTrial.OnAdRewarded -= OnAdTrialRewardSuccess;
    }

    public bool IsATAdAvailable()
    {
        return AdTrial.Instance.Available && AdTrial.Instance.CheckAd();
    }

    /// <summary>
    /// As with videos, a request made while one is pending is ignored. When no ad is available, the
    /// caller gets (false, false) right away and the black screen is never shown.
    /// </summary>
    public void DisplayATAd(HyperCubePlatform.RewardedVideoCallback callback)
    {
        if (_ATCb != null)
        {
            Debug.LogWarning("Ad of AT not cleared, wait for reinit before requesting another ad");
            return;
        }
        if (IsATAdAvailable())
        {
            _ATCb = callback;
            HyperCubeCanvas.Instance.EnableBlackScreen(BlackScreenEnabledForATAd);
        }
        else
        {
            callback(false, false);
        }
    }

    void BlackScreenEnabledForATAd(System.Object param)
    {
        // If AdTrial refuses the request, the black screen is removed and the caller gets (false,
        // false); otherwise the outcome arrives through the AdTrial events.
        bool requestAvailable = AdTrial.Instance.AdRequest();

        if (!requestAvailable)
        {
            Debug.LogWarning("Failed requesting AT Ad");
            HyperCubeCanvas.Instance.DisableBlackScreen();
            if (_ATCb != null)
            {
                _ATCb(false, false);
                _ATCb = null;
            }
        }
    }
    #endregion

    #region helpers
    /// <summary>
    /// Timeout path. It first ends any pending interstitial with its current flag and forces
    /// interstitial re-initialization through WarmUpInterstitial. It then ends any pending video.
    /// The video flags are cleared before TriggerVideoCallback, so a timed-out video is reported as
    /// (false, false).
    /// </summary>
    void ClearAndResetAds(System.Object param)
    {
        TriggerInterstitialCallback();
        _warmingUpInterstitial = false;
        _interstitialInitialized = false;
        _interstitialDisplayed = false;
        _currentInterstitialPlacementId = null;
        _interstitialCB = null;
        WarmUpInterstitial();


        _wastheVideoDisplayed = false;
        _wastheVideoWatchedTillEnd = false;
        TriggerVideoCallback();
        _videoClosed = false;
        _currentVideoPlacementId = null;
        _videoCB = null;
        _rewardedVideoWarmupCB = null;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus cancels the pending ResetAds timeout, so the ad is not reset while the app
        // is in the background.
        if (!hasFocus)
        {
            CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            // Pause and resume are passed on to the Agent; resuming also cancels the pending
            // timeout.
            Agent.onPause();
        }
        else
        {
            Agent.onResume();
            CallbackInvoker.Instance.CancelScheduledCallback("ResetAds");
        }
    }
    #endregion
}
