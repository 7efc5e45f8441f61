using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the engine would load: each object with its components and their fields set, then
/// activated, as the engine's scene loading does. Art is blank.
/// </summary>
public static class SceneBuilder
{
	/// <summary>
	/// The platform object, HyperCuberGO, with the canvas, its popups (hidden) and their buttons.
	/// </summary>
	public static GameObject BuildPlatform()
	{
		var root = new GameObject("HyperCuberGO");
		root.SetActive(false);
		root.AddComponent<HyperCubePlatform>();
		root.AddComponent<AdsMediationManager>();
		root.AddComponent<AchievementsManager>();
		root.AddComponent<CallbackInvoker>();
		root.AddComponent<AndroidNativeProxy>();
		var canvas = root.AddComponent<HyperCubeCanvas>();

		canvas.BlackScreen = Child(root, "BlackScreen");
		canvas.BlackScreen.AddComponent<Image>().color = Color.black;

		canvas.MessagePopup = Child(root, "MessagePopup");
		canvas.MessageText = Child(canvas.MessagePopup, "MessageText").AddComponent<Text>();
		GameObject messageButton = Button(canvas.MessagePopup, "MessageButton", canvas.OnMessagePopupButtonClicked);
		canvas.MessageButtonText = Child(messageButton, "Text").AddComponent<Text>();

		canvas.RatingPopup = Child(root, "RatingPopup").AddComponent<RatingPopup>();
		Button(canvas.RatingPopup.gameObject, "RateButton", canvas.OnRatingPopupRateClicked);
		Button(canvas.RatingPopup.gameObject, "RatingCloseButton", canvas.OnRatingPopupCloseClicked);

		canvas.RequestNotifsPopup = Child(root, "RequestNotifsPopup").AddComponent<RequestNotifsPopup>();
		Button(canvas.RequestNotifsPopup.gameObject, "NotifsYesButton", canvas.AcceptRequestNotifications);
		Button(canvas.RequestNotifsPopup.gameObject, "NotifsNoButton", canvas.CloseRequestNotifications);

		canvas.CrossPromoPopup = Child(root, "CrossPromoPopup");
		Button(canvas.CrossPromoPopup, "CrossPromoOpenButton", canvas.OnCrossPromoOpenClicked);
		Button(canvas.CrossPromoPopup, "CrossPromoCloseButton", canvas.OnCrossPromoCloseClicked);

		foreach (GameObject hidden in new[] { canvas.BlackScreen, canvas.MessagePopup, canvas.RatingPopup.gameObject, canvas.RequestNotifsPopup.gameObject, canvas.CrossPromoPopup })
		{
			hidden.SetActive(false);
		}
		root.SetActive(true);
		return root;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject Button(GameObject parent, string name, UnityAction onClick)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<Button>().onClick.AddListener(onClick);
		return go;
	}
}
