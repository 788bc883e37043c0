using System;

namespace GarsaNor.Services
{
    /// <summary>
    /// Everything the app remembers between runs; the initial values are the first-launch defaults.
    /// </summary>
    public class AppSettings
    {
        // Cleaning choices
        public bool IsTempChecked { get; set; } = true;
        public bool IsCacheChecked { get; set; } = true;
        public bool IsRecycleBinChecked { get; set; } = true;
        public bool IsPrefetchChecked { get; set; }
        public bool IsDownloadsChecked { get; set; }
        public bool IsHistoryChecked { get; set; }
        public bool RememberChoice { get; set; }
        public bool DontAskAgain { get; set; }

        // Auto tasks
        public bool IsAutoCleanEnabled { get; set; }
        public bool IsNotificationsEnabled { get; set; } = true;
        public bool RunOnStartup { get; set; }
        public bool StartMinimized { get; set; }
        public bool MinimizeToTray { get; set; }
        public bool IsWindowedMode { get; set; }

        // Stamps and counters
        public DateTime LastAutoCleanTime { get; set; }
        public DateTime LastReminderTime { get; set; }
        public long TotalBytesCleanedAllTime { get; set; }
        public int CleanCount { get; set; }
        public bool HasRatedApp { get; set; }
        public bool IsFirstLaunch { get; set; } = true;

        // Appearance
        public string Language { get; set; } = "en-US";
        public string Theme { get; set; } = "Blue";
        public string ThemeMode { get; set; } = "Light";

        // Performance backup: the values before the page's tweaks, restored when a mode is turned off
        public bool HasPerformanceBackup { get; set; }
        public string? BackupPowerScheme { get; set; }
        public int? BackupVisualEffects { get; set; }
        public int? BackupTelemetry { get; set; }
    }
}
