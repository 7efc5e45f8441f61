using UnityEngine;

/// <summary>
/// Class for handling native calls such as Social Sharing, contacts
/// In charge of checking different plaforms to handle the request
/// in the right way.
/// </summary>
public class NativeFeaturesManager
{

	/**
	* Static member for Singleton management
	*/
	private static NativeFeaturesManager _instance = new NativeFeaturesManager();
	/// <summary>
	/// Created eagerly by the static initializer, so Instance is never null. The methods still need
	/// AndroidNativeProxy.Instance to be set.
	/// </summary>
	public static NativeFeaturesManager Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Private constructor
	/// </summary>
	private NativeFeaturesManager()
	{
	}

	/// <summary>
	/// Replaces the fixed fallback id, and every id on one specific device model, with 32 random
	/// lowercase hex characters.
	/// </summary>
	public string GetDeviceUID()
	{
		string uid = AndroidNativeProxy.Instance.GetUID();

		if (uid == "cd9e459ea708a948d5c2f5a6ca8838cf" || SystemInfo.deviceModel == "LOGICOM L-EMENT 741")
		{
			// The random id is kept in PlayerPrefs, so a device keeps the same id across restarts.
			if (string.IsNullOrEmpty(_randomId))
			{
				_randomId = PlayerPrefs.GetString(RandomIdKey);
			}
			if (string.IsNullOrEmpty(_randomId))
			{
				string chars = "0123456789" + "abcdef";
				_randomId = string.Empty;
				for (int i = 0; i < 32; i++)
				{
					_randomId += chars[UnityEngine.Random.Range(0, chars.Length)];
				}
				PlayerPrefs.SetString(RandomIdKey, _randomId);
				PlayerPrefs.Save();
			}
			return _randomId;
		}
		return uid;
	}
	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, string textToShare, string gameId = null)
	{
		// The cast selects the Texture2D overload for a text-only share.
		SocialShare(titleOfShareMenu, textToShare, (Texture2D)null, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, Texture2D texture, string gameId = null)
	{
		SocialShare(titleOfShareMenu, null, texture, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, Camera cameraToScreenShot, int width, int height, string gameId = null)
	{
		// Width and height go to the screenshot helper; the captured texture is shared as PNG with
		// no text.
		Texture2D screen = HypercubeUtils.ScreenShotCamera(width, height, cameraToScreenShot);
		SocialShare(titleOfShareMenu, null, screen, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, Camera cameraToScreenShot, string textToShare, int width, int height, string gameId = null)
	{
		Texture2D screen = HypercubeUtils.ScreenShotCamera(width, height, cameraToScreenShot);
		SocialShare(titleOfShareMenu, textToShare, screen, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, RenderTexture rt, int width, int height, string gameId = null)
	{
		Texture2D screen = HypercubeUtils.ScreenShotRenderer(width, height, rt);
		SocialShare(titleOfShareMenu, null, screen, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	public void SocialShare(string titleOfShareMenu, RenderTexture rt, string textToShare, int width, int height, string gameId = null)
	{
		Texture2D screen = HypercubeUtils.ScreenShotRenderer(width, height, rt);
		SocialShare(titleOfShareMenu, textToShare, screen, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	/// <param name="imageToShare">The image to share.</param>
	public void SocialShare(string titleOfShareMenu, string textToShare = null, Texture2D imageToShare = null, string gameId = null)
	{
		byte[] data = null;
		if (imageToShare != null)
		{
			// EncodeToPNG needs a readable texture. Without an image the native share receives
			// null data.
			data = imageToShare.EncodeToPNG();
		}
		SocialShare(data, titleOfShareMenu, textToShare, gameId);
	}

	/// <summary>
	/// Opens the Social Share native popup
	/// This popup allows to share text or images with the user social networks
	/// and emails or text messages.
	/// </summary>
	/// <param name="titleOfShareMenu">The title of the Share popup</param>
	/// <param name="textToShare">The text to share.</param>
	/// <param name="imageToShare">The image to share.</param>
	public void SocialShare(byte[] imageToShare, string titleOfShareMenu, string textToShare = null, string gameId = null)
	{
		// With nothing to share this returns without opening the sheet; a title alone is not
		// enough.
		if (string.IsNullOrEmpty(textToShare) && imageToShare == null)
		{
			return;
		}
		AndroidNativeProxy.Instance.NativeShare(titleOfShareMenu, textToShare, imageToShare, gameId);
	}

	/// <summary>
	/// Schedule a native notification
	/// This notification will trigger even if the app is in background
	/// </summary>
	/// <param name="notifId">The unique Id of the notification. Useful if you want to remove it/change it later.</param>
	/// <param name="notif">The notification model containing the content of the notif</param>
	public void ScheduleLocalNotif(int notifId, LocalNotificationModel notif)
	{
		// Priority 0 and wake on, foreground display off; vibration and sound follow the settings.
		AndroidNativeProxy.Instance.ScheduleLocalNotification(notifId, notif.Title, notif.BodyMessage, notif.GetSecondsBeforeNotif(), 0,
			HyperCubeSettings.Instance.EnableVibrationForNotifications, HyperCubeSettings.Instance.EnableSoundForNotifications, true, false);
	}

	public void RegisterForNotifications()
	{
	}

	public string GetNotificationToken()
	{
		return AndroidNativeProxy.Instance.GetNotificationToken();
	}

	public string GetDeviceLanguageCode()
	{
		string languageCode = AndroidNativeProxy.Instance.GetLanguageCode();
		// The legacy Indonesian code "in" (e.g. "in_ID") is replaced by "id" before the two-letter cut.
		if (languageCode.ToLower().StartsWith("in")) //triggered by samsung s8 language
		{
			languageCode = "id";
		}

		// Keeps the first two characters lowercased, e.g. "EN_us" gives "en". A code shorter than
		// two characters throws.
		languageCode = languageCode.Substring(0, 2).ToLower();
		return languageCode;
	}

	private static string _randomId;
	private const string RandomIdKey = "HyperCubeRandomDeviceId";
}
