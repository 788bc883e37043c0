/*
 * Runs the settings page: language, theme colour, light/dark mode, app version and a tutorial
 * replay. Values are filled in once, on the first successful Loaded event. The _isInitialized and
 * _isLanguageChanging flags stop the selection events this raises from applying changes. A
 * language pick is not applied at once; it is kept in _pendingLanguage and a restart overlay is
 * shown. Confirming applies the language, launches the executable again and shuts the app down,
 * while cancelling restores the selection. Theme picks apply immediately through ConfigManager.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNor.Views
{
    public partial class SettingsView : UserControl
    {
        private bool _isInitialized = false;
        private bool _isLanguageChanging = false;
        private string _pendingLanguage = "";

        public SettingsView()
        {
            // Construction errors are logged and swallowed, so a failure does not throw to the
            // host.
            try
            {
                InitializeComponent();
                // Values are set on Loaded rather than here; the flag in InitializeValues keeps
                // repeated Loaded events from running it twice.
                Loaded += (s, e) => InitializeValues();
            }
            catch (Exception ex)
            {
                Services.Logger.LogError(ex, "SettingsView Constructor failed");
            }
        }

        private void InitializeValues()
        {
            try
            {
                if (_isInitialized) return;

                // Setting SelectedValue raises SelectionChanged, which returns early because the
                // value equals the stored language.
                LanguageList.ItemsSource = Services.ConfigManager.AvailableLanguages;
                LanguageList.SelectedValuePath = "Code";
                LanguageList.SelectedValue = Services.ConfigManager.Settings.Language;
                // ThemeList_SelectionChanged ignores this change because _isInitialized is still
                // false.
                ThemeList.SelectedValue = Services.ConfigManager.Settings.Theme;
                
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                if (TxtAppVersion != null)
                {
                    TxtAppVersion.Text = version != null ? $"v{version.Major}.{version.Minor}.{version.Build}" : "v1.0.0";
                }
                
                // Set last, so a failure above leaves it false and the next Loaded event tries
                // again.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                Services.Logger.LogError(ex, "SettingsView.InitializeValues failed");
            }
        }

        private void BtnOpenLanguageDialog_Click(object sender, RoutedEventArgs e)
        {
            LanguageDialog.Visibility = Visibility.Visible;
        }

        private void BtnCloseLanguageDialog_Click(object sender, RoutedEventArgs e)
        {
            LanguageDialog.Visibility = Visibility.Collapsed;
        }

        private void LanguageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set by the cancel handler while it restores the selection, so that restore does not
            // reopen the dialog.
            if (_isLanguageChanging) return;

            if (LanguageList.SelectedValue != null)
            {
                string newLang = LanguageList.SelectedValue.ToString() ?? "";
                // Choosing the language already in use does nothing.
                if (newLang == Services.ConfigManager.Settings.Language)
                    return;

                _pendingLanguage = newLang;

                // Show restart dialog
                string message = newLang == "tr-TR"
                    ? "Dilin tam olarak yansıması için uygulamanın yeniden başlatılması gerekmektedir.\nŞimdi yeniden başlatılsın mı?"
                    : "The application needs to be restarted for the language change to take full effect.\nRestart now?";

                string title = newLang == "tr-TR" ? "Yeniden Başlat" : "Restart";
                string confirmText = newLang == "tr-TR" ? "Evet" : "Yes";

                RestartTitle.Text = title;
                RestartDesc.Text = message;
                BtnConfirmRestart.Content = confirmText;

                LanguageDialog.Visibility = Visibility.Collapsed;
                RestartDialog.Visibility = Visibility.Visible;
            }
        }

        private void BtnConfirmRestart_Click(object sender, RoutedEventArgs e)
        {
            // The language is saved before restarting; if no process path is known the app only
            // shuts down and is not relaunched.
            Services.ConfigManager.ApplyLanguage(_pendingLanguage);
            RestartDialog.Visibility = Visibility.Collapsed;
            
            var processPath = System.Environment.ProcessPath;
            if (!string.IsNullOrEmpty(processPath))
            {
                Process.Start(processPath);
            }
            Application.Current.Shutdown();
        }

        private void BtnCancelRestart_Click(object sender, RoutedEventArgs e)
        {
            RestartDialog.Visibility = Visibility.Collapsed;
            // Puts the selection back to the stored language under the guard flag;
            // _pendingLanguage keeps its value but is not used.
            _isLanguageChanging = true;
            LanguageList.SelectedValue = Services.ConfigManager.Settings.Language;
            _isLanguageChanging = false;
        }

        private void BtnOpenThemeDialog_Click(object sender, RoutedEventArgs e)
        {
            ThemeDialog.Visibility = Visibility.Visible;
        }

        private void BtnCloseThemeDialog_Click(object sender, RoutedEventArgs e)
        {
            ThemeDialog.Visibility = Visibility.Collapsed;
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Ayarlar", "Bu sayfadan uygulamanın temasını, rengini ve dilini değiştirebilir, başlangıç eğitimini tekrar izleyebilirsiniz.", CustomMessageBoxButton.Ok);
        }

        private void ThemeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the selection made during initialisation, so loading the page does not
            // re-apply the theme.
            if (!_isInitialized) return;
            if (ThemeList.SelectedValue != null)
            {
                Services.ConfigManager.ApplyTheme(ThemeList.SelectedValue.ToString() ?? "");
                ThemeDialog.Visibility = Visibility.Collapsed; // Close on selection
            }
        }

        private void BtnToggleThemeMode_Click(object sender, RoutedEventArgs e)
        {
            // Any mode other than "Dark" switches to dark, so an unset mode goes to dark first.
            if (Services.ConfigManager.Settings.ThemeMode == "Dark")
            {
                Services.ConfigManager.ApplyThemeMode("Light");
            }
            else
            {
                Services.ConfigManager.ApplyThemeMode("Dark");
            }
        }

        private void BtnCloseBeta_Click(object sender, RoutedEventArgs e)
        {
            BetaDialog.Visibility = Visibility.Collapsed;
        }

        private void BtnShowTutorial_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the page is not hosted in a MainWindow.
            if (Window.GetWindow(this) is MainWindow mw)
            {
                mw.ShowTutorialReplay();
            }
        }
    }
}
