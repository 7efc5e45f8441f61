using System;
using UnityEngine;
using GameAnalyticsSDK;
using SocialPlatforms;

/// <summary>
/// Hyper cube platform.
/// </summary>
public class HyperCubePlatform : MonoBehaviour {

	private static int CountOfModulesToLoad = 3;
	
	private static bool _platformInitialized;
	
	//Static Platform instance
	private static HyperCubePlatform _instance;
	public static HyperCubePlatform Instance
	{
		get { return _instance; }
	}	
	public static HyperCubeSettings Settings;
	
	//Cache module state
	private bool startedBackendInit = false;
	private int _totalLoadedModules;
	
	//Cache of callbacks : Due to an error with anonymous callbackCallback generation in editor, it has to be cached
	private CallbackInvoker.EventCallback _platformLoadComplete;
	
	private AdDisplayCallback _interstitialCB;
	private string _lastInterstitalAdSpaceRequested;
	private RewardedVideoCallback _rVideoClosedCB;
	private string _lastRVideoAdSpaceRequested;

	private string _currentBannerAdSpace;
	private bool _adBannerCurrentlyShown;
    private int countOfRestored = 0;
    private OfferRestoreDelegate _restoreCB;
	#region Module Initialization
	
	void Awake()
	{ 
		if(_instance != null)
		{
			Destroy(this.gameObject);
			Debug.Log("HyperCube GO start called while it already exists");
			return;
		}
		_instance=this;
		DontDestroyOnLoad(this.gameObject);
        Settings = HyperCubeSettings.Instance;

    }

	/// <summary>
	/// Inits the platform : Needs to be called each time a scene that apps the hypercube prefab is loaded
	/// </summary>
	/// <param name="initComplete">Init complete.</param>
	public void InitPlatform(CallbackInvoker.EventCallback initComplete){
	
		if(_platformInitialized){
			//Platform already initialized !
			if(initComplete != null){
				initComplete(null);
			}
			return;
		}
		
		_platformLoadComplete = initComplete;
		
		Debug.Log("Initializing Ads Framework");
		AdsMediationManager.Instance.Initialize();
		
		float timeOut = LocalRegistryManager.GetLocalRegistry().Config.BackendRequestTimeout;
		if(timeOut < 5)
		{
			timeOut = 5;
		}
		CallbackInvoker.Instance.InvokeCallback(TimeOutSocialAuth,null, timeOut,"TimeOutSocialAuth");
				
		Debug.Log("Initializing Social platform");
		SocialPlatformsManager.Instance.Init(OnSocialPlatformInitializationComplete);
		
		Debug.Log("Initializing Achievements");
        AchievementsManager.Instance.LoadAchievementsDefinition(ModuleLoadingComplete);
				
		Debug.Log("Loading Localization");
        LocalizationManager.Instance.LoadLocalization(ModuleLoadingComplete);

		Debug.Log("Initializing Facebook");

        if (!Facebook.Unity.FB.IsInitialized && !string.IsNullOrEmpty(HyperCubeSettings.Instance.FacebookAppID))
        {
            Facebook.Unity.FB.Init(HyperCubeSettings.Instance.FacebookAppID, true, false, true, false, false, null, null, FacebookInitComplete);
        }

        else if ( string.IsNullOrEmpty(HyperCubeSettings.Instance.FacebookAppID)) {
			Debug.LogError("Facebook ID is missing");
			
		}
		Debug.Log("Initializing Analytics");
		AnalyticsManager.Instance.InitAnalytics();
		
		// Update login time		
	    LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();		
		
	    DateTime now = DateTime.Now;
	    registry.SessionCountTotal++;		

	    if (registry.LastGameStart.Date == now.Date)
	    {
	        registry.SessionCountThisDay++;			    	
	    }
	    else
	    {
	        registry.PlayDayCount++;
	        registry.SessionCountThisDay = 1;
	    }
        
        //Update lastPlayVersions
        string versionString = HyperCubeSettings.Instance.BuildSuffix + HyperCubeSettings.Instance.GameVersion;
        if (registry.LastPlayedVersion != versionString)
        {
            registry.LastPlayedVersion = versionString;
            registry.VersionInstallDate = DateTime.Now;
        }

	    registry.LastGameStart = now;
	    registry.LastPlayIdxInSession = 0;

		LocalRegistryManager.SaveLocalRegistry();
	}
	private void TimeOutSocialAuth(object param)
	{ 
		OnSocialPlatformInitializationComplete(null);
	}
	private void OnSocialPlatformInitializationComplete(object param)
	{
		if(!startedBackendInit)
		{
			startedBackendInit = true;
			
			//Alert that the social platform initialization is finished, we can communicate with the server
			CallbackInvoker.Instance.CancelScheduledCallback("TimeOutSocialAuth");

			Debug.Log("Initializing HyperCube Backend");
			HyperCubeServerManager.Instance.InitializeBackend(InitializedBackend);	
			HyperCubeSaveManager.Instance.GameSaveContainer.AchievementsProgression.RefreshAchievementsComplitionOnSocialPlatforms();
		}
	}

