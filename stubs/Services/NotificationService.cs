// Stand-in for the local notification service behind PluginMgr: scheduled and received notifications
// are kept in lists.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class NotificationService
    {
        public static readonly List<(DateTime time, string message)> scheduled = new List<(DateTime, string)>();
        public static readonly List<string> received = new List<string>();

        public static void Schedule(DateTime time, string message) { scheduled.Add((time, message)); }
        public static void CancelAll() { scheduled.Clear(); }
        public static void ClearReceived() { received.Clear(); }
    }
}
