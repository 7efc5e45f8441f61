/*
 * Keeps one in-memory game save, loaded lazily from JSON on first access and written back on
 * demand. The GameSaveContainer getter tries the main save first, then the backup. It resets to a
 * fresh save only if both fail to load, and it reports a restored backup to analytics. SaveToDisk
 * copies the current save file to the backup before writing, so the backup normally trails the
 * latest write by one save. Nothing is written until the container has been read at least once,
 * because SaveToDisk returns while it is still null.
 */
using System;
using UnityEngine;
/// <summary>
/// Container for save game, call HypercubeSaveManager.Instance.GameSaveContainer to access its variables
/// </summary>
public class HyperCubeGameSaveContainer
{
	#region Local Account
	
	[Newtonsoft.Json.JsonProperty("atd")]
	public bool AllowedToDebug;
	#endregion
	
	[Newtonsoft.Json.JsonProperty("playerValue")]
	public float PlayerValue;
	
	[Newtonsoft.Json.JsonProperty("gameSave")]
	public GameProgressData GameSave;
	
	[Newtonsoft.Json.JsonProperty("lastRatedVersion")]
	public string LastRatedVersion;
	[Newtonsoft.Json.JsonProperty("notifId")]
	public string NotifId;
	[Newtonsoft.Json.JsonProperty("languageCode")]
	public string LanguageCode;
	[Newtonsoft.Json.JsonProperty("timeZone")]
	public float TimeZone;
    /// <summary>
    /// Stamp starts at 0 and RDCStamp at -1; ResetSave treats -1 as meaning there is no stamp to
    /// keep.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("stamp")]
    public SecureValue<long> Stamp = 0;
    [Newtonsoft.Json.JsonProperty("rdcStamp")]
    public SecureValue<long> RDCStamp = -1;
    [Newtonsoft.Json.JsonProperty("highScore")]
    public SecureValue<long> HighScore = 0;
    [Newtonsoft.Json.JsonProperty("currencyAmount")]
    public SecureValue<long> CurrencyAmount = 0;
    [Newtonsoft.Json.JsonProperty("achievements")]
	public AchievementsProgressionModel AchievementsProgression = new AchievementsProgressionModel ();
	[Newtonsoft.Json.JsonProperty("enabledNotifications")]
	public bool EnabledNotifications = true;	
}

/// <summary>
/// Hypercube save game manager, allows to access Gamesave and save it to device
/// </summary>
public class HyperCubeSaveManager
{
	
	private HyperCubeSaveManager ()
	{

	}

	/// <summary>
	/// Created eagerly, and the constructor is private, so every caller shares this one manager and
	/// its container.
	/// </summary>
	private static HyperCubeSaveManager _instance = new HyperCubeSaveManager();
	public static HyperCubeSaveManager Instance
	{get { return _instance; }}
	
	private HyperCubeGameSaveContainer _gameSaveContainer;
	public HyperCubeGameSaveContainer GameSaveContainer
	{
		get{
			
			if(_gameSaveContainer == null)
			{
				_gameSaveContainer = FileManager.Instance.GetJSONObject<HyperCubeGameSaveContainer>("GameSave.json");

                if (_gameSaveContainer == null)
                {
                    // The main save is missing or did not load, so fall back to the backup written
                    // by the previous SaveToDisk.
                    _gameSaveContainer = FileManager.Instance.GetJSONObject<HyperCubeGameSaveContainer>("GameSave_old.json");
                    if (_gameSaveContainer != null)
                    {
                        //Restored save from backup file

                        string errorDetail = null;

                        // The analytics detail tells a missing main file apart from one that
                        // exists but did not load.
                        if (!System.IO.File.Exists(Application.persistentDataPath + "/GameSave.wtf"))
                        {
                            errorDetail = "Save File missing";
                        }
                        else
                        {
                            errorDetail = "Save File corrupt";
                        }

                        AnalyticsManager.Instance.TrackErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Warning, "SaveRestoredFromBackup", errorDetail);

                        // Overwrites the main file with the backup so that the next load finds a
                        // readable main save.
                        System.IO.File.Copy(Application.persistentDataPath + "/GameSave_old.wtf", Application.persistentDataPath + "/GameSave.wtf", true);
                    }
                    else
                    {
                        // Neither file loaded; ResetSave assigns a fresh container and writes it,
                        // so the getter does not return null on this path.
                        ResetSave();
                    }
				}
			}				
			
			return _gameSaveContainer;
						
		}
	}
	
	public void ResetSave()
	{
        // Carries the old Stamp over. A container with Stamp 42 gives a reset save with Stamp 42,
        // while no container, or a stamp of -1, leaves the new default of 0.
        long stamp = -1;
        if (_gameSaveContainer != null) {
            stamp = _gameSaveContainer.Stamp;
        }
		
		_gameSaveContainer = new HyperCubeGameSaveContainer();

        if (stamp != -1)
        {
            _gameSaveContainer.Stamp = stamp;
        }
        _gameSaveContainer.GameSave = new GameProgressData();

        _gameSaveContainer.HighScore = 0;
        _gameSaveContainer.LanguageCode = LocalizationManager.Instance.LanguageCodeSuffix;
		
		// Stored as fractional hours, so an offset of +5:30 gives 5.5.
		_gameSaveContainer.TimeZone = (float)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
		
		SaveToDisk();				
	}

	public void UpdateGameSave(HyperCubeGameSaveContainer gameSave)
	{
		//We can't update the GameSaveContainer = gameSave as it is used by unknown entities; reading it first loads it
		GameSaveContainer.HighScore = gameSave.HighScore;
		// The field is non-null here because the getter call on the line above loaded or created
		// it.
		_gameSaveContainer.CurrencyAmount = gameSave.CurrencyAmount;			
		_gameSaveContainer.PlayerValue = gameSave.PlayerValue;

		//The following should be read only to be sent to server with few changes :
		_gameSaveContainer.GameSave = gameSave.GameSave;
		_gameSaveContainer.AchievementsProgression = gameSave.AchievementsProgression;
		_gameSaveContainer.LastRatedVersion = gameSave.LastRatedVersion;
		_gameSaveContainer.EnabledNotifications = gameSave.EnabledNotifications;
		_gameSaveContainer.AllowedToDebug = gameSave.AllowedToDebug;
        _gameSaveContainer.Stamp = gameSave.Stamp;

		SaveToDisk();
	}

	/// <summary>
	/// Save the game to device, keeping a backup copy of the previous save
	/// </summary>
	public void SaveToDisk()
	{
		if(_gameSaveContainer == null)
		{
			//Avoid overwriting a gamesave if _gameSaveContainer hasn"t even been read yet
			return;
		}
		
		if(System.IO.File.Exists(Application.persistentDataPath + "/GameSave.wtf"))
		{
			try
			{
				// The backup copy is made before the write; a failed copy is only logged, and the
				// save still proceeds.
				System.IO.File.Copy(Application.persistentDataPath + "/GameSave.wtf", Application.persistentDataPath + "/GameSave_old.wtf", true);
			}
			catch(System.Exception)
			{
				Debug.LogWarning("Exception raised on GameSave Copy");
			}
		}
		
		FileManager.Instance.SaveJSONObject<HyperCubeGameSaveContainer>("GameSave.json",_gameSaveContainer);
	}
}