	private void InitializedBackend(object param)
	{
		this.SaveGame(true);
		ModuleLoadingComplete(null);
	}
	
	private void FacebookInitComplete()
	{
		Debug.Log("Facebook has been initialized");
    }

	

	/// <summary>
	/// Modules the loading complete, they can call this to register that they have loaded
	/// </summary>
	/// <param name="param">Parameter.</param>
	private void ModuleLoadingComplete(object param)
	{
		_totalLoadedModules++;
		
		Debug.Log(string.Format("callback of finished loading : {0} over {1}", _totalLoadedModules, CountOfModulesToLoad));
		
		if(_totalLoadedModules==CountOfModulesToLoad)
		{	
			Debug.Log("Hyper Cube Initialization Complete");
			
			RegisterLocalNotifications();
			_platformInitialized = true;
			if(_platformLoadComplete != null)
			{
				_platformLoadComplete(null);
			}
		}
	}
	#endregion
	
	
	#region HyperCube Features
	public void SaveGame(bool saveInBackend=false)
	{
		if(saveInBackend)
		{
			HyperCubeServerManager.Instance.SaveGameToBackend(null);
		}else
		{
			HyperCubeSaveManager.Instance.SaveToDisk();
		}
	}

	public void ChangeLanguage(string languageCode)
	{
		LocalizationManager.Instance.LoadLocalization(languageCode);
	}
	
	#endregion
	
	#region Notifications
	public void AddNotification(string id, DateTime dueDate,string body, string title = "game_name")
	{
		if(string.IsNullOrEmpty(id))
		{
			Debug.LogError("You have to specify an id for a notification");
			return;
		}
		
		LocalNotificationModel notif = new LocalNotificationModel();
		notif.Title = title;
		notif.BodyMessage = body;
		notif.Id = id;
				
		TimeSpan dayDiff = dueDate - DateTime.Now;
		
		notif.NumberOfDaysBeforeNotif = (int)Math.Floor(dayDiff.TotalDays);	
		notif.timeOfNotification = dueDate.Hour + ":" + dueDate.Minute;
		
		AddNotification(notif);
	}
	
	public void AddNotification(LocalNotificationModel notif)
	{
		if(LocalRegistryManager.GetLocalRegistry().GameLocalNotifications == null)
		{
			LocalRegistryManager.GetLocalRegistry().GameLocalNotifications = new System.Collections.Generic.List<LocalNotificationModel> ();
		}
		
		LocalRegistryManager.GetLocalRegistry().GameLocalNotifications.Add(notif);
		RegisterLocalNotifications();
	}
	
	public void RemoveNotif(string notifId)
	{
		if(LocalRegistryManager.GetLocalRegistry().GameLocalNotifications == null || string.IsNullOrEmpty(notifId))
		{
			return;
		}
		
		foreach(LocalNotificationModel notif in LocalRegistryManager.GetLocalRegistry().GameLocalNotifications.ToArray())
		{
			if(notif.Id == notifId)
			{				
				LocalRegistryManager.GetLocalRegistry().GameLocalNotifications.Remove(notif);
			}
		}
		
		LocalRegistryManager.SaveLocalRegistry();
	}
	
