/*
 * Forwards the game's events to the GameAnalytics SDK through one instance created once.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;

/// <summary>
/// Sends the game's events to the analytics service.
/// </summary>
public class AnalyticsManager
{
	private static AnalyticsManager _instance = new AnalyticsManager();
	public static AnalyticsManager Instance
	{
		get { return _instance; }
	}

	public void InitAnalytics()
	{
		GameAnalytics.Initialize();
	}

	public void TrackDesign(string eventName, float? value, Dictionary<string, object> fields)
	{
		GameAnalytics.NewDesignEvent(eventName, value, fields);
	}

	public void TrackErrorEvent(GAErrorSeverity severity, string eventName, string detail)
	{
		// Name and detail are joined: "Save" and "timeout" give "Save : timeout".
		GameAnalytics.NewErrorEvent(severity, eventName + " : " + detail);
	}
}
