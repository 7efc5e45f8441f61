using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Settings of the HyperCube Wrapper generic library
/// Loaded from Resources/HyperCubeResources/HyperCubeSettings, created empty if missing.
/// </summary>
public class HyperCubeSettings : ScriptableObject
{
	public const string SettingsPath = "HyperCubeLibrary/Settings";
	public const string VERSION_NUMBER = "1.0";

	private const string _settingsAssetName = "HyperCubeSettings";
	private const string _settingsAssetExtension = ".asset";

	public const string SecretHashCode = "YOUR_SECRET_HASH_CODE";

	public Texture2D AndroidNotificationIcon;
	public Color AndroidNotificationBackgroundIconColor = Color.white;
	public bool EnableVibrationForNotifications;
	public bool EnableSoundForNotifications;

	public bool DisableGPGSAutoSignIn = true;

	public string GameId = string.Empty;
	public string GameVersion = "1.0.0";
	public string BackendURL = "https://game-backend.example/";
	public string FacebookAppID = string.Empty;
	public string BuildSuffix = "D";

	public string IronSourceAndroidAppKey = string.Empty;
	public string IronSourceIOSAppKey = string.Empty;
	public string IOSAdmobBannerID = string.Empty;
	public string AndroidAdmobBannerID = string.Empty;

	private static HyperCubeSettings _instance = null;
	public static HyperCubeSettings Instance
	{
		get
		{
			if (_instance == null)
			{
				// Load (in Resources folder)
				_instance = (HyperCubeSettings)Resources.Load("HyperCubeResources/" + _settingsAssetName, typeof(HyperCubeSettings));

				// Create
				if (_instance == null)
				{
					_instance = ScriptableObject.CreateInstance<HyperCubeSettings>();
				}
			}

			return _instance;
		}
	}


	public static void SaveSettings()
	{
	}

	public static void ResetSettings()
	{
	}

	public static string GetBannerId()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return Instance.IOSAdmobBannerID;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			return Instance.AndroidAdmobBannerID;
		}
		else
		{
			return "Not Supported Platform";
		}
	}
}