	public void RegisterLocalNotifications()
	{
        //First : Remove all previous notification
        System.Collections.Generic.HashSet<int> ids = GetNotificationsToReset();
		System.Collections.Generic.HashSet<int> newNotifIdsList = new System.Collections.Generic.HashSet<int>();

        int notificationID = 1000; //Abitrary starting value
		System.Collections.Generic.List<LocalNotificationModel> gameNotifs = LocalRegistryManager.GetLocalRegistry().GameLocalNotifications;
		System.Collections.Generic.List<LocalNotificationModel> configNotifs = LocalRegistryManager.GetLocalRegistry().Config.BaseLocalNotifications;
		

		if(configNotifs != null)
		{
			foreach(LocalNotificationModel notif in configNotifs)
			{
				if(notif.GetSecondsBeforeNotif() > 0)
				{
					ScheduleNotification(notificationID,notif,newNotifIdsList);
					
					notificationID++;
				}
			}
		}
		
		if(gameNotifs != null)
		{
			foreach(LocalNotificationModel notif in gameNotifs.ToArray())
			{
				Debug.Log("Checking notif : "+notif.Title);
				if(notif.GetSecondsBeforeNotif() > 0)
				{
					Debug.Log("Scheduling notif : "+notif.Title);
					ScheduleNotification(notificationID,notif,newNotifIdsList);
					
					notificationID++;
				}else
				{
					//Past notification, remove it
					Debug.Log("Deleting notif : " +notif.Title);
					gameNotifs.Remove(notif);
				}
			}
		}else
		{
			Debug.Log("There is no game notifs");
		}
		
		CleanUpUnusedNotifications(ids,newNotifIdsList);
	}
		
	private void ScheduleNotification(int notificationID,LocalNotificationModel notification, System.Collections.Generic.HashSet<int> listOfIds)
	{
		if(String.IsNullOrEmpty( notification.Title))
		{
			notification.Title = "game_name";
		}
		if(listOfIds != null)
		{
			listOfIds.Add(notificationID);
		}
        
        notification.Title = LocalizationManager.Instance.Localize(notification.Title);
        notification.BodyMessage = LocalizationManager.Instance.Localize(notification.BodyMessage);

		if(HyperCubeSaveManager.Instance.GameSaveContainer.EnabledNotifications)
			NativeFeaturesManager.Instance.ScheduleLocalNotif(notificationID,notification);
	}
	
	private void CleanUpUnusedNotifications(System.Collections.Generic.HashSet<int> allNotifsIDosToRemove,System.Collections.Generic.HashSet<int> newNotifIdsList)
	{
        //Remove all ids that don't exist anymore
		if (allNotifsIDosToRemove != null) {
			if (newNotifIdsList != null) {
				foreach (int newID in newNotifIdsList) {
					if (allNotifsIDosToRemove.Contains (newID)) {
						allNotifsIDosToRemove.Remove (newID);
					}
				}
			}
			foreach (int oldID in allNotifsIDosToRemove) {
				AndroidNativeProxy.Instance.CancelScheduledLocalNotification (oldID);
			}
		}

		//Save new notif to reset
		LocalRegistryManager.GetLocalRegistry().NotificationsIdsCache = newNotifIdsList;	
		
		//Check that it saved the game notif list
		int hasGameNotif = 0;
		if(LocalRegistryManager.GetLocalRegistry().GameLocalNotifications != null)
		{
			hasGameNotif = LocalRegistryManager.GetLocalRegistry().GameLocalNotifications.Count;
		}
		Debug.Log("Has game notifs : " + hasGameNotif);
		
		LocalRegistryManager.SaveLocalRegistry();
		Debug.Log("Save game notifs");
	}
	
	private System.Collections.Generic.HashSet<int> GetNotificationsToReset()
	{
		System.Collections.Generic.HashSet<int> ids = LocalRegistryManager.GetLocalRegistry().NotificationsIdsCache;
        
		if(ids == null){
			ids = new System.Collections.Generic.HashSet<int>();
		}
        
		return ids;				
	}
	#region Achievements
	public void ReportAchievementSignal(string counter, int val = 1, bool absolute = false, bool allowLower=false)
	{	
		HyperCubeSaveManager.Instance.GameSaveContainer.AchievementsProgression.UpdateAchievement(counter, val, absolute,allowLower);
    }

    public void DisplayAchievements()
	{
		SocialPlatformsManager.Instance.VerifyUserConnectivity = true;
		SocialPlatformsManager.Instance.ShowAchievements();
	}
	
	#endregion
	
