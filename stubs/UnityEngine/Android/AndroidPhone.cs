// Stand-in for the Android phone behind the bridge: the Unity player activity, the system services and
// settings the game reads, and the game's native helper. AndroidPhone holds what the phone keeps, for the
// host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine.Android
{
	public static class AndroidPhone
	{
		public class SharedItem
		{
			public string Title, Text, GameId;
			public byte[] Image;
		}

		public class Notification
		{
			public string Title, Message, IconColor;
			public int Delay, Priority;
			public bool Vibration, Sound, Wake, Foreground;
		}

		/// <summary>What was shared, in order.</summary>
		public static List<SharedItem> Shared = new List<SharedItem>();

		/// <summary>The scheduled notifications, by id.</summary>
		public static Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

		/// <summary>The permissions the game holds.</summary>
		public static HashSet<string> Permissions = new HashSet<string> { "android.permission.INTERNET" };

		/// <summary>Switches the tests set: a phone that gives no ANDROID_ID, or no MAC address.</summary>
		public static bool HasAndroidId = true, HasMacAddress = true;

		static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>
		{
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
			{ "android.content.Context", typeof(Context) },
			{ "android.provider.Settings$Secure", typeof(SettingsSecure) },
			{ "com.syvilia.hypercube.Utils", typeof(HyperCubeUtils) },
		};

		internal static Type FindClass(string name)
		{
			Type t;
			if (!Classes.TryGetValue(name, out t)) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);
			return t;
		}

		/// <summary>Made once and kept in the data folder, as the phone keeps its ANDROID_ID.</summary>
		internal static string AndroidId()
		{
			if (!HasAndroidId) return null;
			string file = Path.Combine(Application.persistentDataPath, "android_id");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
			return File.ReadAllText(file);
		}
	}

	public class UnityPlayer
	{
		public static Activity currentActivity = new Activity();
	}

	public class Activity
	{
		public object getSystemService(string name) { return name == Context.TELEPHONY_SERVICE ? new TelephonyManager() : null; }
		public object getContentResolver() { return new ContentResolver(); }
	}

	public class ContentResolver { }

	public class TelephonyManager
	{
		/// <summary>The game holds no READ_PHONE_STATE permission.</summary>
		public string getDeviceId()
		{
			throw new AndroidJavaException("java.lang.SecurityException: getDeviceId: the app does not hold android.permission.READ_PHONE_STATE");
		}
	}

	public class Context
	{
		public static string TELEPHONY_SERVICE = "phone";
	}

	public class SettingsSecure
	{
		public static string ANDROID_ID = "android_id";

		public static string getString(object resolver, string name) { return name == ANDROID_ID ? AndroidPhone.AndroidId() : null; }
	}

	/// <summary>The game's native helper.</summary>
	public class HyperCubeUtils
	{
		public static HyperCubeUtils instance;
		string _token;

		public static void start(bool unused)
		{
			if (instance == null) instance = new HyperCubeUtils();
		}

		/// <summary>As the phone's locale gives it, "en_US"; Java keeps the legacy code "in" for Indonesian.
		/// A machine with no locale (the invariant culture) is a phone in "en_US".</summary>
		public string GetLanguageCode()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			if (culture.Name.Length == 0) return "en_US";
			string language = culture.TwoLetterISOLanguageName == "id" ? "in" : culture.TwoLetterISOLanguageName;
			string region = culture.Name.Contains("-") ? culture.Name.Substring(culture.Name.LastIndexOf('-') + 1) : string.Empty;
			return region.Length > 0 ? language + "_" + region : language;
		}

		public string GetLanguageName() { return CultureInfo.CurrentCulture.DisplayName; }

		public string GetMacAdress()
		{
			NetworkInterface nic = AndroidPhone.HasMacAddress
				? NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.GetPhysicalAddress().GetAddressBytes().Any(b => b != 0))
				: null;
			return nic == null ? null : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
		}

		public void Share(string title, string text, byte[] data, string gameId)
		{
			AndroidPhone.Shared.Add(new AndroidPhone.SharedItem { Title = title, Text = text, Image = data, GameId = gameId });
			Debug.Log("[Phone] share sheet \"" + title + "\": " + (text ?? "(no text)") + (data != null ? " + PNG of " + data.Length + " bytes" : string.Empty) + " for " + gameId);
		}

		public bool CheckPermission(string permission) { return AndroidPhone.Permissions.Contains(permission); }

		/// <summary>The player grants it; the answer goes to the named object and method.</summary>
		public void AskForPermission(string[] permissions, int requestCode, string objectName, string methodName)
		{
			AndroidPhone.Permissions.UnionWith(permissions);
			GameObject target = GameObject.Find(objectName);
			if (target != null) target.SendMessage(methodName, requestCode + ";" + string.Join(",", permissions) + ";granted");
		}

		public string GetNotificationToken()
		{
			if (_token == null) _token = Guid.NewGuid().ToString("N");
			return _token;
		}

		public void ScheduleNotification(int id, string title, string message, int delay, string iconColor, int priority,
			bool vibration, bool sound, bool wake, bool foreground)
		{
			AndroidPhone.Scheduled[id] = new AndroidPhone.Notification
			{
				Title = title, Message = message, Delay = delay, IconColor = iconColor, Priority = priority,
				Vibration = vibration, Sound = sound, Wake = wake, Foreground = foreground
			};
			Debug.Log("[Phone] notification " + id + " in " + delay + " s: " + title + " - " + message);
		}

		public void CancelLocalNotification(int id)
		{
			if (AndroidPhone.Scheduled.Remove(id)) Debug.Log("[Phone] notification " + id + " cancelled");
		}
	}
}
