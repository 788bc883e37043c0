/*
 * Backs the home screen of a disk cleaner. It measures six cleanable categories (temp files,
 * browser cache, recycle bin, prefetch, downloads and browser history), lets the user pick which
 * ones to clean, and runs the cleanup. The check-box setters feed UpdateTotal, which turns the
 * cached byte counts into the headline total, and they also persist the choices through
 * ConfigManager. ScanSizesAsync fills those cached counts. ExecuteClean rescans, cleans each
 * selected category through CleanerService, rescans again and records the difference as the bytes
 * cleaned. Turning on downloads or history first goes through a timed confirmation overlay, and
 * the view model also drives result, rating and navigation actions plus a two-second CPU and RAM
 * refresh.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using GarsaNor.Helpers;
using GarsaNor.Services;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;
using System.Windows.Controls;

namespace GarsaNor.ViewModels
{
    public class HomeViewModel : BindableBase
    {
        /// <summary>
        /// Each instance creates its own services in the constructor; nothing is passed in from
        /// outside.
        /// </summary>
        private readonly CleanerService _cleanerService;
        private readonly SystemInfoService _systemInfoService;
        private readonly HistoryService _historyService;

        private string _totalSizeText = "";
        public string TotalSizeText { get => _totalSizeText; set => SetProperty(ref _totalSizeText, value); }

        /// <summary>
        /// Byte counts from the latest scan. They stay zero until the first ScanSizesAsync
        /// finishes, and ScanSizesAsync is the only place that writes them.
        /// </summary>
        private long _tempSize, _cacheSize, _recycleBinSize, _prefetchSize, _downloadsSize, _historySize;
        /// <summary>
        /// These strings are computed on every read, so a new count becomes visible only when
        /// ScanSizesAsync raises PropertyChanged for these names.
        /// </summary>
        public string TempSizeStr => CleanerService.FormatBytes(_tempSize);
        public string CacheSizeStr => CleanerService.FormatBytes(_cacheSize);
        public string RecycleBinSizeStr => CleanerService.FormatBytes(_recycleBinSize);
        public string PrefetchSizeStr => CleanerService.FormatBytes(_prefetchSize);
        public string DownloadsSizeStr => CleanerService.FormatBytes(_downloadsSize);
        public string HistorySizeStr => CleanerService.FormatBytes(_historySize);

        /// <summary>
        /// LoadSettings writes these fields directly at construction, which skips the warning
        /// overlay, UpdateTotal and saving.
        /// </summary>
        private bool _isTempChecked, _isCacheChecked, _isRecycleBinChecked, _isPrefetchChecked, _isDownloadsChecked, _isHistoryChecked;
        private bool _isRememberChoice = false;
        private bool _isDontAskAgain = false;

        /// <summary>
        /// SetProperty runs before the total and the save, so both of them see the new value of the
        /// check box.
        /// </summary>
        public bool IsTempChecked { get => _isTempChecked; set { SetProperty(ref _isTempChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); } }
        public bool IsCacheChecked { get => _isCacheChecked; set { SetProperty(ref _isCacheChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); } }
        public bool IsRecycleBinChecked { get => _isRecycleBinChecked; set { SetProperty(ref _isRecycleBinChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); } }
        public bool IsPrefetchChecked { get => _isPrefetchChecked; set { SetProperty(ref _isPrefetchChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); } }
        
        public bool IsDownloadsChecked 
        { 
            get => _isDownloadsChecked; 
            set 
            { 
                // Turning the box on leaves the field unchanged here. The warning overlay opens,
                // and the field becomes true only if the user confirms after the countdown, so a
                // cancelled warning leaves it false. The callback raises PropertyChanged itself
                // because it bypasses SetProperty.
                if (value == true && _isDownloadsChecked == false) // Kullanıcı işaretlemek istiyor
                {
                    ShowSecurityWarning("StrDownloads", () => {
                        _isDownloadsChecked = true;
                        OnPropertyChanged(nameof(IsDownloadsChecked));
                        UpdateTotal(); SaveSettingsIfRemembered();
                    });
                }
                else // Kullanıcı işareti kaldırıyor veya doğrudan setliyor
                {
                    // Unchecking, or setting a value while the field is already true, needs no
                    // confirmation.
                    SetProperty(ref _isDownloadsChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); 
                }
            } 
        }
        
        public bool IsHistoryChecked 
        { 
            get => _isHistoryChecked; 
            set 
            { 
                // Same confirmation path as IsDownloadsChecked, using the browser-history title
                // key.
                if (value == true && _isHistoryChecked == false) // Kullanıcı işaretlemek istiyor
                {
                    ShowSecurityWarning("StrBrowserHistory", () => {
                        _isHistoryChecked = true;
                        OnPropertyChanged(nameof(IsHistoryChecked));
                        UpdateTotal(); SaveSettingsIfRemembered();
                    });
                }
                else // İşareti kaldırıyor veya ayardan ayarlıyor
                {
                    SetProperty(ref _isHistoryChecked, value); UpdateTotal(); SaveSettingsIfRemembered(); 
                }
            } 
        }
        /// <summary>
        /// Both flags also go through the save check, so turning remembering on writes the current
        /// choices immediately.
        /// </summary>
        public bool IsRememberChoice { get => _isRememberChoice; set { SetProperty(ref _isRememberChoice, value); SaveSettingsIfRemembered(); } }
        public bool IsDontAskAgain { get => _isDontAskAgain; set { SetProperty(ref _isDontAskAgain, value); SaveSettingsIfRemembered(); } }
        /// <summary>
        /// Copies saved choices straight into the backing fields, so no warning, save, total update
        /// or change notification runs. The first total shown comes from the initial scan.
        /// </summary>
        private void LoadSettings()
        {
            _isTempChecked = ConfigManager.Settings.IsTempChecked;
            _isCacheChecked = ConfigManager.Settings.IsCacheChecked;
            _isPrefetchChecked = ConfigManager.Settings.IsPrefetchChecked;
            _isRecycleBinChecked = ConfigManager.Settings.IsRecycleBinChecked;
            _isDownloadsChecked = ConfigManager.Settings.IsDownloadsChecked;
            _isHistoryChecked = ConfigManager.Settings.IsHistoryChecked;
            _isRememberChoice = ConfigManager.Settings.RememberChoice;
            _isDontAskAgain = ConfigManager.Settings.DontAskAgain;
        }

        /// <summary>
        /// Saves every choice whenever remember is on, so a single toggle persists the whole set;
        /// the change that turns it off is written too, and after that nothing is.
        /// </summary>
        private void SaveSettingsIfRemembered()
        {
            if (IsRememberChoice || ConfigManager.Settings.RememberChoice)
            {
                ConfigManager.Settings.IsTempChecked = IsTempChecked;
                ConfigManager.Settings.IsCacheChecked = IsCacheChecked;
                ConfigManager.Settings.IsPrefetchChecked = IsPrefetchChecked;
                ConfigManager.Settings.IsRecycleBinChecked = IsRecycleBinChecked;
                ConfigManager.Settings.IsDownloadsChecked = IsDownloadsChecked;
                ConfigManager.Settings.IsHistoryChecked = IsHistoryChecked;
                ConfigManager.Settings.RememberChoice = IsRememberChoice;
                ConfigManager.Settings.DontAskAgain = IsDontAskAgain;
                ConfigManager.Save();
            }
        }

        private bool _isCleaning = false;
        private string _statusMessage = "";
        private double _cpuUsage;
        private double _ramUsage;
        private string _diskSpace = "0/0 GB";

        public bool IsCleaning { get => _isCleaning; set => SetProperty(ref _isCleaning, value); }
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }
        public double CpuUsage { get => _cpuUsage; set => SetProperty(ref _cpuUsage, value); }
        public double RamUsage { get => _ramUsage; set => SetProperty(ref _ramUsage, value); }
        public string DiskSpace { get => _diskSpace; set => SetProperty(ref _diskSpace, value); }

        private void StartStatsTimer()
        {
            // CPU and RAM refresh every two seconds on the dispatcher thread. The disk line below
            // is read once here and otherwise only after a clean.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                CpuUsage = _cleanerService.GetCpuUsagePercentage();
                RamUsage = _cleanerService.GetRamUsagePercentage();
            };
            timer.Start();

            var mainDrive = _cleanerService.GetMainDriveInfo();
            DiskSpace = CleanerService.FormatBytes(mainDrive.freeBytes) + " / " + CleanerService.FormatBytes(mainDrive.totalBytes);
        }

        private bool _isDialogVisible = false;
        public bool IsDialogVisible { get => _isDialogVisible; set => SetProperty(ref _isDialogVisible, value); }

        private string _dialogMessage = "";
        public string DialogMessage { get => _dialogMessage; set => SetProperty(ref _dialogMessage, value); }

        /// <summary>
        /// Rebuilt on each read from the all-time counter, and the resource string needs a {0}
        /// placeholder for the formatted size. Code that changes the counter must raise
        /// PropertyChanged for this name.
        /// </summary>
        public string TotalCleanedAllTimeStr =>
            string.Format(GetRes("StrTotalLabel", "Toplam: {0}"), CleanerService.FormatBytes(ConfigManager.Settings.TotalBytesCleanedAllTime));

        public bool IsAdmin => SecurityUtils.IsAdmin();

        private ICommand? _closeDialogCommand;
        public ICommand CloseDialogCommand => _closeDialogCommand ??= new RelayCommand(() => IsDialogVisible = false);
        
        // Security Warning
        private bool _isSecurityWarningVisible = false;
        public bool IsSecurityWarningVisible { get => _isSecurityWarningVisible; set => SetProperty(ref _isSecurityWarningVisible, value); }
        
        private int _securityCountdown = 0;
        public int SecurityCountdown { get => _securityCountdown; set => SetProperty(ref _securityCountdown, value); }
        
        private string _securityWarningTitle = "";
        public string SecurityWarningTitle { get => _securityWarningTitle; set => SetProperty(ref _securityWarningTitle, value); }
        
        /// <summary>
        /// _pendingAction holds the callback of the latest warning. _securityWarningId increments
        /// on every opening so an older countdown loop can tell it has been replaced.
        /// </summary>
        private Action? _pendingAction;
        private int _securityWarningId = 0;

        /// <summary>
        /// Opens the warning with a three-second countdown, ticking once a second down to 0.
        /// Confirm does nothing until it reaches 0. Opening another warning before this one ends
        /// stops the earlier loop, so only the newest one counts down.
        /// </summary>
        private async void ShowSecurityWarning(string resourceKey, Action onConfirm)
        {
            SecurityWarningTitle = GetRes(resourceKey, "Folder");
            _pendingAction = onConfirm;
            SecurityCountdown = 3;
            IsSecurityWarningVisible = true;
            // Cancelling does not change the id, so a hidden warning's loop keeps counting down to
            // zero in the background.
            int warningId = ++_securityWarningId;
            
            while (SecurityCountdown > 0)
            {
                await Task.Delay(1000);
                if (warningId != _securityWarningId) return;
                SecurityCountdown--;
            }
        }

        private ICommand? _confirmSecurityCommand;
        public ICommand ConfirmSecurityCommand => _confirmSecurityCommand ??= new RelayCommand(() => {
            // Pressing before the countdown ends is ignored rather than disabled. When accepted,
            // the overlay closes first and then the pending callback sets the guarded check box.
            if (SecurityCountdown == 0)
            {
                IsSecurityWarningVisible = false;
                _pendingAction?.Invoke();
            }
        });
        
        private ICommand? _cancelSecurityCommand;
        /// <summary>
        /// Only hides the overlay; the pending callback does not run, so the guarded check box
        /// stays unchecked.
        /// </summary>
        public ICommand CancelSecurityCommand => _cancelSecurityCommand ??= new RelayCommand(() => {
            IsSecurityWarningVisible = false;
        });

        // Rate Our App Dialog
        private bool _isRateDialogVisible = false;
        public bool IsRateDialogVisible { get => _isRateDialogVisible; set => SetProperty(ref _isRateDialogVisible, value); }

        private ICommand? _closeRateCommand;
        public ICommand CloseRateCommand => _closeRateCommand ??= new RelayCommand(() => IsRateDialogVisible = false);

        private ICommand? _confirmRateCommand;
        /// <summary>
        /// Marks the app as rated and saves before opening the store page through the shell. A
        /// failed launch is swallowed, so the flag stays set either way.
        /// </summary>
        public ICommand ConfirmRateCommand => _confirmRateCommand ??= new RelayCommand(() => {
            IsRateDialogVisible = false;
            ConfigManager.Settings.HasRatedApp = true;
            ConfigManager.Save();
            try { Process.Start(new ProcessStartInfo("https://apps.microsoft.com/detail/YOUR_STORE_APP_ID?hl=tr-TR&gl=TR") { UseShellExecute = true }); } catch { }
        });

        private ICommand? _cleanCommand;
        /// <summary>
        /// CanExecute reads IsCleaning, and ExecuteClean calls RaiseCanExecuteChanged around each
        /// change so bound buttons re-query it.
        /// </summary>
        public ICommand CleanCommand => _cleanCommand ??= new RelayCommand(ExecuteClean, () => !IsCleaning);

        /// <summary>
        /// Sums only the checked categories' cached sizes. Example: temp 200 MB and cache 50 MB
        /// checked, others off, gives 250 MB plus the click-to-clean text; with nothing checked, or
        /// all checked sizes zero, the nothing-to-clean text is shown.
        /// </summary>
        private void UpdateTotal()
        {
            long total = 0;
            if (IsTempChecked) total += _tempSize;
            if (IsCacheChecked) total += _cacheSize;
            if (IsRecycleBinChecked) total += _recycleBinSize;
            if (IsPrefetchChecked) total += _prefetchSize;
            if (IsDownloadsChecked) total += _downloadsSize;
            if (IsHistoryChecked) total += _historySize;

            if (total == 0)
                TotalSizeText = GetRes("StrNothingToClean", "Nothing to clean");
            else
                TotalSizeText = CleanerService.FormatBytes(total) + " " + GetRes("StrClickToClean", "click to clean");
        }

        /// <summary>
        /// Adds the Default profile's target whenever the user-data folder exists, without checking
        /// that the target itself exists, plus one entry per folder matching "Profile *". Default
        /// and Profile 1 give two paths. Errors while listing are swallowed and keep the entries
        /// added so far.
        /// </summary>
        private void AddChromeBasedProfiles(List<string> paths, string userDataPath, string targetFolder)
        {
            try
            {
                if (Directory.Exists(userDataPath))
                {
                    paths.Add(Path.Combine(userDataPath, "Default", targetFolder));
                    foreach (string profileDir in Directory.GetDirectories(userDataPath, "Profile *"))
                        paths.Add(Path.Combine(profileDir, targetFolder));
                }
            }
            catch { }
        }

        private List<string> GetBrowserCachePaths()
        {
            List<string> paths = new();
            string localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            AddChromeBasedProfiles(paths, Path.Combine(localApp, @"Google\Chrome\User Data"), @"Cache");
            AddChromeBasedProfiles(paths, Path.Combine(localApp, @"Microsoft\Edge\User Data"), @"Cache");

            // Firefox gets a cache2 entry for every folder under Profiles, with the same
            // swallowed-error handling.
            string ffPath = Path.Combine(localApp, @"Mozilla\Firefox\Profiles");
            try {
                if (Directory.Exists(ffPath))
                    foreach (string p in Directory.GetDirectories(ffPath))
                        paths.Add(Path.Combine(p, "cache2"));
            } catch { }

            return paths;
        }

        private List<string> GetBrowserHistoryPaths()
        {
            List<string> paths = new();
            string localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // History paths come only from Chrome and Edge profiles; Firefox is not included here.
            AddChromeBasedProfiles(paths, Path.Combine(localApp, @"Google\Chrome\User Data"), "History");
            AddChromeBasedProfiles(paths, Path.Combine(localApp, @"Microsoft\Edge\User Data"), "History");

            return paths;
        }

        /// <summary>
        /// Starts every size query at once and awaits them together, so the wait is as long as the
        /// slowest query. If any query faults, WhenAll throws before the fields are written, so the
        /// previous sizes remain.
        /// </summary>
        private async Task ScanSizesAsync()
        {
            StatusMessage = GetRes("StrCalculating", "Calculating...");
            TotalSizeText = GetRes("StrCalculating", "Calculating...");
            
            string tempPath      = Path.GetTempPath();
            string prefetchPath  = _cleanerService.GetPrefetchPath();
            string downloadsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            
            var tTemp      = _cleanerService.GetFolderSizeAsync(tempPath);
            var tPrefetch  = _cleanerService.GetFolderSizeAsync(prefetchPath);
            var tRecycle   = _cleanerService.GetRecycleBinSizeAsync();
            var tDownloads = _cleanerService.GetFolderSizeAsync(downloadsPath);

            var cachePaths = GetBrowserCachePaths();
            var cacheTasks = cachePaths.Select(p => _cleanerService.GetFolderSizeAsync(p)).ToArray();

            var historyPaths = GetBrowserHistoryPaths();
            var historyTasks = historyPaths.Select(p => _cleanerService.GetFolderSizeAsync(p)).ToArray();

            await Task.WhenAll(new[] { tTemp, tPrefetch, tRecycle, tDownloads }.Concat(cacheTasks).Concat(historyTasks));
            
            // Result is read only after WhenAll, when every task has completed, so it does not
            // block. Cache and history each sum all their profile paths.
            _tempSize      = tTemp.Result;
            _cacheSize     = cacheTasks.Sum(t => t.Result);
            _prefetchSize  = tPrefetch.Result;
            _recycleBinSize = tRecycle.Result;
            _downloadsSize = tDownloads.Result;
            _historySize   = historyTasks.Sum(t => t.Result);

            // The *SizeStr properties are computed, so they need explicit notifications after the
            // fields change.
            OnPropertyChanged(nameof(TempSizeStr));
            OnPropertyChanged(nameof(CacheSizeStr));
            OnPropertyChanged(nameof(PrefetchSizeStr));
            OnPropertyChanged(nameof(RecycleBinSizeStr));
            OnPropertyChanged(nameof(DownloadsSizeStr));
            OnPropertyChanged(nameof(HistorySizeStr));

            StatusMessage = GetRes("StrStatusComplete", "System Scan Completed");
            // UpdateTotal runs last so the headline replaces the Calculating text.
            UpdateTotal();
        }

        private async void ExecuteClean()
        {
            // Guards against re-entry in addition to the command's CanExecute.
            if (IsCleaning) return;
            IsCleaning = true;
            (CleanCommand as RelayCommand)?.RaiseCanExecuteChanged();

            // A fresh scan supplies the before-sizes used to measure what this clean removes.
            await ScanSizesAsync();

            // Sildiğimiz toplam miktarı hesaplamak için öncesini kaydet
            long previousTotal = 0;
            if (IsTempChecked) previousTotal += _tempSize;
            if (IsCacheChecked) previousTotal += _cacheSize;
            if (IsPrefetchChecked) previousTotal += _prefetchSize;
            if (IsDownloadsChecked) previousTotal += _downloadsSize;
            if (IsHistoryChecked) previousTotal += _historySize;
            if (IsRecycleBinChecked) previousTotal += _recycleBinSize;

            // Any exception from cleaning, rescanning or saving is logged by the catch below and
            // not rethrown. This matters because the method is async void.
            try 
            {
                // Categories are cleaned one at a time in this order, and each updates the status
                // first. Paths are recomputed here rather than reused from the scan.
                if (IsTempChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningTemp", "Cleaning Temporary Files...");
                    await _cleanerService.CleanDirectoryAsync(Path.GetTempPath());
                }

                if (IsCacheChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningCache", "Cleaning Browser Cache...");
                    var cachePaths = GetBrowserCachePaths();
                    foreach (var p in cachePaths) await _cleanerService.CleanDirectoryAsync(p);
                }

                if (IsHistoryChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningHistory", "Cleaning Browser History...");
                    var currentHistoryPaths = GetBrowserHistoryPaths();
                    foreach (var p in currentHistoryPaths) await _cleanerService.CleanDirectoryAsync(p);
                }

                if (IsDownloadsChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningDownloads", "Cleaning Downloads...");
                    string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    await _cleanerService.CleanDirectoryAsync(downloads);
                }

                if (IsPrefetchChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningPrefetch", "Cleaning Prefetch...");
                    await _cleanerService.CleanDirectoryAsync(_cleanerService.GetPrefetchPath());
                }
                
                if (IsRecycleBinChecked)
                {
                    StatusMessage = GetRes("StrStatusCleaningRecycle", "Emptying Recycle Bin...");
                    await _cleanerService.EmptyRecycleBinAsync();
                }

                // Rate Our App Dialog Logic
                ConfigManager.Settings.CleanCount++;

                // The CleanCount increment above is persisted by the Save call below. This second
                // scan gives the after-sizes.
                await ScanSizesAsync();

                // Disk space is refreshed here because the stats timer only updates CPU and RAM.
                var mainDrive = _cleanerService.GetMainDriveInfo();
                DiskSpace = CleanerService.FormatBytes(mainDrive.freeBytes) + " / " + CleanerService.FormatBytes(mainDrive.totalBytes);

                long afterTotal = 0;
                if (IsTempChecked) afterTotal += _tempSize;
                if (IsCacheChecked) afterTotal += _cacheSize;
                if (IsPrefetchChecked) afterTotal += _prefetchSize;
                if (IsDownloadsChecked) afterTotal += _downloadsSize;
                if (IsHistoryChecked) afterTotal += _historySize;
                if (IsRecycleBinChecked) afterTotal += _recycleBinSize;

                // Clamped at zero because folders can grow during the clean: 500 MB before and 520
                // MB after records 0, not -20 MB.
                long actuallyCleaned = Math.Max(0, previousTotal - afterTotal);
                ConfigManager.Settings.TotalBytesCleanedAllTime += actuallyCleaned;
                ConfigManager.Save();
                // The all-time counter is saved before the history entry is written, and its label
                // is notified afterwards.
                await _historyService.SaveEntryAsync(actuallyCleaned);
                OnPropertyChanged(nameof(TotalCleanedAllTimeStr));

                // Anything still present after cleaning is reported with its size. The rating
                // prompt is considered only when nothing remains in the checked categories.
                if (afterTotal > 0)
                {
                    DialogMessage = string.Format(GetRes("StrCleanLockedDetails", "Cleaning completed..."), CleanerService.FormatBytes(afterTotal));
                    IsDialogVisible = true;
                }
                else if (!ConfigManager.Settings.HasRatedApp)
                {
                    var c = ConfigManager.Settings.CleanCount;
                    // Shows on the 1st clean and on every third one after it. For example, c = 1,
                    // 4, 7 and 10 pass, since (4 - 1) % 3 == 0, while 2, 3, 5 and 6 do not.
                    if (c == 1 || (c > 1 && (c - 1) % 3 == 0))
                    {
                        IsRateDialogVisible = true;
                    }
                }
            }
            catch (Exception ex) { Logger.LogError(ex, nameof(ExecuteClean)); }
            finally 
            { 
                // Runs after an error too, so the status ends on the completed text and the
                // command is re-enabled.
                StatusMessage = GetRes("StrStatusCleanComplete", "Cleaning Completed!");
                IsCleaning = false; 
                (CleanCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        // Sekme Yönlendirmeleri
        public ICommand NavigateToLargeFilesCommand { get; }
        public ICommand NavigateToSystemInfoCommand { get; }
        public ICommand NavigateToHistoryCommand { get; }

        private void NavigateTo(string page)
        {
            // Finds the first open MainWindow and calls its tab click handlers directly with null
            // sender and arguments. If no such window is open, or the page name is unknown,
            // nothing happens.
            var main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (main == null) return;
            switch (page)
            {
                case "LargeFiles": main.BtnLargeFiles_Click(null, null); break;
                case "SystemInfo": main.BtnSystemInfo_Click(null, null); break;
                case "History":    main.BtnHistory_Click(null, null);    break;
            }
        }

        /// <summary>
        /// Re-renders the headline total in the new language. The status is reset only when idle,
        /// so a cleaning message that is in progress is not overwritten.
        /// </summary>
        private void OnLanguageChanged()
        {
            UpdateTotal();
            if (!IsCleaning)
                StatusMessage = GetRes("StrStatusComplete", "System Scan Completed");
        }

        private string GetRes(string key, string fallback)
        {
            // Looks the key up in the application resources. A null Application.Current or a
            // missing key returns the fallback.
            var val = Application.Current?.TryFindResource(key);
            return val?.ToString() ?? fallback;
        }

        /// <summary>
        /// Order matters: the stats timer and saved choices are set up first, and the delayed first
        /// scan then uses those choices when it calls UpdateTotal.
        /// </summary>
        public HomeViewModel()
        {
            _cleanerService = new CleanerService();
            _systemInfoService = new SystemInfoService();
            _historyService = new HistoryService();
            
            _cpuUsage = 0;
            _ramUsage = 0;
            
            StartStatsTimer();
            LoadSettings();
            // The first scan starts after a one-second delay on the UI thread, like the scans of a
            // clean, so the size fields and the status are written from one thread.
            _ = Task.Delay(1000).ContinueWith(_ => ScanSizesAsync(), TaskScheduler.FromCurrentSynchronizationContext()); // Ensure window is rendered first

            // Language switches refresh the localized total and status through OnLanguageChanged.
            ConfigManager.LanguageChanged += OnLanguageChanged;

            // These navigation commands are created once here, while the dialog commands above are
            // created lazily on first access.
            NavigateToLargeFilesCommand  = new RelayCommand(() => NavigateTo("LargeFiles"));
            NavigateToSystemInfoCommand  = new RelayCommand(() => NavigateTo("SystemInfo"));
            NavigateToHistoryCommand     = new RelayCommand(() => NavigateTo("History"));
        }
    }
}
