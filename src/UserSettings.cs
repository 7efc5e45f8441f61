/*
 * Loads the player's settings from UserSettings.json on first read and caches them, falling back
 * to new defaults when the read gives null; changes stay in memory until SaveSettings writes the
 * cached object back.
 */
using System;

/// <summary>
/// The player's settings, kept as UserSettings.json.
/// </summary>
public class UserSettings
{
	private const string SettingsFile = "UserSettings.json";

	private static UserSettings _instance = new UserSettings();
	public static UserSettings Instance
	{
		get { return _instance; }
	}

	private Settings _currentSettings;
	public Settings CurrentSettings
	{
		get
		{
			if (_currentSettings == null)
			{
				_currentSettings = FileManager.Instance.GetJSONObject<Settings>(SettingsFile) ?? new Settings();
			}
			return _currentSettings;
		}
	}

	public void SaveSettings()
	{
		// Going through CurrentSettings means a save before any read first loads the file (or
		// defaults) and writes that back.
		FileManager.Instance.SaveJSONObject(SettingsFile, CurrentSettings);
	}

	public class Settings
	{
		public RequestNotificationsStatus RequestStatus = RequestNotificationsStatus.NotAsked;
		public DateTime LastTimeAskedForNotifs;
	}
}
