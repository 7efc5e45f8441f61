/*
 * Checks the platform services apart from the game: the save file and its backup, achievement
 * progress and its reporting to the cloud service, localization, ad space timing, notification
 * scheduling, the device id, language codes, sharing and Android permissions. Platform builds the
 * object these services run through, and EngineHost.Reset restarts the engine on the same data
 * folder so a test can check what survives a restart. Tests that change CultureInfo.CurrentCulture
 * put the previous one back in a finally block so later tests see it unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using CloudOnce;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Android;
using Xunit;

public class PlatformCoreTests : EngineTest
{
	/// <summary>The platform object with the components these jobs run through, set up then activated.</summary>
	static GameObject Platform()
	{
		// The object stays inactive while its three components are added, so Unity runs their
		// Awake only on SetActive(true), once all of them are present.
		var go = new GameObject("HyperCuberGO");
		go.SetActive(false);
		go.AddComponent<CallbackInvoker>();
		go.AddComponent<AchievementsManager>();
		go.AddComponent<AndroidNativeProxy>();
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Files the save and device code keep under the test data folder.
	/// </summary>
	string SavePath(string name) { return Path.Combine(DataPath, name); }

	[Fact]
	public void SaveSurvivesRestartAndFallsBackToItsBackup()
	{
		// Two saves, 42 then 43: the second leaves 43 in the main file and the earlier 42 in the
		// backup.
		HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount = 42;
		HyperCubeSaveManager.Instance.SaveToDisk();
		HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount = 43;
		HyperCubeSaveManager.Instance.SaveToDisk();

		EngineHost.Reset(DataPath);
		Assert.Equal(43L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
		// A fresh save has only background 0 unlocked.
		Assert.Equal(new[] { 0 }, HyperCubeSaveManager.Instance.GameSaveContainer.GameSave.UnlockedBGs);

		// Main save missing: the backup (the save before the last) comes back, and is copied in place.
		File.Delete(SavePath("GameSave.wtf"));
		EngineHost.Reset(DataPath);
		Assert.Equal(42L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
		Assert.Contains(GameAnalytics.RecordedEvents, e => e.Contains("SaveRestoredFromBackup : Save File missing"));
		Assert.True(File.Exists(SavePath("GameSave.wtf")));

		// A main file that is not valid JSON also falls back to the backup, logged as corrupt.
		File.WriteAllText(SavePath("GameSave.wtf"), "{ not json");
		EngineHost.Reset(DataPath);
		Assert.Equal(42L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
		Assert.Contains(GameAnalytics.RecordedEvents, e => e.Contains("Save File corrupt"));

		// With both files gone the game starts from defaults, currency 0 and character Indy, and
		// writes a new main file.
		File.Delete(SavePath("GameSave.wtf"));
		File.Delete(SavePath("GameSave_old.wtf"));
		EngineHost.Reset(DataPath);
		Assert.Equal(0L, (long)HyperCubeSaveManager.Instance.GameSaveContainer.CurrencyAmount);
		Assert.Equal("Indy", HyperCubeSaveManager.Instance.GameSaveContainer.GameSave.SelectedCharacter);
		Assert.True(File.Exists(SavePath("GameSave.wtf")));
	}

	[Fact]
	public void AchievementsLoadCompleteAndAreTakenBack()
	{
		Platform();
		bool loaded = false;
		// The definitions load asynchronously: the callback runs only after an engine step.
		AchievementsManager.Instance.LoadAchievementsDefinition(p => loaded = true);
		Assert.False(loaded);
		EngineHost.Step(0.02f);
		Assert.True(loaded);
		Achievement coins = AchievementsManager.Instance.GetAchievementByID("coins_50");
		Assert.Equal("pickCoin", coins.Signal);

		// Signing in lets completions reach the cloud achievement progress.
		Cloud.SignIn(ok => { });
		EngineHost.Step(0.02f);
		var progression = HyperCubeSaveManager.Instance.GameSaveContainer.AchievementsProgression;
		progression.UpdateAchievement("pickCoin", 30);
		Assert.False(progression.IsAchievementCompleted("coins_50"));
		// 30 plus 20 reaches the 50 that completes coins_50, reported as 100 under its cloud id.
		progression.UpdateAchievement("pickCoin", 20);
		Assert.True(progression.IsAchievementCompleted("coins_50"));
		Assert.Equal(100, Cloud.AchievementProgress["ach_coins_50"]);
		Cloud.AchievementProgress.Clear();
		// Once completed, more progress raises the counter to 51 but sends nothing more.
		progression.UpdateAchievement("pickCoin", 1);
		Assert.Empty(Cloud.AchievementProgress);
		Assert.Equal(51, progression.GetValueOfAchievementCounter("pickCoin"));

		// An absolute value only goes down with allowLower, which takes a completed one back.
		progression.UpdateAchievement("unlockedBGs", 4, true);
		progression.UpdateAchievement("unlockedBGs", 2, true);
		Assert.Equal(4, progression.GetValueOfAchievementCounter("unlockedBGs"));
		// With allowLower the counter drops to 2, all_backgrounds is no longer complete and 0 is
		// sent for it.
		progression.UpdateAchievement("unlockedBGs", 2, true, true);
		Assert.False(progression.IsAchievementCompleted("all_backgrounds"));
		Assert.Equal(0, Cloud.AchievementProgress["ach_all_backgrounds"]);

		Cloud.AchievementProgress.Clear();
		// The refresh sends only completed achievements, here coins_50 alone.
		progression.RefreshAchievementsComplitionOnSocialPlatforms();
		Assert.Equal(100, Cloud.AchievementProgress["ach_coins_50"]);
		Assert.Single(Cloud.AchievementProgress);
	}

	[Fact]
	public void CompletedAchievementsAreSentAgainAtStart()
	{
		StartPlatform();
		// A count of 50 completes coins_50, and the platform saves it.
		HyperCubeSaveManager.Instance.GameSaveContainer.AchievementsProgression.UpdateAchievement("pickCoin", 50);
		HyperCubePlatform.Instance.SaveGame();

		EngineHost.Reset(DataPath);
		StartPlatform();
		// After the restart, starting the platform sends the completed achievement again.
		Assert.Equal(100, Cloud.AchievementProgress["ach_coins_50"]);
	}

	[Fact]
	public void LocalizationFollowsDeviceThenChoice()
	{
		Platform();
		CultureInfo before = CultureInfo.CurrentCulture;
		try
		{
			// The device culture fr-FR gives the fr suffix; a key with no entry comes back as
			// itself.
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			bool called = false;
			LocalizationManager.Instance.LoadLocalization(p => called = true);
			Assert.True(called);
			Assert.Equal("fr", LocalizationManager.Instance.LanguageCodeSuffix);
			Assert.Equal("Aucun achat à restaurer.", LocalizationManager.Instance.Localize("restore_nopurchase"));
			Assert.Equal("no_such_key", LocalizationManager.Instance.Localize("no_such_key"));

			// An explicit choice of en outlasts the restart and wins over the device culture.
			LocalizationManager.Instance.LoadLocalization("en");
			EngineHost.Reset(DataPath);
			Platform();
			LocalizationManager.Instance.LoadLocalization(p => { });
			Assert.Equal("en", LocalizationManager.Instance.LanguageCodeSuffix);

			// An unknown code leaves the language unchanged.
			LocalizationManager.Instance.LoadLocalization("xx");
			Assert.Equal("en", LocalizationManager.Instance.LanguageCodeSuffix);
			Assert.Equal("OK", LocalizationManager.Instance.Localize("ok_button"));
		}
		finally
		{
			CultureInfo.CurrentCulture = before;
		}
	}

	[Fact]
	public void AdSpaceComesBackAfterItsPlays()
	{
		// The game over space is active until displayed; LastPlayIdx then counts the plays since:
		// two plays keep it off, the third brings it back. An unknown space name reports inactive.
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		Assert.True(registry.Config.IsAdSpaceActive("interstitial_gameover"));
		Assert.False(registry.Config.IsAdSpaceActive("no_such_space"));
		registry.SetLastAdDisplay("interstitial_gameover");
		registry.LastPlayIdx += 2;
		Assert.False(registry.Config.IsAdSpaceActive("interstitial_gameover"));
		registry.LastPlayIdx++;
		Assert.True(registry.Config.IsAdSpaceActive("interstitial_gameover"));
	}

	[Fact]
	public void NotificationIsScheduledAtItsDueDate()
	{
		StartPlatform();
		DateTime due = DateTime.Now.AddDays(2);
		HyperCubePlatform.Instance.AddNotification("later", due, "notif_come_back");
		// The scheduled delay, in seconds, must fall within the 61 seconds before the time left to
		// the due date.
		Assert.InRange(AndroidPhone.Scheduled[1002].Delay, (due - DateTime.Now).TotalSeconds - 61, (due - DateTime.Now).TotalSeconds);
	}

	[Fact]
	public void DeviceIdComesFromThePhoneAndStays()
	{
		Platform();
		// With an ANDROID_ID on the phone, the id equals the one kept in the android_id file.
		string androidId = NativeFeaturesManager.Instance.GetDeviceUID();
		Assert.Equal(File.ReadAllText(SavePath("android_id")), androidId);

		// No ANDROID_ID nor MAC address: a random id, the same after a restart.
		EngineHost.Reset(DataPath);
		Platform();
		// Both id sources are switched off after each restart, before the id is asked for.
		AndroidPhone.HasAndroidId = AndroidPhone.HasMacAddress = false;
		string randomId = NativeFeaturesManager.Instance.GetDeviceUID();
		// The fallback id is 32 lowercase hex characters and must be the same after a restart.
		Assert.Matches("^[0-9a-f]{32}$", randomId);
		EngineHost.Reset(DataPath);
		Platform();
		AndroidPhone.HasAndroidId = AndroidPhone.HasMacAddress = false;
		Assert.Equal(randomId, NativeFeaturesManager.Instance.GetDeviceUID());
	}

	[Fact]
	public void LanguageCodeKeepsEnglishOfIndiaAndMendsLegacyIndonesian()
	{
		Platform();
		CultureInfo before = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("en-IN");
			// English of India still maps to en.
			Assert.Equal("en", NativeFeaturesManager.Instance.GetDeviceLanguageCode());
			CultureInfo.CurrentCulture = new CultureInfo("id-ID");
			// The Android proxy reports Indonesian with the legacy in code, and the manager turns
			// it into id.
			Assert.Equal("in_ID", AndroidNativeProxy.Instance.GetLanguageCode());
			Assert.Equal("id", NativeFeaturesManager.Instance.GetDeviceLanguageCode());
		}
		finally
		{
			CultureInfo.CurrentCulture = before;
		}
	}

	[Fact]
	public void ShareSendsTextAndImages()
	{
		Platform();
		// Three shares: text only, a camera capture of 8 by 4, and one with neither camera nor
		// texture.
		NativeFeaturesManager.Instance.SocialShare("Share", "my score", "GameX");
		var cam = new GameObject("Cam").AddComponent<Camera>();
		NativeFeaturesManager.Instance.SocialShare("Share", cam, 8, 4, "GameX");
		NativeFeaturesManager.Instance.SocialShare("Share", null, (Texture2D)null, "GameX");

		// Only the first two reach the phone, and the game id is lowercased.
		Assert.Equal(2, AndroidPhone.Shared.Count);
		Assert.Equal("my score", AndroidPhone.Shared[0].Text);
		Assert.Null(AndroidPhone.Shared[0].Image);
		Assert.Equal("gamex", AndroidPhone.Shared[0].GameId);
		var png = new Texture2D(1, 1);
		// The second share's image is a PNG, decoded here to check its width of 8.
		png.LoadImage(AndroidPhone.Shared[1].Image);
		Assert.Equal(8, png.width);
	}

	[Fact]
	public void PermissionIsCheckedAskedAndAnswered()
	{
		Platform();
		// CAMERA is logged as android.permission.CAMERA; it starts not granted, is granted when
		// asked, and the next check logs True.
		AndroidNativeProxy.Instance.CheckAndroidPermission("CAMERA");
		Assert.Contains("Has permission : android.permission.CAMERA ? False", Log.ToString());
		AndroidNativeProxy.Instance.AskForAndroidPermission("CAMERA");
		Assert.Contains("Received native answer : ", Log.ToString());
		Assert.Contains("android.permission.CAMERA;granted", Log.ToString());
		AndroidNativeProxy.Instance.CheckAndroidPermission("CAMERA");
		Assert.Contains("Has permission : android.permission.CAMERA ? True", Log.ToString());
	}
}
