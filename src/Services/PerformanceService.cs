using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GarsaNor.Services
{
    /// <summary>
    /// The performance page's four tweaks: Game Mode, the Ultimate Performance power plan,
    /// "adjust for best performance" visual effects and the telemetry policy, with a backup of
    /// the values they replace. A write that fails is logged, never thrown.
    /// </summary>
    public static class PerformanceService
    {
        private const string GameBarPath = @"Software\Microsoft\GameBar";
        private const string VisualEffectsPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects";
        private const string DataCollectionPath = @"SOFTWARE\Policies\Microsoft\Windows\DataCollection";

        private const string BalancedScheme = "381b4222-f694-41f0-9685-ff5bb260df2e";
        private const string HighPerformanceScheme = "8c5e7fda-e8bf-4a96-9a85-cf48a2c3ae75";
        private const string UltimatePerformanceScheme = "e9a42b02-d5df-448d-aa00-03f14749eb61";

        /// <summary>VisualFXSetting: 0 lets Windows choose, 2 adjusts for best performance.</summary>
        private const int VisualEffectsWindowsChooses = 0, VisualEffectsBestPerformance = 2;

        public static bool IsGameModeEnabled()
        {
            // Windows treats a missing value as on.
            using var key = Registry.CurrentUser.OpenSubKey(GameBarPath);
            return (key?.GetValue("AutoGameModeEnabled") as int? ?? 1) == 1;
        }

        public static bool IsHighPerformancePowerPlan()
        {
            string active = GetActiveScheme();
            return active == HighPerformanceScheme || active == UltimatePerformanceScheme;
        }

        public static bool IsVisualEffectsDisabled() => ReadVisualEffects() == VisualEffectsBestPerformance;

        public static bool IsTelemetryDisabled() => ReadTelemetry() == 0;

        public static void SetGameMode(bool enable) => Write(nameof(SetGameMode), () =>
        {
            using var key = Registry.CurrentUser.CreateSubKey(GameBarPath, true);
            key.SetValue("AutoGameModeEnabled", enable ? 1 : 0, RegistryValueKind.DWord);
        });

        /// <summary>
        /// On makes Ultimate Performance active, adding it from its built-in template (under the
        /// template's own GUID) when the machine doesn't list it. Off returns to the backed-up
        /// scheme, else to Balanced.
        /// </summary>
        public static void SetPowerPlan(bool enable) => Write(nameof(SetPowerPlan), () =>
        {
            if (enable)
            {
                if (!RunPowerCfg("/list").Contains(UltimatePerformanceScheme, StringComparison.OrdinalIgnoreCase))
                    RunPowerCfg($"/duplicatescheme {UltimatePerformanceScheme} {UltimatePerformanceScheme}");
                RunPowerCfg($"/setactive {UltimatePerformanceScheme}");
            }
            else
            {
                string scheme = ConfigManager.Settings.HasPerformanceBackup && !string.IsNullOrEmpty(ConfigManager.Settings.BackupPowerScheme)
                    ? ConfigManager.Settings.BackupPowerScheme
                    : BalancedScheme;
                RunPowerCfg($"/setactive {scheme}");
            }
        });

        /// <summary>
        /// On adjusts for best performance; off returns to the backed-up value, else lets Windows
        /// choose.
        /// </summary>
        public static void SetVisualEffects(bool enable) => Write(nameof(SetVisualEffects), () =>
        {
            int value = enable ? VisualEffectsBestPerformance
                : ConfigManager.Settings.HasPerformanceBackup ? ConfigManager.Settings.BackupVisualEffects ?? VisualEffectsWindowsChooses
                : VisualEffectsWindowsChooses;
            using var key = Registry.CurrentUser.CreateSubKey(VisualEffectsPath, true);
            key.SetValue("VisualFXSetting", value, RegistryValueKind.DWord);
        });

        /// <summary>
        /// On sets the AllowTelemetry policy to 0; off returns to the backed-up value, else removes
        /// the policy value.
        /// </summary>
        public static void SetTelemetry(bool enable) => Write(nameof(SetTelemetry), () =>
        {
            int? value = enable ? 0 : ConfigManager.Settings.HasPerformanceBackup ? ConfigManager.Settings.BackupTelemetry : null;
            using var key = Registry.LocalMachine.CreateSubKey(DataCollectionPath, true);
            if (value.HasValue) key.SetValue("AllowTelemetry", value.Value, RegistryValueKind.DWord);
            else key.DeleteValue("AllowTelemetry", false);
        });

        public static void BackupCurrentSettings() => Write(nameof(BackupCurrentSettings), () =>
        {
            ConfigManager.Settings.BackupPowerScheme = GetActiveScheme();
            ConfigManager.Settings.BackupVisualEffects = ReadVisualEffects();
            ConfigManager.Settings.BackupTelemetry = ReadTelemetry();
            ConfigManager.Settings.HasPerformanceBackup = true;
            ConfigManager.Save();
        });

        /// <summary>
        /// Windows' defaults for all four tweaks; the backup is dropped first, so nothing restores
        /// it.
        /// </summary>
        public static void ResetToDefaults()
        {
            ConfigManager.Settings.HasPerformanceBackup = false;
            ConfigManager.Settings.BackupPowerScheme = null;
            ConfigManager.Settings.BackupVisualEffects = null;
            ConfigManager.Settings.BackupTelemetry = null;
            ConfigManager.Save();

            SetGameMode(true);
            SetPowerPlan(false);
            SetVisualEffects(false);
            SetTelemetry(false);
        }

        private static int? ReadVisualEffects()
        {
            using var key = Registry.CurrentUser.OpenSubKey(VisualEffectsPath);
            return key?.GetValue("VisualFXSetting") as int?;
        }

        private static int? ReadTelemetry()
        {
            using var key = Registry.LocalMachine.OpenSubKey(DataCollectionPath);
            return key?.GetValue("AllowTelemetry") as int?;
        }

        /// <summary>
        /// The active scheme's GUID, read from powercfg's answer (its wording is localized, the
        /// GUID is not); "" when powercfg can't be asked.
        /// </summary>
        private static string GetActiveScheme()
        {
            try
            {
                return Regex.Match(RunPowerCfg("/getactivescheme"), "[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}").Value.ToLowerInvariant();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "PerformanceService.GetActiveScheme");
                return "";
            }
        }

        private static string RunPowerCfg(string arguments)
        {
            var startInfo = new ProcessStartInfo("powercfg", arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("powercfg could not be started.");
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) throw new InvalidOperationException($"powercfg {arguments} exited with {process.ExitCode}: {output}");
            return output;
        }

        private static void Write(string context, Action write)
        {
            try { write(); }
            catch (Exception ex) { Logger.LogError(ex, "PerformanceService." + context); }
        }
    }
}
