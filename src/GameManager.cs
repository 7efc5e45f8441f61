using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The start of the game: initializes the platform, keeps the score, the currency, the tutorial state and
/// the missions, and records the end of each game.
/// </summary>
public class GameManager : MonoBehaviour
{
	private const string LeaderboardId = "leaderboard";
	private const string GameOverAdSpace = "interstitial_gameover";

	private static GameManager _instance;
	public static GameManager Instance
	{
		get { return _instance; }
	}

	public GamePlayScript GamePlay;
	public GameViewScript GameView;

	public int CurrentGameScore;

	private List<Mission> _missions = new List<Mission>();

	private HyperCubeGameSaveContainer Save
	{
		get { return HyperCubeSaveManager.Instance.GameSaveContainer; }
	}

	void Awake()
	{
		_instance = this;
		TextAsset missions = Resources.Load<TextAsset>("Missions");
		if (missions != null)
		{
			_missions = JsonConvert.DeserializeObject<List<Mission>>(missions.text);
		}
	}

	void Start()
	{
		HyperCubePlatform.Instance.InitPlatform(p => Debug.Log("Platform ready"));
	}

	/// <summary>
	/// On until the tutorial is completed.
	/// </summary>
	public bool TutorialModeIsOn
	{
		get { return !Save.GameSave.TutorialDone; }
	}

	/// <summary>
	/// Turns tutorial mode on: the level built next is the tutorial.
	/// </summary>
	public void ForceTutorialMode()
	{
		Save.GameSave.TutorialDone = false;
		GamePlay.ForceRebuild = true;
	}

	public void CompleteTutorial()
	{
		Save.GameSave.TutorialDone = true;
		HyperCubeSaveManager.Instance.SaveToDisk();
	}

	public void AddCurrency(int amount, bool save)
	{
		Save.CurrencyAmount = Save.CurrencyAmount + amount;
		if (save)
		{
			HyperCubeSaveManager.Instance.SaveToDisk();
		}
	}

	/// <summary>
	/// Advances (or, when absolute, sets) the unfinished missions of that type and param; those that reach
	/// their goal are completed and pay their reward.
	/// </summary>
	public void UpdateMission(string type, int value, bool absolute = false, string param = null)
	{
		GameProgressData progress = Save.GameSave;
		foreach (Mission mission in _missions)
		{
			if (mission.Type != type || (mission.Param != null && mission.Param != param) || progress.CompletedMissions.Contains(mission.Id))
			{
				continue;
			}

			int current;
			progress.MissionProgress.TryGetValue(mission.Id, out current);
			current = absolute ? value : current + value;
			if (current >= mission.Goal)
			{
				progress.MissionProgress.Remove(mission.Id);
				progress.CompletedMissions.Add(mission.Id);
				Debug.Log("Mission completed : " + mission.Id + ", reward " + mission.Reward);
				AddCurrency(mission.Reward, true);
			}
			else
			{
				progress.MissionProgress[mission.Id] = current;
			}
		}
	}

	/// <summary>
	/// The end of a game: high score, leaderboard, play count, an interstitial on its ad space, save.
	/// </summary>
	public void GameOver()
	{
		if (CurrentGameScore > Save.HighScore)
		{
			Save.HighScore = CurrentGameScore;
		}
		HyperCubePlatform.Instance.SubmitScoreToLeaderBoard(CurrentGameScore, LeaderboardId);
		HyperCubePlatform.Instance.PlayComplete();
		HyperCubePlatform.Instance.DisplayInterstitialAd(GameOverAdSpace, null);
		HyperCubePlatform.Instance.SaveGame();
	}

	void OnApplicationPause(bool isPaused)
	{
		if (isPaused && GamePlay.CanAutoPauseGame())
		{
			GameView.Pause();
		}
	}
}
