using UnityEngine;
using System;

/// <summary>
/// Proxy to handle native requests on Android
/// </summary>
public class AndroidNativeProxy : MonoBehaviour
{
	private string _notificationToken;
	private static AndroidNativeProxy _instance;

	public static AndroidNativeProxy Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// Instance points at the most recently awakened proxy. It stays null until one Awake has
		// run, and every caller in NativeFeaturesManager dereferences it.
		_instance = this;
	}

	/// <summary>
	/// Sources are tried in order: telephony device id, then ANDROID_ID, then the MAC address
	/// without colons, then a fixed fallback id. Any exception outside the inner try also yields
	/// the fixed fallback.
	/// </summary>
	public string GetUID(bool oldBehavior = false)
	{
		string finalDeviceId = string.Empty;
		try
		{
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass AndroidContext = new AndroidJavaClass("android.content.Context");
			string telephonyService = AndroidContext.GetStatic<string>("TELEPHONY_SERVICE");

			AndroidJavaObject telephonyManager = currentActivity.Call<AndroidJavaObject>("getSystemService", telephonyService);
			bool exceptionOccured = false;
			try
			{
				finalDeviceId = telephonyManager.Call<string>("getDeviceId");
			}
			catch (Exception)
			{
				exceptionOccured = true;
			}

			if (finalDeviceId == null)
			{
				finalDeviceId = string.Empty;
			}

			//Logicom L-Ement 741 have weird bug where deviceID is 0 or available even with Phone Premission !
			//also allow a way to test it easily in the editor
			if (exceptionOccured && !oldBehavior || (!exceptionOccured && finalDeviceId == string.Empty && oldBehavior))
			{
				AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
				string androidId = secureClass.GetStatic<string>("ANDROID_ID");
				AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
				finalDeviceId = secureClass.CallStatic<string>("getString", contentResolver, androidId);

				if (finalDeviceId == null)
				{
					finalDeviceId = string.Empty;
				}
			}

			// Reached with an empty id from either path. A MAC of "aa:bb:cc:dd:ee:ff" becomes
			// "aabbccddeeff".
			if (finalDeviceId == string.Empty)
			{
				string macAdress = GetMACAdress();
				//on Samsung note 2 (4.4.4), having no MAC adress available result in a macadress of ffffff
				//we assume there is no such macadress. Same thing might happen with fake adress like 000000
				string macDigits = string.IsNullOrEmpty(macAdress) ? string.Empty : macAdress.Replace(":", string.Empty);
				if (macDigits.Trim('f', 'F').Length == 0 || macDigits.Trim('0').Length == 0)
				{
					finalDeviceId = "cd9e459ea708a948d5c2f5a6ca8838cf";
				}
				else
				{
					finalDeviceId = macDigits;
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Exception occured on device id generator : " + ex.Message);
			finalDeviceId = "cd9e459ea708a948d5c2f5a6ca8838cf";
		}
		return finalDeviceId;
	}

	public string GetLanguageCode()
	{
		string languageCode = string.Empty;
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			// Every native helper here calls start before reading the static instance field; keep
			// that order.
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				languageCode = instance.Call<string>("GetLanguageCode");
			}
		}
		return languageCode != null ? languageCode : "en";
	}

	public string GetLanguageName()
	{
		string languageName = string.Empty;
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				languageName = instance.Call<string>("GetLanguageName");
			}
		}
		return languageName != null ? languageName : "Unknown";
	}

	public string GetMACAdress()
	{
		string macAdress = string.Empty;
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				macAdress = instance.Call<string>("GetMacAdress");
			}
		}
		// A value starting with "null" counts as no address and comes back empty, which GetUID
		// treats as missing.
		return (macAdress != null && !macAdress.StartsWith("null")) ? macAdress : string.Empty;
	}

	public void NativeShare(string titleOfShareMenu, string text, byte[] data, string gameId = null)
	{
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				if (string.IsNullOrEmpty(gameId))
				{
					// With no gameId the settings GameId is used; it is lowercased in both cases
					// before the native call.
					gameId = HyperCubeSettings.Instance.GameId.ToLower();
				}
				instance.Call("Share", titleOfShareMenu, text, data, gameId.ToLower());
			}
		}
	}

	public void CheckAndroidPermission(string permission)
	{
		// Takes the bare name, e.g. "CAMERA" becomes "android.permission.CAMERA". The result is
		// only logged.
		permission = "android.permission." + permission;
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				bool hasPermission = instance.Call<bool>("CheckPermission", permission);
				Debug.Log("Has permission : " + permission + " ? " + hasPermission);
			}
		}
	}

	public string GetNotificationToken()
	{
		string notificationToken = string.Empty;
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				notificationToken = instance.Call<string>("GetNotificationToken");
			}
		}

		return notificationToken;
	}

	public void AskForAndroidPermission(string permission)
	{
		// Takes the bare name and prefixes it, as CheckAndroidPermission does.
		string[] permissions = new[] { "android.permission." + permission };
		int requestCode = Mathf.FloorToInt(HypercubeUtils.RandomFloat(1000, 0));
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				// The answer is expected back through the object name and method name given here;
				// OnRequestPermissionsResult below is that method.
				instance.Call("AskForPermission", permissions, requestCode, "HyperCuberGO", "OnRequestPermissionsResult");
			}
		}
	}

	//this is the intended method to be executed when native android AskForPermission call above fires its delegates
	public void OnRequestPermissionsResult(string data)
	{
		Debug.Log("Received native answer : " + data);
	}


	/// <summary>
	/// Schedule a notification to be popped up.
	/// This call is native and is available even when the app is not active.
	/// Can return anytime but might require a valid Notification Token.
	/// </summary>
	/// <param name="notifId">The unique ID of the notification</param>
	/// <param name="title">The title of the notification </param>
	/// <param name="message">The Message very of the notification</param>
	/// <param name="delay">The delay before the notification pops up. in seconds</param>
	/// <param name="priority">Android Priority of the notification</param>
	/// <param name="enableVibration">Should the call trigger the phone to vibrate?</param>
	/// <param name="enableSound">Should the call trigger the phone to play a sound?</param>
	/// <param name="wakeDevice">Should this notification wake up the device?</param>
	public void ScheduleLocalNotification(int notifId, string title,
		string message, int delay, int priority = 0, bool enableVibration = true,
		bool enableSound = true, bool wakeDevice = true, bool notifyForeground = false)
	{
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				// Argument order must match the native ScheduleNotification signature. The icon
				// background color is sent as a hex string taken from settings.
				instance.Call("ScheduleNotification",
					notifId, title, message, delay,
					HypercubeUtils.RGBToHex(HyperCubeSettings.Instance.AndroidNotificationBackgroundIconColor),
					priority, enableVibration, enableSound, wakeDevice, notifyForeground);
			}
		}
	}

	public void CancelScheduledLocalNotification(int notifId)
	{
		using (AndroidJavaClass HyperCube = new AndroidJavaClass("com.syvilia.hypercube.Utils"))
		{
			HyperCube.CallStatic("start", true);
			using (AndroidJavaObject instance = HyperCube.GetStatic<AndroidJavaObject>("instance"))
			{
				instance.Call("CancelLocalNotification", notifId);
			}
		}
	}
}
