using System;
using System.Linq;
using System.Management;

namespace GarsaNor.Services
{
    /// <summary>
    /// Hardware and Windows details, read through WMI.
    /// </summary>
    public class SystemInfoService
    {
        /// <summary>
        /// The edition's name, such as "Windows 11 Pro" (WMI's caption without "Microsoft ").
        /// </summary>
        public string GetOSName()
        {
            string caption = QueryFirst("SELECT Caption FROM Win32_OperatingSystem", "Caption");
            return caption.StartsWith("Microsoft ", StringComparison.OrdinalIgnoreCase) ? caption.Substring("Microsoft ".Length) : caption;
        }

        public string GetWindowsBuild() => QueryFirst("SELECT BuildNumber FROM Win32_OperatingSystem", "BuildNumber");

        public string GetCPUName() => QueryFirst("SELECT Name FROM Win32_Processor", "Name");

        public string GetGPUName() => QueryFirst("SELECT Name FROM Win32_VideoController", "Name");

        /// <summary>
        /// The installed memory: the capacity of all memory modules together.
        /// </summary>
        public string GetTotalRAM()
        {
            using var searcher = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory");
            using var results = searcher.Get();
            long total = results.Cast<ManagementBaseObject>().Sum(m => Convert.ToInt64(m["Capacity"]));
            return CleanerService.FormatBytes(total);
        }

        private static string QueryFirst(string query, string property)
        {
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            var first = results.Cast<ManagementBaseObject>().FirstOrDefault();
            return first?[property]?.ToString()?.Trim() ?? "";
        }
    }
}
