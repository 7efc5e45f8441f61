// Stand-in for the CloudOnce game service (sign-in, achievements, leaderboards): the player signs in, and
// the service answers a frame later; progress and best scores are kept in memory; overlays are "shown" by
// logging them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CloudOnce
{
	public static class Cloud
	{
		public static bool IsSignedIn { get; private set; }

		/// <summary>Progress (0-100) of each achievement reported while signed in.</summary>
		public static Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();

		/// <summary>Best score of each leaderboard.</summary>
		public static Dictionary<string, long> BestScores = new Dictionary<string, long>();

		public static void SignIn(Action<bool> callback)
		{
			EngineHost.Schedule(1, () =>
			{
				IsSignedIn = true;
				Debug.Log("[CloudOnce] signed in");
				callback(true);
			});
		}

		/// <summary>Refused while signed out.</summary>
		public static void ReportAchievementProgress(string id, double progress, Action<bool> callback)
		{
			if (IsSignedIn && !string.IsNullOrEmpty(id))
			{
				AchievementProgress[id] = progress;
				Debug.Log("[CloudOnce] achievement " + id + " at " + progress + "%");
			}
			callback(IsSignedIn && !string.IsNullOrEmpty(id));
		}

		/// <summary>Keeps the best score; refused while signed out.</summary>
		public static void SubmitScore(string leaderboardId, long score, Action<bool> callback)
		{
			if (IsSignedIn)
			{
				long best;
				if (!BestScores.TryGetValue(leaderboardId, out best) || score > best) BestScores[leaderboardId] = score;
			}
			callback(IsSignedIn);
		}

		public static void ShowAchievementsOverlay()
		{
			Debug.Log("[CloudOnce] achievements overlay: " + (IsSignedIn ? AchievementProgress.Count + " reported" : "sign-in required"));
		}

		public static void ShowLeaderboardOverlay(string leaderboardId)
		{
			long best;
			BestScores.TryGetValue(leaderboardId, out best);
			Debug.Log("[CloudOnce] leaderboard " + leaderboardId + ": " + (IsSignedIn ? "best " + best : "sign-in required"));
		}
	}
}
