using System.Collections.Generic;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// State shared by the forms and WebSocketManager for the signed-on session.
    /// </summary>
    public static class Globals
    {
        public static string globalUsername;
        public static string globalPassword;
        public static string globalToken;
        public static List<WebSocketManager.BuddyGroup> PendingBuddyListUpdate;
        public static NotifyIcon NotifyIcon;
        public static UpdateChecker.UpdateInfo AvailableUpdate;
    }
}
