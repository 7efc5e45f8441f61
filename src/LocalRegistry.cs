using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// What the platform keeps about this device: sessions, plays, ad displays, notifications, account.
/// Saved as LocalRegistry.json; the Config is read from the resources at each load.
/// </summary>
public class LocalRegistry
{
	[JsonIgnore]
	public GameConfig Config;

	public int SessionCountTotal;
	public int SessionCountThisDay;
	public int PlayDayCount;
	public DateTime LastGameStart;
	public string LastPlayedVersion;
	public DateTime VersionInstallDate;
	public string LastRatedVersion;

	public int LastPlayIdx;
	public int LastPlayIdxInSession;
	public DateTime LastInterstitialAd;
	public int LastInterstitialAdIdx;
	public DateTime LastRewardedAd;
	public int LastRewardedAdIdx;

	/// <summary>
	/// LastPlayIdx at the last display of each ad space.
	/// </summary>
	public Dictionary<string, int> LastAdDisplays = new Dictionary<string, int>();

	public List<LocalNotificationModel> GameLocalNotifications;
	public HashSet<int> NotificationsIdsCache;

	public AccountInfo Account = new AccountInfo();

	public void SetLastAdDisplay(string adSpace)
	{
		if (adSpace != null)
		{
			LastAdDisplays[adSpace] = LastPlayIdx;
		}
	}

	public class AccountInfo
	{
		/// <summary>
		/// Given by the backend when the device logs in.
		/// </summary>
		public string UserId = string.Empty;
	}
}
