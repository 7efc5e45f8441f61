// Stand-in for the AdTrial rewarded ad network (Adtrial): no ad is shown; a requested ad rewards the
// player a frame later. Switch the tests set: HasAd.
using System;
using UnityEngine;

namespace Adtrial
{
	public class AdTrial
	{
		public static event Action<bool> OnReady;
		public static event Action OnAdNoReward;
		public static event Action OnNoAdAvailable;
		public static event Action OnAdRewarded;

		public static AdTrial Instance = new AdTrial();

		/// <summary>Switch the tests set: whether the network has an ad to show.</summary>
		public static bool HasAd = true;

		public bool Available { get { return true; } }

		public bool CheckAd() { return HasAd; }

		public bool AdRequest()
		{
			if (!HasAd)
			{
				if (OnNoAdAvailable != null) OnNoAdAvailable();
				return false;
			}
			Debug.Log("[AdTrial] showing ad");
			EngineHost.Schedule(1, () => { if (OnAdRewarded != null) OnAdRewarded(); });
			return true;
		}
	}
}
