// Stand-in for the local notification plug-in: keeps the list of scheduled notifications.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Notification
{
	// "id delaySec message" per scheduled notification.
	public static List<string> scheduled = new List<string>();

	public static void ResetAllLocalNotifications() {
		scheduled.Clear();
		Engine.Report("notification", "reset all");
	}

	public static void RegisterLocalNotification(int id, double delaySec, string message) {
		string entry = id + " " + delaySec.ToString(CultureInfo.InvariantCulture) + " " + message;
		scheduled.Add(entry);
		Engine.Report("notification", entry);
	}
}
