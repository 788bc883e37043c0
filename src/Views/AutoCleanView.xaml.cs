/*
 * Mirrors five boolean settings in checkboxes. Loaded copies the settings into the boxes and only
 * then sets _isLoaded, so change events raised while populating do not write back. Any later
 * change writes all five values and saves. Toggling the run-on-startup box also adds or removes a
 * per-user Run registry value that relaunches the program with "-startup", the argument
 * App.OnStartup checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarsaNor.Services;

namespace GarsaNor.Views
{
    public partial class AutoCleanView : UserControl
    {
        /// <summary>
        /// Stays false until the first Loaded pass has finished filling the checkboxes.
        /// </summary>
        private bool _isLoaded = false;

        public AutoCleanView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ChkAutoClean.IsChecked = ConfigManager.Settings.IsAutoCleanEnabled;
            ChkNotifications.IsChecked = ConfigManager.Settings.IsNotificationsEnabled;
            ChkRunOnStartup.IsChecked = ConfigManager.Settings.RunOnStartup;
            ChkStartMinimized.IsChecked = ConfigManager.Settings.StartMinimized;
            ChkMinimizeToTray.IsChecked = ConfigManager.Settings.MinimizeToTray;
            
            _isLoaded = true;
        }

        private async void Option_Changed(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded) return;

            // All five values are copied on every change, not just the sender's, so the settings
            // always match the whole panel.
            ConfigManager.Settings.IsAutoCleanEnabled = ChkAutoClean.IsChecked == true;
            ConfigManager.Settings.IsNotificationsEnabled = ChkNotifications.IsChecked == true;
            ConfigManager.Settings.RunOnStartup = ChkRunOnStartup.IsChecked == true;
            ConfigManager.Settings.StartMinimized = ChkStartMinimized.IsChecked == true;
            ConfigManager.Settings.MinimizeToTray = ChkMinimizeToTray.IsChecked == true;
            
            ConfigManager.Save();

            // Only the run-on-startup box touches the registry; the other options take effect
            // through the settings alone.
            if (sender == ChkRunOnStartup)
            {
                ApplyRunOnStartup(ConfigManager.Settings.RunOnStartup);
            }
        }

        /// <summary>
        /// Opens the per-user Run key writable, and does nothing if the key cannot be opened. Any
        /// exception is logged, and the saved setting is left as chosen.
        /// </summary>
        private void ApplyRunOnStartup(bool enable)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (key != null)
                    {
                        if (enable)
                        {
                            string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "";
                            // An empty path is turned into an exception so the catch below logs it
                            // and no registry value is written.
                            if (string.IsNullOrEmpty(exePath)) throw new Exception("Uygulama yolu alınamadı.");
                            
                            // Quoting keeps a path with spaces as one argument, so the relaunch
                            // receives "-startup" separately.
                            string runValue = $"\"{exePath}\" -startup";
                            
                            // The value is rewritten only when missing or different, for example
                            // after the executable has moved.
                            if (key.GetValue("GarsaNor") as string != runValue)
                            {
                                key.SetValue("GarsaNor", runValue);
                            }
                        }
                        else
                        {
                            if (key.GetValue("GarsaNor") != null)
                            {
                                // false means a missing value is not an error; the null check
                                // above already skips that case.
                                key.DeleteValue("GarsaNor", false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "AutoCleanView.ApplyRunOnStartup");
            }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow passes the window that hosts this page to the message box.
            CustomMessageBox.Show(
                Window.GetWindow(this),
                "Otomatik Temizlik", 
                "Buradan uygulamanın belirli aralıklarla ve belirli klasörlerde otomatik temizlik yapmasını ayarlayabilirsiniz.",
                CustomMessageBoxButton.Ok);
        }
    }
}
