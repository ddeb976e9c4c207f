/*
 * Holds the application's fixed version numbers and formats them as a full four-part string and a
 * shorter display string.
 */
using System;

namespace RetroInstantMessenger
{
    public static class AppVersion
    {
        public static int Major { get; } = 1;
        public static int Minor { get; } = 4;
        public static int Patch { get; } = 0;

        public static int BuildNumber { get; } = 10;

        public static DateTime BuildDate { get; } = DateTime.Now;

        public static string FullVersion => $"{Major}.{Minor}.{Patch}.{BuildNumber}";

        public static string DisplayVersion => $"v{Major}.{Minor}.{Patch}";
    }
}
