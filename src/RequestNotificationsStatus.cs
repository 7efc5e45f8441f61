/// <summary>
/// The player's answer to the notification request popup.
/// </summary>
public enum RequestNotificationsStatus
{
	NotAsked,
	AnsweredYes,
	AnsweredNo
}
