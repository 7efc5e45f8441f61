// Stand-in for the Supersonic rewarded video and interstitial ad network (Supersonic): no ad is shown;
// a "shown" ad raises its events over the following frames. Switches the tests set: HasVideo, NextVideoClosedEarly.
using System;
using UnityEngine;

namespace Supersonic
{
	public class SupersonicError
	{
		readonly int _code;
		readonly string _description;

		public SupersonicError(int code, string description)
		{
			_code = code;
			_description = description;
		}

		public int getCode() { return _code; }
		public int getErrorCode() { return _code; }
		public string getDescription() { return _description; }
	}

	public class SupersonicPlacement
	{
		public string PlacementName;
	}

	public static class SupersonicEvents
	{
		public static event Action onRewardedVideoInitSuccessEvent;
		public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
		public static event Action onRewardedVideoAdOpenedEvent;
		public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
		public static event Action onRewardedVideoAdClosedEvent;
		public static event Action<bool> onVideoAvailabilityChangedEvent;
		public static event Action onVideoStartEvent;
		public static event Action onVideoEndEvent;
		public static event Action<SupersonicError> onRewardedVideoShowFailEvent;
		public static event Action onInterstitialInitSuccessEvent;
		public static event Action<SupersonicError> onInterstitialInitFailedEvent;
		public static event Action onInterstitialReadyEvent;
		public static event Action<SupersonicError> onInterstitialLoadFailedEvent;
		public static event Action onInterstitialShowSuccessEvent;
		public static event Action<SupersonicError> onInterstitialShowFailedEvent;
		public static event Action onInterstitialClickEvent;
		public static event Action onInterstitialOpenEvent;
		public static event Action onInterstitialCloseEvent;

		internal static void Raise(Action e) { if (e != null) e(); }
		internal static void Raise<T>(Action<T> e, T arg) { if (e != null) e(arg); }

		internal static void RewardedInit(bool ok)
		{
			if (ok) { Raise(onRewardedVideoInitSuccessEvent); Raise(onVideoAvailabilityChangedEvent, Agent.HasVideo); }
			else Raise(onRewardedVideoInitFailEvent, new SupersonicError(501, "Missing app key"));
		}

		internal static void InterstitialInit(bool ok)
		{
			if (ok) Raise(onInterstitialInitSuccessEvent);
			else Raise(onInterstitialInitFailedEvent, new SupersonicError(501, "Missing app key"));
		}

		internal static void InterstitialLoaded(bool ok)
		{
			if (ok) Raise(onInterstitialReadyEvent);
			else Raise(onInterstitialLoadFailedEvent, new SupersonicError(509, "No ads to show"));
		}

		internal static void ShowFailed(bool video)
		{
			Raise(video ? onRewardedVideoShowFailEvent : onInterstitialShowFailedEvent, new SupersonicError(520, "No ad to show"));
		}

		internal static void Video(int step, string placement, bool closedEarly)
		{
			switch (step)
			{
				case 0: Raise(onRewardedVideoAdOpenedEvent); break;
				case 1: Raise(onVideoStartEvent); break;
				case 2: if (!closedEarly) Raise(onVideoEndEvent); break;
				case 3: if (!closedEarly) Raise(onRewardedVideoAdRewardedEvent, new SupersonicPlacement { PlacementName = placement }); break;
				default: Raise(onRewardedVideoAdClosedEvent); break;
			}
		}

		internal static void Interstitial(int step)
		{
			switch (step)
			{
				case 0: Raise(onInterstitialOpenEvent); break;
				case 1: Raise(onInterstitialShowSuccessEvent); break;
				default: Raise(onInterstitialCloseEvent); break;
			}
		}
	}

	public static class Agent
	{
		/// <summary>Switch the tests set: whether the network has a video to show.</summary>
		public static bool HasVideo = true;

		/// <summary>Switch the tests set: the next video is closed before its end.</summary>
		public static bool NextVideoClosedEarly;

		/// <summary>What was shown, for the host: "video PLACEMENT" or "interstitial PLACEMENT".</summary>
		public static string LastShown;

		static bool _started, _videoReady, _interstitialInit, _interstitialReady;

		public static void start() { _started = true; }
		/// <summary>
		/// These three do nothing in this stub; the real agent passes pause and resume on to the
		/// native SDK, and when told to track network state it changes video availability as the
		/// connection changes.
		/// </summary>
		public static void shouldTrackNetworkState(bool track) { }
		public static void onPause() { }
		public static void onResume() { }

		public static void initRewardedVideo(string appKey, string userId)
		{
			bool ok = _started && !string.IsNullOrEmpty(appKey);
			_videoReady = ok;
			EngineHost.Schedule(1, () => SupersonicEvents.RewardedInit(ok));
		}

		public static void initInterstitial(string appKey, string userId)
		{
			bool ok = _started && !string.IsNullOrEmpty(appKey);
			_interstitialInit = ok;
			EngineHost.Schedule(1, () => SupersonicEvents.InterstitialInit(ok));
		}

		public static bool isRewardedVideoAvailable() { return _videoReady && HasVideo; }

		public static void showRewardedVideo(string placement)
		{
			if (!isRewardedVideoAvailable())
			{
				EngineHost.Schedule(1, () => SupersonicEvents.ShowFailed(true));
				return;
			}
			LastShown = "video " + placement;
			Debug.Log("[Supersonic] showing rewarded video " + placement);
			bool closedEarly = NextVideoClosedEarly;
			NextVideoClosedEarly = false;
			for (int step = 0; step < 5; step++)
			{
				int s = step;
				EngineHost.Schedule(step + 1, () => SupersonicEvents.Video(s, placement, closedEarly));
			}
		}

		public static bool isInterstitialReady() { return _interstitialReady; }

		public static void loadInterstitial()
		{
			bool ok = _interstitialInit;
			EngineHost.Schedule(1, () =>
			{
				_interstitialReady = ok;
				SupersonicEvents.InterstitialLoaded(ok);
			});
		}

		public static void showInterstitial(string placement)
		{
			if (!_interstitialReady)
			{
				EngineHost.Schedule(1, () => SupersonicEvents.ShowFailed(false));
				return;
			}
			_interstitialReady = false;
			LastShown = "interstitial " + placement;
			Debug.Log("[Supersonic] showing interstitial " + placement);
			for (int step = 0; step < 3; step++)
			{
				int s = step;
				EngineHost.Schedule(step + 1, () => SupersonicEvents.Interstitial(s));
			}
		}
	}
}
