using System;

/// <summary>
/// A local notification: that many days after the first time of day ("H:M") at or after its making.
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
		DateTime dueDate = CreationDate.Date.AddHours(int.Parse(time[0])).AddMinutes(int.Parse(time[1]));
		if (dueDate < CreationDate) dueDate = dueDate.AddDays(1);
		dueDate = dueDate.AddDays(NumberOfDaysBeforeNotif);
		return (int)Math.Floor((dueDate - DateTime.Now).TotalSeconds);
	}
}
