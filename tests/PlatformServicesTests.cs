/*
 * Checks the started platform facade: module start-up and session counting, rewarded,
 * interstitial, banner and trial ads, the rating popup, local notifications and their request
 * popup, the store with and without a purchase, cross promotion, sign-in before overlays, cloud
 * save and the support address. Most tests call StartPlatform, then drive popups with
 * EngineHost.Click or the Escape key and wait on asynchronous callbacks with RunUntil. Outcomes
 * are read from the local registry, the save, the log and the test doubles for the phone, ad
 * agent, cloud service and backend server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Adtrial;
using Billing;
using CloudOnce;
using Facebook.Unity;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using Newtonsoft.Json.Linq;
using Supersonic;
using UnityEngine;
using UnityEngine.Android;
using Xunit;

public class PlatformServicesTests : EngineTest
{
	/// <summary>
	/// Fetched on each use, so after EngineHost.Reset it returns the registry of the new run.
	/// </summary>
	static LocalRegistry Registry { get { return LocalRegistryManager.GetLocalRegistry(); } }

	[Fact]
	public void InitPlatformStartsEveryModuleAndCountsSessions()
	{
		// A last start a day ago, three play days and an older version make this start a new day
		// and a new version.
		Registry.LastGameStart = DateTime.Now.AddDays(-1);
		Registry.PlayDayCount = 3;
		Registry.LastPlayedVersion = "A0.9";
		LocalRegistryManager.SaveLocalRegistry();

		Backend.BackendServer server = Server;
		SceneBuilder.BuildPlatform();
		int calls = 0;
		string userAtCompletion = null;
		// The callback records how often it runs and the account user id at that moment.
		HyperCubePlatform.Instance.InitPlatform(p => { calls++; userAtCompletion = Registry.Account.UserId; });
		// Runs until the backend holds a save, then one more second.
		RunUntil(() => server.Saves.Count > 0);
		EngineHost.Run(1f);

		// Completion waits for all three modules, the backend's login included.
		Assert.Equal(1, calls);
		Assert.Equal("user1", userAtCompletion);
		Assert.True(Agent.isRewardedVideoAvailable());
		Assert.True(Cloud.IsSignedIn);
		Assert.True(FB.IsInitialized);
		Assert.True(GameAnalytics.Initialized);
		Assert.NotNull(AchievementsManager.Instance.GetAchievementByID("coins_50"));
		Assert.Equal("OK", LocalizationManager.Instance.Localize("ok_button"));
		Assert.Equal("user1", Registry.Account.UserId);
		// Starting the platform schedules two notifications.
		Assert.Equal(2, AndroidPhone.Scheduled.Count);
		Assert.Equal(1, Registry.SessionCountTotal);
		// Yesterday's last start makes today a new play day: 3 becomes 4, and the day's session
		// count starts at 1.
		Assert.Equal(4, Registry.PlayDayCount);
		Assert.Equal(1, Registry.SessionCountThisDay);
		// A new version sets the install date to now.
		Assert.Equal("A1.0.0", Registry.LastPlayedVersion);
		DateTime installed = Registry.VersionInstallDate;
		Assert.True((DateTime.Now - installed).TotalMinutes < 1);

		// A second call calls back at once; a restart the same day is one more session of the day.
		HyperCubePlatform.Instance.InitPlatform(p => calls++);
		Assert.Equal(2, calls);
		EngineHost.Reset(DataPath);
		StartPlatform();
		// The same day, the total and the day's sessions both go to 2, while the day count and
		// install date stay.
		Assert.Equal(2, Registry.SessionCountTotal);
		Assert.Equal(2, Registry.SessionCountThisDay);
		Assert.Equal(4, Registry.PlayDayCount);
		Assert.Equal(installed, Registry.VersionInstallDate);
	}

	[Fact]
	public void RewardedVideoRewardsOnlyWhenWatchedToTheEnd()
	{
		StartPlatform();
		bool? displayed = null, rewarded = null;
		HyperCubePlatform.RewardedVideoCallback cb = (d, r) => { displayed = d; rewarded = r; };

		// A full watch reports displayed and rewarded and stamps today as the last rewarded ad.
		Assert.True(HyperCubePlatform.Instance.DisplayRewardedVideo("rewarded_continue", cb));
		RunUntil(() => displayed.HasValue);
		Assert.True(displayed.Value && rewarded.Value);
		Assert.Equal(DateTime.Now.Date, Registry.LastRewardedAd.Date);
		EngineHost.Run(0.5f);
		// Half a second later the listener volume is back at 1.
		Assert.Equal(1f, AudioListener.volume);

		displayed = null;
		// A video closed early is displayed but not rewarded.
		Agent.NextVideoClosedEarly = true;
		HyperCubePlatform.Instance.DisplayRewardedVideo("rewarded_continue", cb);
		RunUntil(() => displayed.HasValue);
		Assert.True(displayed.Value);
		Assert.False(rewarded.Value);

		Agent.LastShown = null;
		// An unknown space is refused, and the callback still runs with both values false.
		Assert.False(HyperCubePlatform.Instance.DisplayRewardedVideo("no_such_space", cb));
		Assert.False(displayed.Value || rewarded.Value);
		// Without a video the call returns false, calls back with displayed false, and shows
		// nothing.
		Agent.HasVideo = false;
		displayed = true;
		Assert.False(HyperCubePlatform.Instance.DisplayRewardedVideo("rewarded_continue", cb));
		Assert.False(displayed.Value);
		Assert.Null(Agent.LastShown);
	}

	[Fact]
	public void InterstitialBannerAndAdTrial()
	{
		StartPlatform();
		bool? shown = null;
		// A shown interstitial is recorded by the agent; asking again at once is refused, with
		// false passed to the callback.
		Assert.True(HyperCubePlatform.Instance.DisplayInterstitialAd("interstitial_gameover", d => shown = d));
		RunUntil(() => shown.HasValue);
		Assert.True(shown.Value);
		Assert.Equal("interstitial interstitial_gameover", Agent.LastShown);
		Assert.False(HyperCubePlatform.Instance.DisplayInterstitialAd("interstitial_gameover", d => shown = d));
		Assert.False(shown.Value);

		shown = null;
		// An unknown banner id fails to show; a valid one shows, and HideAdBanner clears it.
		HyperCubeSettings.Instance.AndroidAdmobBannerID = "unknown";
		HyperCubePlatform.Instance.DisplayAdBanner("banner_menu", d => shown = d);
		RunUntil(() => shown.HasValue);
		Assert.False(shown.Value);
		HyperCubePlatform.Instance.HideAdBanner();
		HyperCubeSettings.Instance.AndroidAdmobBannerID = "ca-app-pub-1/2";
		shown = null;
		HyperCubePlatform.Instance.DisplayAdBanner("banner_menu", d => shown = d);
		RunUntil(() => shown.HasValue);
		Assert.True(shown.Value);
		Assert.Equal("ca-app-pub-1/2", BannerView.Shown.AdUnitId);
		HyperCubePlatform.Instance.HideAdBanner();
		Assert.Null(BannerView.Shown);

		// The trial is an AdTrial ad: it shows with no video available.
		Agent.HasVideo = false;
		bool? rewarded = null;
		Assert.True(HyperCubePlatform.Instance.DisplayAdTrial("adtrial_bonus", (d, r) => rewarded = r));
		RunUntil(() => rewarded.HasValue);
		Assert.True(rewarded.Value);
	}

	[Fact]
	public void RatingPopupRatesOrCloses()
	{
		StartPlatform();
		bool? displayed = null, rated = null;
		HyperCubePlatform.RewardedVideoCallback cb = (d, r) => { displayed = d; rated = r; };

		// Rating is required until the player rates: the rate button opens the store page and
		// reports displayed and rated, and later displays are refused unless forced with true.
		Assert.True(HyperCubePlatform.Instance.RatingRequired());
		Assert.True(HyperCubePlatform.Instance.DisplayRatingPopup(cb));
		Assert.True(EngineHost.Click("RateButton"));
		Assert.True(displayed.Value && rated.Value);
		Assert.Contains("Application.OpenURL: https://store.example/apps/runner", Log.ToString());
		Assert.False(HyperCubePlatform.Instance.RatingRequired());
		Assert.False(HyperCubePlatform.Instance.DisplayRatingPopup(cb));
		Assert.False(GameObject.Find("RatingPopup"));

		Assert.True(HyperCubePlatform.Instance.DisplayRatingPopup(cb, true));
		// Closing, by button or Escape, reports displayed but not rated and removes the popup.
		Assert.True(EngineHost.Click("RatingCloseButton"));
		Assert.True(displayed.Value);
		Assert.False(rated.Value);
		rated = null;
		HyperCubePlatform.Instance.DisplayRatingPopup(cb, true);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step(0.02f);
		Assert.False(rated.Value);
		Assert.False(GameObject.Find("RatingPopup"));
	}

	[Fact]
	public void NotificationsAreAddedRemovedAndFollowTheSwitch()
	{
		StartPlatform();
		HyperCubeSettings.Instance.EnableVibrationForNotifications = true;
		HyperCubeSettings.Instance.EnableSoundForNotifications = false;
		// An empty id is ignored: no notification list is created.
		HyperCubePlatform.Instance.AddNotification("", DateTime.Now.AddDays(2), "notif_come_back");
		Assert.Null(Registry.GameLocalNotifications);
		HyperCubePlatform.Instance.AddNotification("bonus", DateTime.Now.AddDays(2).AddHours(1), "notif_come_back");
		// The new one joins the two scheduled at start, with its localized message and the
		// vibration and sound settings.
		Assert.Equal(3, AndroidPhone.Scheduled.Count);
		AndroidPhone.Notification bonus = AndroidPhone.Scheduled[1002];
		Assert.Equal("The boulder is still rolling. Come back and run!", bonus.Message);
		Assert.True(bonus.Vibration);
		Assert.False(bonus.Sound);

		// A past notification is dropped when they are registered again.
		Registry.GameLocalNotifications.Add(new LocalNotificationModel { Id = "old", CreationDate = DateTime.Now.AddDays(-2) });
		HyperCubePlatform.Instance.RegisterLocalNotifications();
		// Only bonus remains after the old one is dropped, and RemoveNotif then empties the list.
		Assert.Equal(new[] { "bonus" }, Registry.GameLocalNotifications.Select(n => n.Id));
		HyperCubePlatform.Instance.RemoveNotif("bonus");
		Assert.Empty(Registry.GameLocalNotifications);

		// Disabling clears the schedule and keeps later registration from scheduling; enabling
		// brings back the two.
		HyperCubePlatform.Instance.DisableNotifications();
		Assert.Empty(AndroidPhone.Scheduled);
		HyperCubePlatform.Instance.RegisterLocalNotifications();
		Assert.Empty(AndroidPhone.Scheduled);
		HyperCubePlatform.Instance.EnableLocalNotifications();
		Assert.Equal(2, AndroidPhone.Scheduled.Count);
	}

	[Fact]
	public void NotificationRequestPopupKeepsTheAnswer()
	{
		StartPlatform();
		object answer = null;
		HyperCubeSaveManager.Instance.GameSaveContainer.EnabledNotifications = false;
		// Yes enables notifications and stores AnsweredYes.
		HyperCubePlatform.Instance.DisplayRequestNotifications(a => answer = a);
		Assert.True(EngineHost.Click("NotifsYesButton"));
		Assert.Equal(true, answer);
		Assert.Equal(RequestNotificationsStatus.AnsweredYes, UserSettings.Instance.CurrentSettings.RequestStatus);
		Assert.True(HyperCubeSaveManager.Instance.GameSaveContainer.EnabledNotifications);

		HyperCubePlatform.Instance.DisplayRequestNotifications(a => answer = a);
		// Escape counts as No.
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step(0.02f);
		Assert.Equal(false, answer);
		Assert.Equal(RequestNotificationsStatus.AnsweredNo, UserSettings.Instance.CurrentSettings.RequestStatus);
		// No new request right after an answer, but one is due once the last ask is 49 hours old.
		Assert.False(HyperCubePlatform.Instance.ShouldRequestForNotifications());
		UserSettings.Instance.CurrentSettings.LastTimeAskedForNotifs = DateTime.Now.AddHours(-49);
		Assert.True(HyperCubePlatform.Instance.ShouldRequestForNotifications());
	}

	[Fact]
	public void UnpaidStoreRestoresNothingAndRefusesPurchases()
	{
		StartPlatform();
		bool called = false;
		Offer restored = new Offer();
		// Restore shows a message and calls back only when its button is clicked, with null when
		// nothing is owned.
		HyperCubePlatform.Instance.RestoreNonConsumableOffers(o => { called = true; restored = o; });
		Assert.Equal("No purchase to restore.", GameObject.Find("MessageText").GetComponent<UnityEngine.UI.Text>().text);
		Assert.False(called);
		Assert.True(EngineHost.Click("MessageButton"));
		Assert.True(called);
		Assert.Null(restored);

		Offer noAds = Registry.Config.Offers[0];
		bool? purchased = null;
		// The purchase fails and leaves the offer unowned.
		HyperCubePlatform.Instance.PurchaseOffer(noAds, (p, o) => purchased = p);
		RunUntil(() => purchased.HasValue);
		Assert.False(purchased.Value);
		Assert.False(HyperCubePlatform.Instance.HasPurchaseNonConsumableOffer(noAds));

		// Paid: only this test marks the product owned, in the store's own set; then it is restored.
		var owned = (HashSet<string>)typeof(BillingClient).GetField("_owned", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		owned.Add(noAds.ProductId);
		Assert.True(HyperCubePlatform.Instance.HasPurchaseNonConsumableOffer(noAds));
		var restoredOffers = new List<Offer>();
		// Restore now calls back with each owned offer and then null: here noAds, then null.
		HyperCubePlatform.Instance.RestoreNonConsumableOffers(o => restoredOffers.Add(o));
		Assert.True(EngineHost.Click("MessageButton"));
		Assert.Equal(new[] { noAds, null }, restoredOffers);
	}

	[Fact]
	public void CrossPromoShowsOnceItsPlaysHavePassed()
	{
		StartPlatform();
		bool? shown = null;
		// The cross promo opens the other game's store page and reports true.
		Assert.True(HyperCubePlatform.Instance.DisplayCrossPromoInterstitial(s => shown = s));
		Assert.True(EngineHost.Click("CrossPromoOpenButton"));
		Assert.True(shown.Value);
		Assert.Contains("Application.OpenURL: https://store.example/apps/other-game", Log.ToString());

		// Refused, with false, right after; two more plays make it available again.
		Assert.False(HyperCubePlatform.Instance.DisplayCrossPromoInterstitial(s => shown = s));
		Assert.False(shown.Value);
		Assert.False(GameObject.Find("CrossPromoPopup"));
		Registry.LastPlayIdx += 2;
		Assert.True(HyperCubePlatform.Instance.DisplayCrossPromoInterstitial(s => shown = s));
		Assert.True(GameObject.Find("CrossPromoPopup"));
	}

	[Fact]
	public void OverlaysSignInFirstWhenSignedOut()
	{
		// Without auto sign-in the platform starts signed out; the achievements overlay signs in
		// first, then shows.
		HyperCubeSettings.Instance.DisableGPGSAutoSignIn = true;
		StartPlatform();
		Assert.False(Cloud.IsSignedIn);
		HyperCubePlatform.Instance.DisplayAchievements();
		EngineHost.Step(0.02f);
		Assert.True(Cloud.IsSignedIn);
		Assert.Contains("[CloudOnce] achievements overlay: 0 reported", Log.ToString());
		HyperCubePlatform.Instance.ShowStoreLeaderBoard();
		Assert.Contains("[CloudOnce] leaderboard leaderboard: best 0", Log.ToString());
	}

	[Fact]
	public void CloudSaveReachesTheServerAndTakesANewerOne()
	{
		StartPlatform();
		// Starting the platform uploads the save, stamped the same as the local one.
		JObject kept = Server.Saves["user1"];
		Assert.Equal((long)HyperCubeSaveManager.Instance.GameSaveContainer.Stamp, (long)kept["stamp"]);

		JObject newer = (JObject)kept.DeepClone();
		newer["stamp"] = 100;
		newer["currencyAmount"] = 500;
		Server.Saves["user1"] = newer;
		// A forced save finds a newer server copy, stamp 100, and takes it, currency 500.
		HyperCubePlatform.Instance.SaveGame(true);
		RunUntil(() => (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount == 500);
		Assert.Equal(100L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.Stamp);

		// A save from the server before the local one was ever read: the local one is loaded, then updated.
		EngineHost.Reset(DataPath);
		// The update is written though the local save was not loaded first, and it survives the
		// restart.
		HyperCubeSaveManager.Instance.UpdateGameSave(new HyperCubeGameSaveContainer { CurrencyAmount = 700, Stamp = 101 });
		EngineHost.Reset(DataPath);
		Assert.Equal(700L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
		Assert.Equal(101L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.Stamp);
	}

	[Fact]
	public void SupportAddressCarriesUserGameLanguageAndHash()
	{
		StartPlatform();
		HyperCubePlatform.Instance.OpenSupportURL();
		// The logged support address carries the user, the game, the language and a hash of the
		// user id.
		string hash = HypercubeUtils.HashData("user1");
		Assert.Contains("http://support.example/?p=android&u=user1&g=Runner&e=&h=" + hash + "&l=" + LocalizationManager.Instance.LanguageCodeSuffix + "&cb=", Log.ToString());
	}
}
