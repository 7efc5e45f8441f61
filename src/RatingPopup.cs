/*
 * The Android back button on this popup calls the canvas's rating-close handler.
 */
using UnityEngine;

public class RatingPopup : MonoBehaviourPopup
{
	public override void HandleAndroidBackButton()
	{
		HyperCubeCanvas.Instance.OnRatingPopupCloseClicked();
	}
}
