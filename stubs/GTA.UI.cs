// Stand-in for the script host's GTA.UI namespace: the game's notifications, shown on standard output.
using System;

namespace GTA.UI
{
    public enum NotificationIcon
    {
    }

    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage = true)
        {
            Console.WriteLine($"Ticker: {message}");
        }

        public static void Show(NotificationIcon icon, string sender, string subject, string message, bool fadeIn = false, bool blinking = false)
        {
            Console.WriteLine($"Text message from {sender}, {subject}: {message}");
        }
    }
}
