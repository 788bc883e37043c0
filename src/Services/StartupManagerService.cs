using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace GarsaNor.Services
{
    /// <summary>
    /// Lists what starts with Windows (the Run keys and the Startup folders of the user and of the
    /// machine) and disables an item the way Windows' own startup list does: through its
    /// StartupApproved entry, which Windows' settings can turn on again.
    /// </summary>
    public class StartupManagerService
    {
        public class StartupItem
        {
            public string Name { get; set; } = string.Empty;
            /// <summary>Registered for all users (HKLM, the common Startup folder) rather than the current user.</summary>
            public bool IsMachineWide { get; set; }
            /// <summary>The StartupApproved subkey that governs it: "Run" or "StartupFolder".</summary>
            public string ApprovedKey { get; set; } = string.Empty;
            /// <summary>Its name under that key: the Run value's name or the shortcut's file name.</summary>
            public string EntryName { get; set; } = string.Empty;
        }

        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ApprovedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

        public List<StartupItem> GetStartupItems()
        {
            var items = new List<StartupItem>();
            foreach (bool machineWide in new[] { false, true })
            {
                using (var run = Root(machineWide).OpenSubKey(RunPath))
                {
                    foreach (string name in run?.GetValueNames() ?? Array.Empty<string>())
                        items.Add(new StartupItem { Name = name, IsMachineWide = machineWide, ApprovedKey = "Run", EntryName = name });
                }

                string folder = Environment.GetFolderPath(machineWide ? Environment.SpecialFolder.CommonStartup : Environment.SpecialFolder.Startup);
                if (Directory.Exists(folder))
                {
                    foreach (string shortcut in Directory.GetFiles(folder, "*.lnk"))
                        items.Add(new StartupItem { Name = Path.GetFileNameWithoutExtension(shortcut), IsMachineWide = machineWide, ApprovedKey = "StartupFolder", EntryName = Path.GetFileName(shortcut) });
                }
            }
            items.RemoveAll(IsDisabled);
            return items;
        }

        /// <summary>
        /// Writes the disabled mark (first byte odd, then the time of disabling as a FILETIME).
        /// False when it can't be written, as for a machine-wide item without administrator rights.
        /// </summary>
        public bool DisableItem(StartupItem item)
        {
            try
            {
                using var key = Root(item.IsMachineWide).CreateSubKey(ApprovedPath + item.ApprovedKey, true);
                var mark = new byte[12];
                mark[0] = 0x03;
                BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()).CopyTo(mark, 4);
                key.SetValue(item.EntryName, mark, RegistryValueKind.Binary);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"StartupManagerService.DisableItem ({item.Name})");
                return false;
            }
        }

        private static RegistryKey Root(bool machineWide) => machineWide ? Registry.LocalMachine : Registry.CurrentUser;

        /// <summary>
        /// Windows marks an enabled entry with an even first byte (02, 06) and a disabled one with
        /// an odd first byte (03).
        /// </summary>
        private static bool IsDisabled(StartupItem item)
        {
            using var key = Root(item.IsMachineWide).OpenSubKey(ApprovedPath + item.ApprovedKey);
            return key?.GetValue(item.EntryName) is byte[] mark && mark.Length > 0 && (mark[0] & 1) == 1;
        }
    }
}
