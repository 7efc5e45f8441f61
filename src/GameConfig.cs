using System.Collections.Generic;

/// <summary>
/// The game's configuration, read from Resources/GameConfig.json.
/// </summary>
public class GameConfig
{
	public float BackendRequestTimeout = 5;
	public List<LocalNotificationModel> BaseLocalNotifications;
	public double RequestNotifsDelayHours = 48;
	public string CrossPromoAdStrategy;
	public string RatingUrl;
	public double RatingDelayHours;
	public int CoinsSegmentRate = 3;
	public string CrossPromoUrl;
	public List<Offer> Offers = new List<Offer>();

	/// <summary>
	/// The ad spaces, each with the number of plays that must pass between two of its displays.
	/// </summary>
	public Dictionary<string, int> AdSpaces = new Dictionary<string, int>();

	/// <summary>
	/// A space is active when it is configured and its number of plays has passed since its last display.
	/// </summary>
	public bool IsAdSpaceActive(string adSpace)
	{
		int playsBetweenDisplays;
		if (adSpace == null || AdSpaces == null || !AdSpaces.TryGetValue(adSpace, out playsBetweenDisplays))
		{
			return false;
		}

		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		int lastDisplay;
		return !registry.LastAdDisplays.TryGetValue(adSpace, out lastDisplay) || registry.LastPlayIdx - lastDisplay >= playsBetweenDisplays;
	}
}
