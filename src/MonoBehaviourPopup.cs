using UnityEngine;

/// <summary>
/// A popup of the canvas. The Android back button is handed to it while it is shown.
/// </summary>
public class MonoBehaviourPopup : MonoBehaviour
{
	protected virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			HandleAndroidBackButton();
		}
	}

	public virtual void HandleAndroidBackButton()
	{
		gameObject.SetActive(false);
	}
}
