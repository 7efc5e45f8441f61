using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades the master volume off while an ad plays, and back on.
/// </summary>
public class SoundsManager
{
	private const float FadeDuration = 0.3f;

	private static SoundsManager _instance = new SoundsManager();
	public static SoundsManager Instance
	{
		get { return _instance; }
	}

	private Tween _fade;

	public void FadeOffMasterVolume()
	{
		FadeMasterVolume(0);
	}

	public void FadeOnMasterVolume()
	{
		FadeMasterVolume(1);
	}

	private void FadeMasterVolume(float volume)
	{
		if (_fade != null)
		{
			_fade.Kill();
		}
		_fade = DOTween.To(() => AudioListener.volume, v => AudioListener.volume = v, volume, FadeDuration).SetEase(Ease.Linear);
	}
}
