using CloudOnce;
using UnityEngine;

namespace SocialPlatforms
{
	/// <summary>
	/// Sign-in, achievements and leaderboards of the store's game service.
	/// </summary>
	public class SocialPlatformsManager
	{
		private static SocialPlatformsManager _instance = new SocialPlatformsManager();
		public static SocialPlatformsManager Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// When set, showing an overlay while signed out signs in first.
		/// </summary>
		public bool VerifyUserConnectivity;

		/// <summary>
		/// Signs in unless the settings disable it, and calls back either way.
		/// </summary>
		public void Init(CallbackInvoker.EventCallback initComplete)
		{
			if (HyperCubeSettings.Instance.DisableGPGSAutoSignIn)
			{
				initComplete(null);
				return;
			}
			Cloud.SignIn(signedIn => initComplete(signedIn));
		}

		public void ReportAchievementProgress(string id, double progress, CallbackInvoker.EventCallback callback)
		{
			Cloud.ReportAchievementProgress(id, progress, success =>
			{
				if (callback != null)
				{
					callback(success);
				}
			});
		}

		public void ShowAchievements()
		{
			WhenConnected(Cloud.ShowAchievementsOverlay);
		}

		public void SubmitScore(long score, string leaderboardId)
		{
			Cloud.SubmitScore(leaderboardId, score, success => Debug.Log("Score " + score + " submitted : " + success));
		}

		public void ShowLeaderBoard(string leaderboardId)
		{
			WhenConnected(() => Cloud.ShowLeaderboardOverlay(leaderboardId));
		}

		private void WhenConnected(System.Action show)
		{
			if (!Cloud.IsSignedIn && VerifyUserConnectivity)
			{
				Cloud.SignIn(signedIn => show());
				return;
			}
			show();
		}

		/// <summary>
		/// The service keeps its session while the game is in the background.
		/// </summary>
		public void OnApplicationFocus(bool hasFocus)
		{
		}

		public void OnApplicationPause(bool isPaused)
		{
		}
	}
}
