/*
 * The Android back button on this popup closes the notification request through the canvas.
 */
using UnityEngine;

public class RequestNotifsPopup : MonoBehaviourPopup
{
	public override void HandleAndroidBackButton()
	{
		HyperCubeCanvas.Instance.CloseRequestNotifications();
	}
}
