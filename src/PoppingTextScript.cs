/*
 * Sets a text colour and, when blinking is on, swaps it with yellow every tenth of a second in
 * Update.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class PoppingTextScript : MonoBehaviour
{
	private Text textComponent;

	private bool _blink;
	private Color _color;
	private Color _blinkColor = new Color(1, 1, 0);
	private float _lastBlink;
	private bool _blinking;

	void Update()
	{
		if (_blink)
		{
			_lastBlink += Time.deltaTime;
			if (_lastBlink >= 0.1f)
			{
				textComponent.color = _blinking ? _color : _blinkColor;
				_blinking = !_blinking;
				_lastBlink = 0;
			}
		}
	}

	public void SetColor(Color color, bool blink)
	{
		// The Text child is looked up here, so SetColor has to run before blinking can start;
		// until then textComponent is null.
		ResolveComponents();

		_blink = blink;
		_color = color;
		textComponent.color = _color;
	}

	private void ResolveComponents()
	{
		textComponent = HypercubeUtils.FindComponent<Text>(gameObject, "Text");
	}
}
