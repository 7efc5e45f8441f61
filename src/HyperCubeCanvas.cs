/*
 * Each popup keeps its pending callback in a field: a display method stores it and shows the
 * popup, and the button handlers hide the popup, clear the field and then run the saved callback.
 * The message popup also records whether it raised the black screen, so that its button lowers the
 * screen only in that case. Instance stays null until Awake has run on the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The platform's canvas: black screen, message popup, rating popup, notification request popup and
/// cross promo. Its buttons call the public handlers below.
/// </summary>
public class HyperCubeCanvas : MonoBehaviour
{
	private const float BlackScreenFadeDuration = 0.25f;
	private const float MessageShowDelay = 0.5f;

	/// <summary>
	/// Awake overwrites this, so the last canvas to wake becomes the Instance.
	/// </summary>
	private static HyperCubeCanvas _instance;
	public static HyperCubeCanvas Instance
	{
		get { return _instance; }
	}

	public GameObject BlackScreen;
	public GameObject MessagePopup;
	public Text MessageText;
	public Text MessageButtonText;
	public RatingPopup RatingPopup;
	public RequestNotifsPopup RequestNotifsPopup;
	public GameObject CrossPromoPopup;

	private CallbackInvoker.EventCallback _messageCB;
	/// <summary>
	/// When a message is shown with enableBlackScreen false, its button leaves alone a black screen
	/// that something else raised.
	/// </summary>
	private bool _messageBlackScreen;
	private HyperCubePlatform.RewardedVideoCallback _ratingCB;
	private CallbackInvoker.EventCallback _requestNotifsCB;
	private HyperCubePlatform.AdDisplayCallback _crossPromoCB;

	void Awake()
	{
		_instance = this;
	}

	#region Black screen
	/// <summary>
	/// Shows the black screen, then calls back once it has faded in.
	/// </summary>
	public void EnableBlackScreen(CallbackInvoker.EventCallback callback)
	{
		BlackScreen.SetActive(true);
		if (callback != null)
		{
			// The callback runs BlackScreenFadeDuration (0.25 s) later. With a null callback, the
			// screen is shown and no timer is scheduled.
			CallbackInvoker.Instance.InvokeCallback(callback, null, BlackScreenFadeDuration);
		}
	}

	public void DisableBlackScreen()
	{
		BlackScreen.SetActive(false);
	}
	#endregion

	#region Message popup
	/// <summary>
	/// Shows a localized message; its button hides it and calls back.
	/// </summary>
	public void ShowMessagePopup(string messageKey, CallbackInvoker.EventCallback callback, string buttonKey = "ok_button", bool enableBlackScreen = true, bool skipShowDelay = false)
	{
		// A second message shown before the button is pressed replaces this callback, so the
		// earlier callback never runs.
		_messageCB = callback;
		_messageBlackScreen = enableBlackScreen;
		MessageText.text = LocalizationManager.Instance.Localize(messageKey);
		MessageButtonText.text = LocalizationManager.Instance.Localize(buttonKey);
		if (enableBlackScreen)
		{
			BlackScreen.SetActive(true);
		}

		if (skipShowDelay)
		{
			MessagePopup.SetActive(true);
		}
		else
		{
			// The popup appears 0.5 s later under the name "ShowMessagePopup", which lets the
			// button cancel it. Passing skipShowDelay shows it at once.
			CallbackInvoker.Instance.InvokeCallback(p => MessagePopup.SetActive(true), null, MessageShowDelay, "ShowMessagePopup");
		}
	}

	public void OnMessagePopupButtonClicked()
	{
		// Cancels a show that is still pending, so a delayed show cannot reopen the popup after it
		// has been answered.
		CallbackInvoker.Instance.CancelScheduledCallback("ShowMessagePopup");
		MessagePopup.SetActive(false);
		if (_messageBlackScreen)
		{
			DisableBlackScreen();
		}

		CallbackInvoker.EventCallback callback = _messageCB;
		// The field is cleared before the call, so a callback that opens another message keeps its
		// own callback. A second click does not run this callback again.
		_messageCB = null;
		if (callback != null)
		{
			callback(null);
		}
	}
	#endregion

	#region Rating popup
	public void DisplayRatingPopup(HyperCubePlatform.RewardedVideoCallback callback)
	{
		_ratingCB = callback;
		RatingPopup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Opens the rating page; the rating is no longer required for this version.
	/// </summary>
	public void OnRatingPopupRateClicked()
	{
		LocalRegistry registry = LocalRegistryManager.GetLocalRegistry();
		Application.OpenURL(registry.Config.RatingUrl);
		registry.LastRatedVersion = registry.LastPlayedVersion;
		LocalRegistryManager.SaveLocalRegistry();
		CloseRatingPopup(true);
	}

	public void OnRatingPopupCloseClicked()
	{
		CloseRatingPopup(false);
	}

	private void CloseRatingPopup(bool rated)
	{
		RatingPopup.gameObject.SetActive(false);
		HyperCubePlatform.RewardedVideoCallback callback = _ratingCB;
		_ratingCB = null;
		if (callback != null)
		{
			// The first argument is always true. The second is true only when the player pressed
			// rate, and false on close.
			callback(true, rated);
		}
	}
	#endregion

	#region Notifications request popup
	public void DisplayRequestNotifications(CallbackInvoker.EventCallback callback)
	{
		_requestNotifsCB = callback;
		RequestNotifsPopup.gameObject.SetActive(true);
	}

	public void AcceptRequestNotifications()
	{
		HyperCubePlatform.Instance.SetRequestForNotificationsStatus(RequestNotificationsStatus.AnsweredYes);
		HyperCubePlatform.Instance.EnableLocalNotifications();
		CloseRequestNotificationsPopup(true);
	}

	public void CloseRequestNotifications()
	{
		HyperCubePlatform.Instance.SetRequestForNotificationsStatus(RequestNotificationsStatus.AnsweredNo);
		CloseRequestNotificationsPopup(false);
	}

	private void CloseRequestNotificationsPopup(bool accepted)
	{
		RequestNotifsPopup.gameObject.SetActive(false);
		CallbackInvoker.EventCallback callback = _requestNotifsCB;
		_requestNotifsCB = null;
		if (callback != null)
		{
			// The callback receives whether the player accepted. Both answers store a status
			// before the popup closes.
			callback(accepted);
		}
	}
	#endregion

	#region Cross promo
	public bool IsCrossPromoAvailible
	{
		// Reading this loads the local registry on first use. A null or empty CrossPromoUrl makes
		// the cross promo unavailable.
		get { return !string.IsNullOrEmpty(LocalRegistryManager.GetLocalRegistry().Config.CrossPromoUrl); }
	}

	public void DisplayCrossPromo(HyperCubePlatform.AdDisplayCallback callback)
	{
		_crossPromoCB = callback;
		CrossPromoPopup.SetActive(true);
	}

	public void OnCrossPromoOpenClicked()
	{
		Application.OpenURL(LocalRegistryManager.GetLocalRegistry().Config.CrossPromoUrl);
		// After opening the link, this closes the popup and calls back exactly as a plain close
		// does.
		OnCrossPromoCloseClicked();
	}

	public void OnCrossPromoCloseClicked()
	{
		CrossPromoPopup.SetActive(false);
		HyperCubePlatform.AdDisplayCallback callback = _crossPromoCB;
		_crossPromoCB = null;
		if (callback != null)
		{
			// The callback gets true whether the player opened the link or closed the popup.
			callback(true);
		}
	}
	#endregion
}
