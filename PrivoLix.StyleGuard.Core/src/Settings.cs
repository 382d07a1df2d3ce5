namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// The running application; each start sets it before StyleGuardSystem is first used.
    /// </summary>
    public static class Settings
    {
        public static ApplicationType CurrentAppType { get; set; }
        public static double CurrentAppVersion { get; set; }

        public static bool IsOutlookApp
        {
            get { return CurrentAppType == ApplicationType.Outlook; }
        }
    }
}
