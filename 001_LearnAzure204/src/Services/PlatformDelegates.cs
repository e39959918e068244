using System;

namespace LearnAzure204.Services
{
    /// <summary>
    /// Set by the platform at start-up.
    /// </summary>
    public static class PlatformDelegates
    {
        /// <summary>
        /// Asks the user for notification permission; true when granted.
        /// </summary>
        public static Func<bool> AllowNotifications;

        /// <summary>
        /// True when notifications are already allowed.
        /// </summary>
        public static Func<bool> CheckNotifications;
    }
}