	public void DisableNotifications()
	{
		HyperCubeSaveManager.Instance.GameSaveContainer.EnabledNotifications = false;
				
		System.Collections.Generic.HashSet<int> ids = GetNotificationsToReset();
		
		foreach(int notifId in ids)
		{
			AndroidNativeProxy.Instance.CancelScheduledLocalNotification(notifId);
		}
		
		LocalRegistryManager.GetLocalRegistry().NotificationsIdsCache = new System.Collections.Generic.HashSet<int>();
		LocalRegistryManager.SaveLocalRegistry();
		HyperCubeSaveManager.Instance.SaveToDisk();
	}
	
	
	public void EnableLocalNotifications()
	{
		Debug.Log("Enabling local notifications");
		HyperCubeSaveManager.Instance.GameSaveContainer.EnabledNotifications = true;
		HyperCubeSaveManager.Instance.SaveToDisk();
		
		RegisterLocalNotifications();
	}
	
	public bool ShouldRequestForNotifications()
	{

		bool requestNotifs = false;

		if (UserSettings.Instance.CurrentSettings.RequestStatus == RequestNotificationsStatus.AnsweredNo)
		{
			DateTime lastChecked = UserSettings.Instance.CurrentSettings.LastTimeAskedForNotifs;
			requestNotifs = (DateTime.Now - lastChecked).TotalHours >= LocalRegistryManager.GetLocalRegistry ().Config.RequestNotifsDelayHours;
        }
		else {
			requestNotifs = true;
		}
			
		return requestNotifs;
	}
	
	public void DisplayRequestNotifications(CallbackInvoker.EventCallback requestCallback = null)
	{
		HyperCubeCanvas.Instance.DisplayRequestNotifications(requestCallback);
	}
	
	/// <summary>
	/// Sets the request for notifications status if local, 
	/// </summary>
	/// <param name="status">Status.</param>
	public void SetRequestForNotificationsStatus(RequestNotificationsStatus status)
	{
		UserSettings.Instance.CurrentSettings.LastTimeAskedForNotifs = DateTime.Now;
		UserSettings.Instance.CurrentSettings.RequestStatus = status;
		
		UserSettings.Instance.SaveSettings();		
	}
	#endregion
	
	#region LeaderBoardFeatures
	public void SubmitScoreToLeaderBoard(int score = 0, string leaderBoardId = "leaderboard"){
		if(!String.IsNullOrEmpty(leaderBoardId))
		{
			SocialPlatformsManager.Instance.SubmitScore(score, leaderBoardId);			
		}
	}
	
	public void ShowStoreLeaderBoard(string leaderboardId = "leaderboard")
	{
		SocialPlatformsManager.Instance.VerifyUserConnectivity = true;
		SocialPlatformsManager.Instance.ShowLeaderBoard(leaderboardId);
	}
	#endregion	
	
	#region Ad Display Features
	

