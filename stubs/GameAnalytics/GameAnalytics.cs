// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): nothing is sent; each event is logged and
// recorded, so that the host and the tests can read what the game reported.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAErrorSeverity { Debug, Info, Warning, Error, Critical }

	public static class GameAnalytics
	{
		public static bool Initialized { get; private set; }

		/// <summary>Every event reported since the start, as text.</summary>
		public static List<string> RecordedEvents = new List<string>();

		public static void Initialize() { Initialized = true; }

		public static void NewDesignEvent(string eventId, float? value, IDictionary<string, object> fields)
		{
			string text = "design " + eventId + (value.HasValue ? " = " + value : string.Empty);
			if (fields != null) text += " {" + string.Join(", ", fields.Select(f => f.Key + ": " + f.Value)) + "}";
			Record(text);
		}

		public static void NewErrorEvent(GAErrorSeverity severity, string message) { Record("error " + severity + " " + message); }

		static void Record(string text)
		{
			RecordedEvents.Add(text);
			UnityEngine.Debug.Log("[Analytics] " + text);
		}
	}
}
