using System;

/// <summary>
/// A local notification: that many days after it was made, at a time of day ("H:M").
/// </summary>
public class LocalNotificationModel
{
	public string Id;
	public string Title;
	public string BodyMessage;
	public int NumberOfDaysBeforeNotif;
	public string timeOfNotification = "0:0";
	public DateTime CreationDate = DateTime.Now;

	/// <summary>
	/// Seconds from now until the notification; zero or less when it is past.
	/// </summary>
	public int GetSecondsBeforeNotif()
	{
		string[] time = timeOfNotification.Split(':');
		DateTime dueDate = CreationDate.Date.AddDays(NumberOfDaysBeforeNotif).AddHours(int.Parse(time[0])).AddMinutes(int.Parse(time[1]));
		return (int)Math.Floor((dueDate - DateTime.Now).TotalSeconds);
	}
}
