using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The game's own part of the save.
/// </summary>
public class GameProgressData
{
	/// <summary>
	/// Resource path of the character prefab.
	/// </summary>
	[JsonProperty("selectedCharacter")]
	public string SelectedCharacter = "Indy";

	/// <summary>
	/// Backgrounds the player has reached; the first one is always there.
	/// </summary>
	[JsonProperty("unlockedBGs")]
	public List<int> UnlockedBGs = new List<int> { 0 };

	[JsonProperty("tutorialDone")]
	public bool TutorialDone;

	/// <summary>
	/// Progress of each unfinished mission, by id.
	/// </summary>
	[JsonProperty("missionProgress")]
	public Dictionary<string, int> MissionProgress = new Dictionary<string, int>();

	[JsonProperty("completedMissions")]
	public List<string> CompletedMissions = new List<string>();

	public void AddBG(int bg)
	{
		if (!UnlockedBGs.Contains(bg))
		{
			UnlockedBGs.Add(bg);
		}
	}
}
