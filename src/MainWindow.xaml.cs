/*
 * Hosts the application shell: a frame that switches between page instances created once up front,
 * so each page keeps its state between visits. A tray icon offers open and exit, and closing hides
 * the window to the tray when MinimizeToTray is set. Two DispatcherTimers run in the background:
 * an hourly check that starts RunBackgroundClean once 24 hours have passed since
 * LastAutoCleanTime, and a one-shot reminder five minutes after construction. All state is shared
 * through the static ConfigManager.Settings, which these methods read and save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using GarsaNor.Views;
using GarsaNor.Services;
using System.Windows.Threading;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;

namespace GarsaNor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The pages are built once in the constructor and reused by every Navigate call, so
        /// switching back to a page shows the same instance.
        /// </summary>
        private HomeView? _homeView;
        private StartupManagerView? _startupView;
        private SettingsView? _settingsView;
        private SystemInfoView? _systemInfoView;
        private LargeFilesView? _largeFilesView;
        private AutoCleanView? _autoCleanView;
        private HistoryView? _historyView;
        private PerformanceView? _performanceView;
        /// <summary>
        /// Assigned in SetupTrayIcon during construction and disposed either by ForceClose or by
        /// the non-tray branch of OnClosing.
        /// </summary>
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// null! because both timers are created by Setup methods that the constructor always
        /// calls.
        /// </summary>
        private DispatcherTimer _autoCleanTimer = null!;
        private DispatcherTimer _startupReminderTimer = null!;
        /// <summary>
        /// Holds the one navigation button currently carrying the "Active" tag, so the next
        /// selection can clear it.
        /// </summary>
        private Button? _activeButton;
        private bool _isForceClosing;

        public MainWindow()
        {
            InitializeComponent();
            _homeView = new HomeView();
            _startupView = new StartupManagerView();
            _settingsView = new SettingsView();
            _systemInfoView = new SystemInfoView();
            _largeFilesView = new LargeFilesView();
            _autoCleanView = new AutoCleanView();
            _historyView = new HistoryView();
            _performanceView = new PerformanceView();
            
            // Window settings are applied first because AllowsTransparency can only be changed
            // before a window is shown, and WPF throws if it is set later.
            ApplyWindowSettings();
            SetupTrayIcon();
            SetupAutoCleanTimer();
            SetupStartupReminder();
            
            ConfigManager.SettingsChanged += OnSettingsChanged;
            
            MainFrame.Navigate(_homeView);
            SetActiveButton(BtnHome);
            
            // Completing the tutorial clears IsFirstLaunch and saves at once, so the overlay does
            // not appear on later launches; a replay runs through the same handler.
            MainTutorialOverlay.TutorialCompleted += (s, ev) =>
            {
                MainTutorialOverlay.Visibility = Visibility.Collapsed;
                ConfigManager.Settings.IsFirstLaunch = false;
                ConfigManager.Save();
            };
            
            if (ConfigManager.Settings.IsFirstLaunch)
            {
                MainTutorialOverlay.Visibility = Visibility.Visible;
            }

            // Unlike the timer and OnSettingsChanged, this path does not check the 24-hour gap, so
            // a clean runs on every construction while auto-clean is enabled.
            if (ConfigManager.Settings.IsAutoCleanEnabled)
            {
                RunBackgroundClean();
            }
        }

        /// <summary>
        /// Reuses the same overlay with IsReplayMode set, so the completion handler above still
        /// hides it when the replay finishes.
        /// </summary>
        public void ShowTutorialReplay()
        {
            MainTutorialOverlay.IsReplayMode = true;
            MainTutorialOverlay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs a clean when auto-clean is enabled and at least 24 hours have passed since
        /// LastAutoCleanTime; for example, a last clean at 09:00 yesterday and a settings change at
        /// 10:00 today gives 25 hours, so it cleans.
        /// </summary>
        private void OnSettingsChanged()
        {
            if (ConfigManager.Settings.IsAutoCleanEnabled)
            {
                if ((DateTime.Now - ConfigManager.Settings.LastAutoCleanTime).TotalHours >= 24)
                    RunBackgroundClean();
            }
        }

        private void SetupTrayIcon()
        {
            _notifyIcon = new NotifyIcon();
            try
            {
                // If extraction throws, the catch leaves the tray icon without a custom image and
                // setup continues.
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath ?? "");
            }
            catch
            {
                
            }
            _notifyIcon.Text = "GarsaNor";
            _notifyIcon.Visible = true;
            
            _notifyIcon.DoubleClick += (s, args) => ShowMainWindow();
            
            UpdateTrayMenu();
            // Rebuilding the menu on language changes makes the labels follow the currently loaded
            // resources.
            ConfigManager.LanguageChanged += UpdateTrayMenu;
        }

        /// <summary>
        /// Builds a new menu each time and replaces the old one, with labels taken from resource
        /// keys and English fallbacks when a key is missing.
        /// </summary>
        private void UpdateTrayMenu()
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            
            string openStr = TryGetResource("StrHome", "Open");
            string exitStr = TryGetResource("StrCancel", "Exit");
            
            contextMenu.Items.Add(openStr, null, (s, e) => ShowMainWindow());
            contextMenu.Items.Add(exitStr, null, (s, e) => ForceClose());
            
            _notifyIcon.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// FindResource throws when the key is missing, and the catch turns that into the fallback;
        /// a null resource value also falls back.
        /// </summary>
        private string TryGetResource(string key, string fallback)
        {
            try
            {
                var val = Application.Current.FindResource(key);
                return val?.ToString() ?? fallback;
            }
            catch { return fallback; }
        }

        /// <summary>
        /// Show restores a hidden window, Normal undoes a minimize, and Activate brings the window
        /// to the front, so this works from either state.
        /// </summary>
        private void ShowMainWindow()
        {
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void HideMainWindow()
        {
            this.Hide();
        }

        private void ForceClose()
        {
            // Hidden before Shutdown so no stale tray icon remains; the flag lets the Closing that
            // Shutdown raises close the window instead of sending it to the tray.
            _isForceClosing = true;
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        private void SetupAutoCleanTimer()
        {
            _autoCleanTimer = new DispatcherTimer();
            // Ticks are counted from construction, so a clean can start up to an hour late: with
            // the window created at 08:00 and the last clean at 10:15 yesterday, the 10:00 tick
            // sees 23.75 hours and skips, and the 11:00 tick sees 24.75 hours and cleans.
            _autoCleanTimer.Interval = TimeSpan.FromHours(1); // Check every hour
            _autoCleanTimer.Tick += (s, e) =>
            {
                if (ConfigManager.Settings.IsAutoCleanEnabled)
                {
                    if ((DateTime.Now - ConfigManager.Settings.LastAutoCleanTime).TotalHours >= 24)
                    {
                        RunBackgroundClean();
                    }
                }
            };
            _autoCleanTimer.Start();
        }

        /// <summary>
        /// Each enabled category is measured before it is cleaned, so totalCleaned adds the folder
        /// sizes found beforehand rather than a count returned by the clean calls.
        /// </summary>
        private async void RunBackgroundClean()
        {
            if (!ConfigManager.Settings.IsAutoCleanEnabled) return;

            // The timestamp is stamped and saved before any work, so the hourly timer and
            // OnSettingsChanged see a fresh time even while this run is still in progress or if it
            // fails.
            ConfigManager.Settings.LastAutoCleanTime = DateTime.Now;
            ConfigManager.Save();
            
            long totalCleaned = 0;
            CleanerService cleanerService = new CleanerService();
            
            // An exception in any step skips the remaining categories and the notification;
            // because LastAutoCleanTime was saved first, the next attempt waits another 24 hours.
            try
            {
                if (ConfigManager.Settings.IsTempChecked)
                {
                    string tempPath = System.IO.Path.GetTempPath(); 
                    totalCleaned += await cleanerService.GetFolderSizeAsync(tempPath);
                    await cleanerService.CleanDirectoryAsync(tempPath);
                }

                if (ConfigManager.Settings.IsCacheChecked)
                {
                    // This is a browser cache folder under the user's LocalApplicationData.
                    string chromeCache = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Cache");
                    totalCleaned += await cleanerService.GetFolderSizeAsync(chromeCache);
                    await cleanerService.CleanDirectoryAsync(chromeCache);
                }

                if (ConfigManager.Settings.IsHistoryChecked)
                {
                    string chromeHistory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "History");
                    totalCleaned += await cleanerService.GetFolderSizeAsync(chromeHistory);
                    await cleanerService.CleanDirectoryAsync(chromeHistory);
                }

                if (ConfigManager.Settings.IsDownloadsChecked)
                {
                    string downloadsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    totalCleaned += await cleanerService.GetFolderSizeAsync(downloadsPath);
                    await cleanerService.CleanDirectoryAsync(downloadsPath);
                }

                if (ConfigManager.Settings.IsPrefetchChecked)
                {
                    string prefetch = cleanerService.GetPrefetchPath();
                    totalCleaned += await cleanerService.GetFolderSizeAsync(prefetch);
                    await cleanerService.CleanDirectoryAsync(prefetch);
                }

                if (ConfigManager.Settings.IsRecycleBinChecked)
                {
                    // The recycle bin size comes from the service before the bin is emptied,
                    // matching the measure-then-clean pattern of the folders.
                    totalCleaned += await cleanerService.GetRecycleBinSizeAsync();
                    await cleanerService.EmptyRecycleBinAsync();
                }

                // A run that counted zero bytes shows no balloon and leaves the all-time total
                // untouched.
                if (ConfigManager.Settings.IsNotificationsEnabled && totalCleaned > 0)
                {
                    string msg = TryGetResource("StrStatusCleanComplete", "Auto-clean completed.");
                    _notifyIcon.ShowBalloonTip(3000, "GarsaNor", $"{msg}\n{CleanerService.FormatBytes(totalCleaned)}", ToolTipIcon.Info);
                }

                if (totalCleaned > 0)
                {
                    // Adds to the running all-time total and saves a second time, after the
                    // timestamp save at the start.
                    ConfigManager.Settings.TotalBytesCleanedAllTime += totalCleaned;
                    ConfigManager.Save();
                }
            }
            catch { }
        }

        private void SetupStartupReminder()
        {
            _startupReminderTimer = new DispatcherTimer();
            _startupReminderTimer.Interval = TimeSpan.FromMinutes(5);
            _startupReminderTimer.Tick += (s, e) =>
            {
                // Stopping inside the first tick makes this a one-shot check, five minutes after
                // the window is constructed.
                _startupReminderTimer.Stop();
                CheckCleaningReminder();
            };
            _startupReminderTimer.Start();
        }

        private void CheckCleaningReminder()
        {
            var timeSinceClean = DateTime.Now - ConfigManager.Settings.LastAutoCleanTime;
            var timeSinceLastReminder = DateTime.Now - ConfigManager.Settings.LastReminderTime;

            // Requires both gaps: for example, a last clean 50 hours ago and a last reminder 30
            // hours ago shows the balloon, while a reminder 10 hours ago suppresses it.
            if (timeSinceClean.TotalHours >= 48 && timeSinceLastReminder.TotalHours >= 24)
            {
                string msg = TryGetResource("StrCleanReminder", "Sisteminizi uzun süredir temizlemediniz. En iyi performans için şimdi tarama yapın!");
                
                _notifyIcon.ShowBalloonTip(5000, "GarsaNor", msg, ToolTipIcon.Info);
                // Stamping LastReminderTime and saving enforces the 24-hour spacing across
                // restarts.
                ConfigManager.Settings.LastReminderTime = DateTime.Now;
                ConfigManager.Save();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing only hides the window; the process keeps running until ForceClose from the
            // tray menu calls Shutdown, whose Closing goes to the else branch.
            if (ConfigManager.Settings.MinimizeToTray && !_isForceClosing)
            {
                e.Cancel = true;
                HideMainWindow();
                
                if (ConfigManager.Settings.IsNotificationsEnabled)
                {
                    // The icon is made visible again before the balloon, because a balloon needs a
                    // visible tray icon to appear.
                    _notifyIcon.Visible = true; 
                    string msg = TryGetResource("StrMinimizedNotification", "Uygulama arka plana küçültüldü. Buradan yönetmeye devam edebilirsiniz.");
                    _notifyIcon.ShowBalloonTip(3000, "GarsaNor", msg, ToolTipIcon.Info);
                }
            }
            else
            {
                // When not minimizing to the tray, the icon is removed here before the window
                // closes normally.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                base.OnClosing(e);
            }
        }

        private void ApplyWindowSettings()
        {
            if (ConfigManager.Settings.IsWindowedMode)
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.AllowsTransparency = false;
                // A resource reference, unlike a fixed brush, lets the background follow later
                // changes to the "WindowBackground" resource.
                this.SetResourceReference(Control.BackgroundProperty, "WindowBackground");
            }
            else
            {
                this.WindowStyle = WindowStyle.None;
                this.AllowsTransparency = true;
                this.Background = System.Windows.Media.Brushes.Transparent;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through OnClosing, so with MinimizeToTray on this only hides the window.
            this.Close();
        }

        public void BtnHome_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation handler sets the highlight at once, and MainFrame_Navigated sets it
            // again when the navigation completes.
            MainFrame.Navigate(_homeView);
            SetActiveButton(BtnHome);
        }

        public void BtnStartup_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_startupView);
            SetActiveButton(BtnStartup);
        }
        public void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_settingsView);
            SetActiveButton(BtnSettings);
        }

        public void BtnSystemInfo_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_systemInfoView);
            SetActiveButton(BtnSystemInfo);
        }

        public void BtnLargeFiles_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_largeFilesView);
            SetActiveButton(BtnLargeFiles);
        }

        public void BtnHistory_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_historyView);
            SetActiveButton(BtnHistory);
        }

        public void BtnAutoTasks_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_autoCleanView);
            SetActiveButton(BtnAutoTasks);
        }

        public void BtnPerformance_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(_performanceView);
            SetActiveButton(BtnPerformance);
        }

        /// <summary>
        /// Clearing the old tag first keeps at most one button marked; passing the already active
        /// button leaves it marked.
        /// </summary>
        private void SetActiveButton(Button btn)
        {
            if (_activeButton != null)
                _activeButton.Tag = null; 
            
            btn.Tag = "Active";
            _activeButton = btn;
        }

        /// <summary>
        /// Maps the page that was actually shown back to its button, so the highlight stays correct
        /// for navigations that do not go through the click handlers.
        /// </summary>
        private void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is HomeView) SetActiveButton(BtnHome);
            else if (e.Content is StartupManagerView) SetActiveButton(BtnStartup);
            else if (e.Content is SystemInfoView) SetActiveButton(BtnSystemInfo);
            else if (e.Content is LargeFilesView) SetActiveButton(BtnLargeFiles);
            else if (e.Content is HistoryView) SetActiveButton(BtnHistory);
            else if (e.Content is PerformanceView) SetActiveButton(BtnPerformance);
            else if (e.Content is AutoCleanView) SetActiveButton(BtnAutoTasks);
            else if (e.Content is SettingsView) SetActiveButton(BtnSettings);

            // Starting a new animation on Opacity replaces any one still running, so quick page
            // switches restart the 0.2-second fade from zero.
            var fadeIn = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2)
            };
            MainFrame.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }
    }
}
