/*
 * Stretches the bar's RectTransform to FullWidth times Value and scales a dents child so that
 * NumDents marks span the full width.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour {

	public Transform DentsTransform;
	public float FullWidth = 100;

	float _numDents = 5;
	public float NumDents
	{
		get
		{
			return _numDents;
		}

		set
		{
			_numDents = value;

			UpdateVisual();
		}
	}

	/// <summary>
	/// Starting at -1 means any first assignment, even 0, differs and triggers a redraw.
	/// </summary>
	float _value = -1;
	public float Value
	{
		get
		{
			return _value;
		}

		set
		{
			if (_value != value)
			{
				_value = value;

				UpdateVisual();
			}
		}
	}

	public void UpdateVisual()
	{
		float width = FullWidth * _value;

		Vector3 newOffset = (transform as RectTransform).offsetMax;
		Vector3 newLeft = (transform as RectTransform).offsetMin;

		newOffset.x = newLeft.x + width;

		(transform as RectTransform).offsetMax = newOffset;

		if (DentsTransform != null)
		{
			// Uses 64 units per dent. With FullWidth 100 and 5 dents the scale is 100/320 =
			// 0.3125, and the child width becomes 320, which spans 100 once scaled.
			float tilingFactor = FullWidth / (64 * NumDents);
			DentsTransform.localScale = new Vector3(tilingFactor, 1, 1);

			Vector3 denOffset = (DentsTransform as RectTransform).offsetMax;
			denOffset.x = (DentsTransform as RectTransform).offsetMin.x + FullWidth / tilingFactor;

			(DentsTransform as RectTransform).offsetMax = denOffset;
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
