// Stand-in for the game engine's runtime services (UnityEngine): time, input, screen, application,
// logging, player prefs and resources. The host (EngineHost) drives them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public enum KeyCode { None, Escape }

	public static class Input
	{
		internal static bool mouseDown;
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Only button 0 can ever be down here, whereas Unity reports each mouse button.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool anyKeyDown { get { return mouseDown || keysDown.Count > 0; } }
	}

	/// <summary>A 1080x1920 phone screen.</summary>
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public enum RuntimePlatform { IPhonePlayer, Android }

	public static class Application
	{
		/// <summary>
		/// This is always Android here, whereas Unity reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get; internal set; }
		public static int targetFrameRate { get; set; }

		/// <summary>
		/// This only logs the address, whereas Unity's OpenURL opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Phone"; } }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Log.WriteLine(message); }
		public static void LogWarning(object message) { EngineHost.Log.WriteLine("Warning: " + message); }
		public static void LogError(object message) { EngineHost.Log.WriteLine("Error: " + message); }
	}

	/// <summary>Kept in PlayerPrefs.json in the data folder.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (_values == null)
				{
					_values = File.Exists(FilePath)
						? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return _values;
			}
		}

		internal static void Forget() { _values = null; }

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = value; }

		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}

	public class WWW
	{
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty); }
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public class ResourceRequest : YieldInstruction
	{
		public Object asset;
	}

	/// <summary>Objects the host registered under a path, else files under Resources/ beside the program.</summary>
	public static class Resources
	{
		static readonly string[] Extensions = { ".json", ".txt", ".bytes", ".png" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			Object registered;
			if (EngineHost.Resources.TryGetValue(path, out registered)) return type.IsInstanceOfType(registered) ? registered : null;
			foreach (string ext in Extensions)
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (!File.Exists(file)) continue;
				if (typeof(ScriptableObject).IsAssignableFrom(type))
				{
					if (ext != ".json") continue;
					var asset = (Object)Activator.CreateInstance(type, true);
					JsonConvert.PopulateObject(File.ReadAllText(file), asset);
					return asset;
				}
				if (type.IsAssignableFrom(typeof(TextAsset)))
				{
					return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			// This loads at once and returns a finished request, whereas Unity's request completes
			// over later frames.
			return new ResourceRequest { asset = Load<T>(path) };
		}

		public static void UnloadAsset(Object asset) { }
	}
}
