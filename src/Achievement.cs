/*
 * Holds one achievement definition read from JSON: the counter it watches through Signal, the goal
 * value to reach, and separate iOS and Android ids.
 */
using Newtonsoft.Json;

public class Achievement
{
	/// <summary>
	/// Achievement id.
	/// </summary>
	[JsonProperty("id")]
	public string Id;

    [JsonProperty("signal")]
    public string Signal;

	/// <summary>
	/// Achievement goal.
	/// </summary>
	[JsonProperty("goal")]
	public int Goal;

    [JsonProperty("androidID")]
    public string AndroidID = string.Empty;

    [JsonProperty("iOSID")]
    public string IosID = string.Empty;
}
