/*
 * Drives a page of four performance toggles backed by PerformanceService. It reads their current
 * state on creation and again after a reset. Turning a toggle off applies at once. Turning one on
 * is held back: the box is unticked, the target is stored in the pending fields, an optional
 * backup prompt may run, and a warning overlay with a five-second countdown must be confirmed
 * before the change is applied. The reset button reuses the same overlay without a countdown, and
 * the confirm handler reads the shared flags to choose between resetting and applying the pending
 * toggle.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNor.Views
{
    public partial class PerformanceView : UserControl
    {
        /// <summary>
        /// While true, ToggleSetting_Click ignores events, so the code can set IsChecked itself
        /// without starting the confirmation flow.
        /// </summary>
        private bool _isInitializing = false;
        private System.Windows.Threading.DispatcherTimer? _warningTimer;
        /// <summary>
        /// Seconds left before the warning's confirm button is enabled; set back to 5 each time a
        /// timed warning opens.
        /// </summary>
        private int _timeLeft = 5;
        
        /// <summary>
        /// The toggle waiting for confirmation and the state it should get; cleared on cancel, on
        /// confirm, on reset and when the backup prompt returns Cancel.
        /// </summary>
        private CheckBox? _pendingCheckbox;
        private bool _pendingState;

        /// <summary>
        /// Tells the confirm handler that the open warning came from the reset button, so it resets
        /// everything instead of applying _pendingCheckbox.
        /// </summary>
        private bool _isResetting = false;

        public PerformanceView()
        {
            InitializeComponent();
            LoadCurrentSettings();
        }

        private void LoadCurrentSettings()
        {
            // The guard flag keeps these assignments from being taken as user clicks.
            _isInitializing = true;
            TglGameMode.IsChecked = Services.PerformanceService.IsGameModeEnabled();
            TglPowerPlan.IsChecked = Services.PerformanceService.IsHighPerformancePowerPlan();
            TglVisualEffects.IsChecked = Services.PerformanceService.IsVisualEffectsDisabled();
            TglServices.IsChecked = Services.PerformanceService.IsTelemetryDisabled();

            // Without admin rights the banner shows and the power plan and telemetry toggles are
            // disabled; game mode and visual effects stay usable.
            bool isAdmin = Services.SecurityUtils.IsAdmin();
            AdminWarningBanner.Visibility = isAdmin ? Visibility.Collapsed : Visibility.Visible;
            TglPowerPlan.IsEnabled = isAdmin;
            TglServices.IsEnabled = isAdmin;
            
            _isInitializing = false;
        }

        private void ToggleSetting_Click(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            
            if (sender is not CheckBox chk) return;
            
            // Only show warning when enabled
            if (chk.IsChecked != true)
            {
                // Turning a setting off needs no confirmation and is applied straight away.
                ApplySetting(chk, false);
                return;
            }

            // Revert UI temporarily
            _isInitializing = true;
            // The box stays unticked until the warning is confirmed, so cancelling leaves it as it
            // was.
            chk.IsChecked = false;
            _isInitializing = false;

            _pendingCheckbox = chk;
            _pendingState = true;
            _isResetting = false;

            // Check for backup prompt for system tweaks
            if (chk == TglPowerPlan || chk == TglVisualEffects || chk == TglServices)
            {
                // The backup offer appears only for the three system tweaks, and only while no
                // backup is recorded in the settings.
                if (!Services.ConfigManager.Settings.HasPerformanceBackup)
                {
                    var result = CustomMessageBox.Show(
                        Window.GetWindow(this), 
                        "Yedekleme Önerisi", 
                        "GarsaNor Boost Sistem Optimizasyonunu etkinleştiriyorsunuz. Bu işlem görsel efektleri azaltıp nihai güç planını devreye sokar.\n\nMevcut ayarlarınızı yedeklemek ister misiniz?\n\nEvet (Önerilen) - Ayarlarınız yedeklenir, mod kapatıldığında her şey eski tam haline döner.\nHayır - Sadece varsayılan Windows ayarlarına dönülür.", 
                        CustomMessageBoxButton.YesNo);
                        
                    // Yes saves the current settings first; Cancel drops the pending change and
                    // skips the warning; any other result goes on to the warning without a backup.
                    if (result == CustomMessageBoxResult.Yes)
                    {
                        Services.PerformanceService.BackupCurrentSettings();
                    }
                    else if (result == CustomMessageBoxResult.Cancel)
                    {
                        _pendingCheckbox = null;
                        return;
                    }
                }
            }

            // Show Warning Dialog
            ShowWarningDialog(true);
        }

        /// <summary>
        /// Maps the toggle to its service setter; a checkbox that is none of the four does nothing.
        /// </summary>
        private void ApplySetting(CheckBox chk, bool state)
        {
            if (chk == TglGameMode) Services.PerformanceService.SetGameMode(state);
            else if (chk == TglPowerPlan) Services.PerformanceService.SetPowerPlan(state);
            else if (chk == TglVisualEffects) Services.PerformanceService.SetVisualEffects(state);
            else if (chk == TglServices) Services.PerformanceService.SetTelemetry(state);
        }

        /// <summary>
        /// A null pending toggle together with _isResetting makes the confirm handler call
        /// ResetToDefaults.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            _pendingCheckbox = null;
            _isResetting = true;
            ShowWarningDialog(false);
        }

        /// <summary>
        /// With showTimer true the confirm button starts disabled and counts down; with false it is
        /// enabled at once with the ready text.
        /// </summary>
        private void ShowWarningDialog(bool showTimer)
        {
            WarningDialog.Visibility = Visibility.Visible;
            
            if (showTimer)
            {
                BtnConfirmWarning.IsEnabled = false;
                _timeLeft = 5;
                UpdateTimerText();
                
                // Any earlier timer is stopped and unhooked before a new one is made, so two
                // timers never tick the same countdown.
                if (_warningTimer != null)
                {
                    _warningTimer.Stop();
                    _warningTimer.Tick -= Timer_Tick;
                }
                
                _warningTimer = new System.Windows.Threading.DispatcherTimer();
                _warningTimer.Interval = TimeSpan.FromSeconds(1);
                _warningTimer.Tick += Timer_Tick;
                _warningTimer.Start();
            }
            else
            {
                _warningTimer?.Stop();
                BtnConfirmWarning.IsEnabled = true;
                BtnConfirmWarning.Content = Application.Current.FindResource("StrContinueReady") as string ?? "Continue";
            }
        }

        /// <summary>
        /// Each second lowers the count: starting from 5 the label reads 4, 3, 2, 1. On the fifth
        /// tick the count reaches 0, the timer stops and the button is enabled with the ready text.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            _timeLeft--;
            UpdateTimerText();

            if (_timeLeft <= 0)
            {
                _warningTimer?.Stop();
                BtnConfirmWarning.IsEnabled = true;
                BtnConfirmWarning.Content = Application.Current.FindResource("StrContinueReady") as string ?? "Continue";
            }
        }

        private void UpdateTimerText()
        {
            // At zero the label is left alone, because Timer_Tick writes the ready text right
            // after this call.
            if (_timeLeft > 0)
            {
                // The resource holds a format string with {0} for the seconds, e.g. "Continue
                // ({0}s)" with 3 gives "Continue (3s)".
                string format = Application.Current.FindResource("StrContinue") as string ?? "Continue ({0}s)";
                BtnConfirmWarning.Content = string.Format(format, _timeLeft);
            }
        }

        /// <summary>
        /// The checkbox is already unticked, so dropping the pending change is enough to undo the
        /// click.
        /// </summary>
        private void BtnCancelWarning_Click(object sender, RoutedEventArgs e)
        {
            _warningTimer?.Stop();
            WarningDialog.Visibility = Visibility.Collapsed;
            
            _pendingCheckbox = null;
            _isResetting = false;
        }

        private void BtnConfirmWarning_Click(object sender, RoutedEventArgs e)
        {
            _warningTimer?.Stop();
            WarningDialog.Visibility = Visibility.Collapsed;
            
            // Reset takes priority over any pending toggle; afterwards the toggles are re-read so
            // they match the defaults just applied.
            if (_isResetting)
            {
                Services.PerformanceService.ResetToDefaults();
                LoadCurrentSettings();
            }
            else if (_pendingCheckbox != null)
            {
                // Ticks the box under the guard flag, then applies the stored state through the
                // matching service setter.
                _isInitializing = true;
                _pendingCheckbox.IsChecked = _pendingState;
                _isInitializing = false;

                if (_pendingCheckbox == TglGameMode) Services.PerformanceService.SetGameMode(_pendingState);
                else if (_pendingCheckbox == TglPowerPlan) Services.PerformanceService.SetPowerPlan(_pendingState);
                else if (_pendingCheckbox == TglVisualEffects) Services.PerformanceService.SetVisualEffects(_pendingState);
                else if (_pendingCheckbox == TglServices) Services.PerformanceService.SetTelemetry(_pendingState);
            }
            
            // Both paths end with no pending change, so a later confirm cannot apply a stale
            // toggle.
            _pendingCheckbox = null;
            _isResetting = false;
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Performans", "Sisteminizin oyun modunu, görsel efektlerini ve GarsaNor Boost gibi özel güç planlarını yöneterek performansı artırabilirsiniz.", CustomMessageBoxButton.Ok);
        }
    }
}
