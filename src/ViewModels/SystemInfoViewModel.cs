/*
 * Backs a system information page. Operating system and hardware details are read once at
 * construction, while CPU, RAM, disk usage and the all-time cleaned total are refreshed every two
 * seconds by a dispatcher timer. Both parts read through SystemInfoService and CleanerService and
 * log failures instead of throwing.
 */
using System;
using GarsaNor.Helpers;
using GarsaNor.Services;
using System.Windows.Threading;

namespace GarsaNor.ViewModels
{
    public class SystemInfoViewModel : BindableBase
    {
        private readonly SystemInfoService _systemInfoService;
        private readonly CleanerService _cleanerService;
        /// <summary>
        /// Kept as a field so the view model holds its two-second timer.
        /// </summary>
        private readonly DispatcherTimer _timer;

        private string _osName = "Loading...";
        public string OsName { get => _osName; set => SetProperty(ref _osName, value); }

        private string _osBuild = "";
        public string OsBuild { get => _osBuild; set => SetProperty(ref _osBuild, value); }

        private string _cpuName = "Loading...";
        public string CpuName { get => _cpuName; set => SetProperty(ref _cpuName, value); }

        private string _gpuName = "Loading...";
        public string GpuName { get => _gpuName; set => SetProperty(ref _gpuName, value); }

        private string _totalRam = "Loading...";
        public string TotalRam { get => _totalRam; set => SetProperty(ref _totalRam, value); }

        private double _cpuUsage;
        public double CpuUsage { get => _cpuUsage; set => SetProperty(ref _cpuUsage, value); }

        private double _ramUsage;
        public double RamUsage { get => _ramUsage; set => SetProperty(ref _ramUsage, value); }

        private double _diskUsagePercentage;
        public double DiskUsagePercentage { get => _diskUsagePercentage; set => SetProperty(ref _diskUsagePercentage, value); }

        private string _diskInfoStr = "";
        public string DiskInfoStr { get => _diskInfoStr; set => SetProperty(ref _diskInfoStr, value); }

        /// <summary>
        /// Computed on each read, so it updates only when notified, which happens on every timer
        /// tick and on SettingsChanged.
        /// </summary>
        public string TotalCleanedAllTimeStr => CleanerService.FormatBytes(ConfigManager.Settings.TotalBytesCleanedAllTime);

        public SystemInfoViewModel()
        {
            _systemInfoService = new SystemInfoService();
            _cleanerService = new CleanerService();

            // Statik bilgileri 1 kere çek
            LoadStaticInfo();
            // Dynamic values are filled once right away so they do not wait for the first
            // two-second tick.
            UpdateDynamicInfo();

            // Dinamik bilgiler için Timer (2 sn)
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += (s, e) => UpdateDynamicInfo();
            _timer.Start();

            ConfigManager.SettingsChanged += OnSettingsChanged;
        }

        private void LoadStaticInfo()
        {
            // One failing call skips the remaining assignments, so those fields keep their
            // Loading... text.
            try
            {
                OsName = _systemInfoService.GetOSName();
                OsBuild = "Build " + _systemInfoService.GetWindowsBuild();
                CpuName = _systemInfoService.GetCPUName();
                GpuName = _systemInfoService.GetGPUName();
                TotalRam = _systemInfoService.GetTotalRAM();
            }
            catch (Exception ex) { Logger.LogError(ex, nameof(SystemInfoViewModel) + "." + nameof(LoadStaticInfo)); }
        }

        private void OnSettingsChanged()
        {
            OnPropertyChanged(nameof(TotalCleanedAllTimeStr));
        }

        private void UpdateDynamicInfo()
        {
            try
            {
                CpuUsage = _cleanerService.GetCpuUsagePercentage();
                RamUsage = _cleanerService.GetRamUsagePercentage();

                var driveInfo = _cleanerService.GetMainDriveInfo();
                // A zero total skips the update and keeps the previous disk values. Example: 500
                // GB total and 125 GB free gives 75% used and a used figure of 375 GB. The "C:"
                // label is fixed text, whatever drive GetMainDriveInfo reports.
                if (driveInfo.totalBytes > 0)
                {
                    long used = driveInfo.totalBytes - driveInfo.freeBytes;
                    DiskUsagePercentage = 100.0 - ((double)driveInfo.freeBytes / driveInfo.totalBytes * 100.0);
                    DiskInfoStr = $"C: {CleanerService.FormatBytes(used)} / {CleanerService.FormatBytes(driveInfo.totalBytes)}";
                }

                OnPropertyChanged(nameof(TotalCleanedAllTimeStr));
            }
            catch (Exception ex) { Logger.LogError(ex, nameof(SystemInfoViewModel) + "." + nameof(UpdateDynamicInfo)); }
        }
    }
}
