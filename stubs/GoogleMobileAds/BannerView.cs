// Stand-in for the Google Mobile Ads SDK banner (GoogleMobileAds.Api): nothing is drawn; a banner loads a
// frame later when its unit id is a valid ad unit id, and fails otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message;
	}

	public class AdRequest
	{
		public List<string> TestDevices = new List<string>();

		public class Builder
		{
			readonly AdRequest _request = new AdRequest();

			public Builder AddTestDevice(string deviceId)
			{
				_request.TestDevices.Add(deviceId);
				return this;
			}

			public AdRequest Build() { return _request; }
		}
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		/// <summary>The banner on screen, for the host.</summary>
		public static BannerView Shown;

		public readonly string AdUnitId;
		bool _destroyed;

		public BannerView(string adUnitId, AdSize size, AdPosition position) { AdUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			bool valid = AdUnitId != null && AdUnitId.StartsWith("ca-app-pub-") && AdUnitId.Contains("/");
			EngineHost.Schedule(1, () =>
			{
				if (_destroyed) return;
				if (valid && OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
				if (!valid && OnAdFailedToLoad != null) OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "Invalid ad unit id " + AdUnitId });
			});
		}

		public void Show()
		{
			Shown = this;
			Debug.Log("[AdMob] banner " + AdUnitId + " shown");
		}

		public void Hide()
		{
			if (Shown == this) Shown = null;
		}

		public void Destroy()
		{
			Hide();
			_destroyed = true;
		}
	}
}
