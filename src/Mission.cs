using Newtonsoft.Json;

/// <summary>
/// A mission of Resources/Missions.json: reach a goal on the events of one type (and param), for a reward.
/// </summary>
public class Mission
{
	[JsonProperty("id")]
	public string Id;

	[JsonProperty("type")]
	public string Type;

	/// <summary>
	/// Only the events with this param count, such as "setting_1" or a character; null: all of that type.
	/// </summary>
	[JsonProperty("param")]
	public string Param;

	[JsonProperty("goal")]
	public int Goal;

	[JsonProperty("reward")]
	public int Reward;
}