	/// <summary>
	/// Display an ads banner at the top
	/// </summary>
	/// <param name="adSpace">Ad space id (defined in localregistry and on hyperCubeCanvas)</param>
	/// <param name="callback">Callback to receive whether the ad was display or not</param>
	/// <param name="displayAtBottom">Display the banner at the bottom</param>
	public void DisplayAdBanner(string adSpace, AdDisplayCallback callback,bool displayAtBottom=true)
	{
		Debug.Log("Request display of a banner for adSpace : " + adSpace);
		
		if(_currentBannerAdSpace != adSpace){
			
			if(adSpace == null)
			{
				callback(false);
				HideAdBanner();
				
				return;
			}
			
			//We need to know the state of this space
			LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();			
			bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);
			
			if(!spaceActive)
			{
				callback(false);
				HideAdBanner();
				
				return;
			}
			
			if(!_adBannerCurrentlyShown)
			{
				_currentBannerAdSpace = adSpace;
				_adBannerCurrentlyShown = true;
				
				AdsMediationManager.Instance.RequestBanner(adSpace, callback);
			
				registry.SetLastAdDisplay(adSpace);
				LocalRegistryManager.SaveLocalRegistry();
			}else
			{
				//Banner is already shown, let's just switch messages
				callback(true);
				_currentBannerAdSpace = adSpace;
			}
		}
		else
		{
			//Nothing to do, same ad pack
		}
	}

	/// <summary>
	/// Hide the ad banner
	/// </summary>
	public void HideAdBanner()
	{
		_currentBannerAdSpace = null;
		_adBannerCurrentlyShown = false;
		AdsMediationManager.Instance.HideBanner();
	}
	
	/// <summary>
	/// Displays an interstitial ad to be displayed between 2 actions
	/// When the interstitial is closed, the adClosedCallback will receive the boolean value to indicate wether the ad was displayed or not
	/// </summary>
	/// <returns><c>true</c>, if interstitial ad could be displayed, <c>false</c> otherwise.</returns>
	/// <param name="adSpace">The ad space where the interstitial will be displayed</param>
	/// <param name="adClosedCallback">Ad closed callback.</param>
	public bool DisplayInterstitialAd(string adSpace, AdDisplayCallback adClosedCallback)
	{
		Debug.Log("Request display of an interstitial for adSpace : " + adSpace);
		
	    _interstitialCB = adClosedCallback;
		_lastInterstitalAdSpaceRequested = adSpace;

		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);
		       
        if (spaceActive && AdsMediationManager.Instance.IsAnInterstitialAvailable())
        {            
			AdsMediationManager.Instance.DisplayInterstitial(adSpace,InterstitialCallback);		
            return true;
		}
        if(adClosedCallback != null)
		{
			adClosedCallback(false);
		}
        return false;
    }

	/// <summary>
	/// Callback received after an interstitial has been closed
	/// </summary>
	/// <param name="interstitialDisplayed">If set to <c>true</c> interstitial displayed.</param>
	private void InterstitialCallback(bool interstitialDisplayed)
	{
		if(interstitialDisplayed)
		{
			RecordInterstitialDisplay();
		}
		if(_interstitialCB != null)
		{
			_interstitialCB(interstitialDisplayed);
		}
		
		_interstitialCB = null;
	}

	/// <summary>
	/// Internal method to record a successful display of an interstitial
	/// </summary>
	private void RecordInterstitialDisplay()
	{
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();		
		
		registry.SetLastAdDisplay(_lastInterstitalAdSpaceRequested);
		registry.LastInterstitialAd = DateTime.Now;
		registry.LastInterstitialAdIdx = registry.LastPlayIdx;
		LocalRegistryManager.SaveLocalRegistry();
	}
	
	/// <summary>
	/// Is an ad trial to be displayed : this ad is optionnal and rewards the player for watching it
	/// </summary>
	/// <returns><c>true</c>, if AT ad is available, <c>false</c> if not.</returns>
	/// <param name="adSpace">The ad space where the trial will be displayed</param>
	public bool IsAdTrialAvailable(string adSpace)
	{
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);
		       
        if (!spaceActive)
        {
            return false;
        }

		return AdsMediationManager.Instance.IsATAdAvailable();
	}

	/// <summary>
	/// Displays the ad trial rewarding the player if he has seen it
	/// </summary>
	/// <returns><c>true</c>, if AT ad could be displayed, <c>false</c> otherwise.</returns>
	/// <param name="adSpace">he ad space where the trial will be displayed</param>	
	/// <param name="adClosedCallback">Ad closed callback.</param>
	public bool DisplayAdTrial(string adSpace, RewardedVideoCallback adClosedCallback)
	{
		Debug.Log("Request display of AdTrial Space : " + adSpace);		

		_rVideoClosedCB = adClosedCallback;
		_lastRVideoAdSpaceRequested = adSpace;
		
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);
		
        
        if ( spaceActive && AdsMediationManager.Instance.IsATAdAvailable())
        {
			AdsMediationManager.Instance.DisplayATAd(RewardedVideoCB);			
            return true;
		}
		
		if(adClosedCallback != null)
		{
			adClosedCallback(false,false);
		}
		
		return false;
	}

	/// <summary>
	/// Displays a rewarded video (The reward happens when the video is closed)
	/// </summary>
	/// <returns><c>true</c>, if rewarded video was displayed, <c>false</c> otherwise.</returns>
	/// <param name="adSpace">he ad space where the rewarded video will be displayed</param>	
	/// <param name="adClosedCallback">Ad closed callback.</param>
	public bool DisplayRewardedVideo(string adSpace, RewardedVideoCallback adClosedCallback)
	{
		Debug.Log("Request display of a rewarded video for adSpace : " + adSpace);

		_rVideoClosedCB = adClosedCallback;
		_lastRVideoAdSpaceRequested = adSpace;
		
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);
		        
        if (spaceActive && AdsMediationManager.Instance.IsRewardedVideAvailable())
        {
			AdsMediationManager.Instance.DisplayRewardedVideo(adSpace,RewardedVideoCB);			
            return true;
		}
		
		if(adClosedCallback != null)
		{
			adClosedCallback(false,false);
		}
		
		return false;
	}

	/// <summary>
	/// Internal callback for rewarded videos and ad trials, we record the display then call the sender callback
	/// </summary>
	/// <param name="adDisplayed">If set to <c>true</c> ad displayed.</param>
	/// <param name="rewardValidated">If set to <c>true</c> reward validated.</param>
	private void RewardedVideoCB(bool adDisplayed, bool rewardValidated)//rewardValidated = hasSeenFullVideo
	{
		if(adDisplayed)
		{
			RecordRewardedDisplay();
		}
		if(_rVideoClosedCB != null)
		{
			_rVideoClosedCB(adDisplayed,rewardValidated);
		}
	}

	/// <summary>
	/// Internal record of a rewarded video or ad trial display
	/// </summary>
	private void RecordRewardedDisplay()
	{
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
							  
		registry.SetLastAdDisplay(_lastRVideoAdSpaceRequested);

		registry.LastRewardedAd = DateTime.Now;
		registry.LastRewardedAdIdx = registry.LastPlayIdx;
		LocalRegistryManager.SaveLocalRegistry();
	}
	
	/// <summary>
	/// Gets a value indicating whether a rewarded video is available for this add space
	/// </summary>
	/// <returns><c>true</c> if is rewarded video availible the specified adSpace; otherwise, <c>false</c>.</returns>
	/// <param name="adSpace">The ad space</param>
	public bool IsRewardedVideoAvailible(string adSpace)
	{
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		bool spaceActive = registry.Config.IsAdSpaceActive(adSpace);

        if (!spaceActive)
        {
            return false;
        }

		return AdsMediationManager.Instance.IsRewardedVideAvailable();			        
	}

	/// <summary>
	/// Displays a cross promo interstitial : When the ad is closed the boolean is returned to know whether it was displayed or not
	/// </summary>
	/// <returns><c>true</c>, can be displayed.</returns>
	/// <param name="adClosedCallback">Ad closed callback.</param>
	public bool DisplayCrossPromoInterstitial(AdDisplayCallback adClosedCallback)
	{		
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		string adSpace = registry.Config.CrossPromoAdStrategy;
		
		bool crossPromoActive = string.IsNullOrEmpty(adSpace) || registry.Config.IsAdSpaceActive(adSpace);
		
		crossPromoActive = crossPromoActive && HyperCubeCanvas.Instance.IsCrossPromoAvailible;
		
		if(crossPromoActive)		
		{
			HyperCubeCanvas.Instance.DisplayCrossPromo(adClosedCallback);		

			registry.SetLastAdDisplay(adSpace);
			LocalRegistryManager.SaveLocalRegistry();
			
			return true;
		}
				
		if(adClosedCallback != null)
		{
			adClosedCallback(false);
		}
		
		return false;
	}
	
	#endregion
	
	#region RatingPopup
	public bool RatingRequired()
    {
	   	LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
        bool canShow = !string.IsNullOrEmpty(registry.Config.RatingUrl) && (registry.LastPlayedVersion != registry.LastRatedVersion);
		
		canShow = canShow && ((DateTime.Now - registry.VersionInstallDate).TotalHours >= registry.Config.RatingDelayHours);

        return canShow;
    }
	
	/// <summary>
	/// Displays the rating pop up
	/// </summary>
	/// <returns><c>true</c>, if RatingPopup was displayed, <c>false</c> otherwise.</returns>
	/// <param name="adClosedCallback">Ad closed callback.</param>
	public bool DisplayRatingPopup(RewardedVideoCallback adClosedCallback , bool forceDisplay = false)
	{
        bool ratingRequired = RatingRequired();
		
		ratingRequired |= forceDisplay;
		
		if(ratingRequired)
		{
			HyperCubeCanvas.Instance.DisplayRatingPopup(adClosedCallback);
			return true;			
		}
						
		if(adClosedCallback != null)
		{
			adClosedCallback(false,false);
		}
		return false;		
	}
	#endregion
	
	#region Support
	
	/// <summary>
	/// Open the support pages in the browser
	/// All of the request params are generated here
	/// </summary>
	/// <param name="isFeedBack">If set to <c>true</c> then the feedback page is requested</param>
	public void OpenSupportURL(bool isFeedBack = false)
	{
		LocalRegistry localRegistry = LocalRegistryManager.GetLocalRegistry();
		
		string userId = localRegistry.Account.UserId.ToString();
		
		
		string extraData = string.Empty;
		string p = HypercubeUtils.GetCurrentPlateform();
		string g = HyperCubeSettings.Instance.GameId;
		string l = LocalizationManager.Instance.LanguageCodeSuffix;
			                 
		string h = HypercubeUtils.HashData(userId + extraData);
		        
		string targetURl = "http://support.example/?";
				  		
		string query = "p=" + WWW.EscapeURL(p) + 
			            "&u=" + WWW.EscapeURL(userId) + 
			            "&g=" + WWW.EscapeURL(g) +
			            "&e=" + WWW.EscapeURL(extraData) +			            
						"&h=" + WWW.EscapeURL(h) +
						"&l=" + WWW.EscapeURL(l) + 
						"&cb=" + UnityEngine.Random.Range(0,100000) +
						"&feedback=" + isFeedBack.ToString().ToLower()
						;
	
		Application.OpenURL(
			targetURl +
			            query
			            );
	}
	#endregion
	
	#region HyperCube Pack and InAppFeatures
	public bool IsInAppStoreAvailable()
	{	
			return InAppManager.Instance.IsInAppAvailable;
	}

    public void PurchaseOffer(Offer offer, OfferCompleteDelegate callback)
    {
        InAppManager.Instance.PurchaseOffer(offer, callback);
    }

    public bool HasPurchaseNonConsumableOffer(Offer offer)
    {
        return InAppManager.Instance.HasPurchaseNonConsumableOffer(offer);
    }

    
    public void RestoreNonConsumableOffers(OfferRestoreDelegate callback)
    {
        this._restoreCB = callback;
        countOfRestored = 0;
        HyperCubeCanvas.Instance.EnableBlackScreen(null);

        //ANDROID
        if (Application.platform == RuntimePlatform.Android)
        {
            //BILLING
            InAppManager.Instance.RestoreNonConsumable(RestoreComplete);
        }
        //IPHONE
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            UnityInAppProxy.Instance.TryRestorePurchasesForIOS(RestoreComplete);
        }
    }

    
    private void RestoreComplete(object param)
    {
        
        Offer restoredOffer = param as Offer;
        if (restoredOffer != null)
        {
            if (_restoreCB != null)
            {
                countOfRestored++;
                _restoreCB(restoredOffer);
            }
            else
            {
                Debug.LogError("Hypercube didn't find a callback to restore an offer");
            }
        }
        else
        {
			// IAP Finish
            HyperCubeCanvas.Instance.DisableBlackScreen();
            if (countOfRestored > 0)
            {
                HyperCubeCanvas.Instance.ShowMessagePopup("restore_x_purchase", OnRestoreEnd, "ok_button", enableBlackScreen: false, skipShowDelay: true);
            }
            else if (param == null)
            {
                HyperCubeCanvas.Instance.ShowMessagePopup("restore_nopurchase", OnRestoreEnd, "ok_button", enableBlackScreen: false, skipShowDelay: true);
            }
        }
    }

    private void OnRestoreEnd(object param)
    {
        if (_restoreCB != null)
        {
            _restoreCB(null);
        }
    }
	#endregion

	#region Flux-Engine callbacks
	/// <summary>
	/// Hypercube callback when a play is achieved : this is used for ad strategy to know how many plays it has to wait before displaying an ad
	/// </summary>
	public void PlayComplete()
	{
		Debug.Log("Play complete");
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		
		registry.LastPlayIdx++;
		registry.LastPlayIdxInSession++;
		
		LocalRegistryManager.SaveLocalRegistry();
	}
	#endregion
	#region unity callback
	void OnApplicationFocus(bool hasFocus){
		SocialPlatformsManager.Instance.OnApplicationFocus(hasFocus);		
	}	

	void OnApplicationPause(bool isPaused){
		
		SocialPlatformsManager.Instance.OnApplicationPause(isPaused);		
	}
	#endregion
	
	#region Callback delegates
    public delegate void AdDisplayCallback(bool adDisplayed);
    public delegate void AdWarmupCallback(bool ready);
    public delegate void OfferCompleteDelegate(bool purchased, Offer offerPurchased);
    public delegate void OfferRestoreDelegate(Offer offerToRestore);
	public delegate void RewardedVideoCallback(bool adDisplayed, bool rewardValidated);
	#endregion
}
