/*
 * Drives an onboarding overlay with three stages: a language picker, an EULA that must be scrolled
 * to the end before it can be accepted, and three tutorial panels. One step counter decides which
 * panel UpdateState shows. Next advances the counter, and going past the last panel raises
 * TutorialCompleted; Finish and Close after the first step also raise it, leaving the host to
 * react. Replay mode jumps straight to the tutorial panels. Declining the EULA, or closing on the
 * language step, shuts down the whole application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarsaNor.Services;

namespace GarsaNor.Views
{
    public partial class TutorialOverlayView : UserControl
    {
        /// <summary>
        /// Raised by Finish, by Close after the first step, or when the step counter passes 4.
        /// </summary>
        public event EventHandler? TutorialCompleted;

        /// <summary>
        /// Step index: 0 is language, 1 is EULA, 2 to 4 are the tutorial panels, and any value
        /// above 4 completes the tutorial.
        /// </summary>
        private int _currentStep = 0;
        private bool _isReplayMode = false;

        public bool IsReplayMode
        {
            get => _isReplayMode;
            set
            {
                _isReplayMode = value;
                // Only setting true moves the step; setting false leaves the current step
                // unchanged.
                if (_isReplayMode)
                {
                    _currentStep = 2; // Rehberden sonrasi ekranlara geç
                    UpdateState();
                }
            }
        }

        public TutorialOverlayView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLang.ItemsSource = ConfigManager.AvailableLanguages;
            var savedLang = ConfigManager.Settings.Language;
            // Uses the saved language if it is in the list and falls back to en-US otherwise; if
            // neither is found, nothing is selected. Setting SelectedItem raises SelectionChanged,
            // which applies the language.
            var selectedItem = ConfigManager.AvailableLanguages.FirstOrDefault(x => x.Code == savedLang);
            if (selectedItem != null)
            {
                ComboLang.SelectedItem = selectedItem;
            }
            else
            {
                var enItem = ConfigManager.AvailableLanguages.FirstOrDefault(x => x.Code == "en-US");
                if (enItem != null) ComboLang.SelectedItem = enItem;
            }
            // Shows the panel for the current step; if IsReplayMode was already set, this shows
            // step 2 again.
            UpdateState();
        }

        private void ComboLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboLang.SelectedItem is LanguageItem selectedLang)
            {
                ConfigManager.ApplyLanguage(selectedLang.Code);
            }
        }

        private void EULAScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Acts only when the event comes from a ScrollViewer.
            if (e.OriginalSource is ScrollViewer sv)
            {
                // Tolerance to hit the end exactly
                if (sv.VerticalOffset >= sv.ScrollableHeight - 5)
                {
                    // Accept is enabled once; scrolling back up does not lock it again, and only
                    // re-entering step 1 resets it.
                    if (!BtnAcceptEULA.IsEnabled)
                    {
                        BtnAcceptEULA.IsEnabled = true;
                        TxtScrollNotice.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound here: going from 4 to 5 reaches UpdateState's default case and raises
            // TutorialCompleted.
            _currentStep++;
            UpdateState();
        }

        private void BtnFinish_Click(object sender, RoutedEventArgs e)
        {
            // Resets to the language step so the next UpdateState starts over; no panel is
            // refreshed here.
            _currentStep = 0;
            TutorialCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // On the language step, closing quits the app; on any later step it ends the overlay
            // like Finish, but without resetting the step.
            if (_currentStep == 0)
            {
                // Hiçbir şey seçmeden tutorial ekranindaysa çıkmak isterse -> Uygulama kapat!
                Application.Current.Shutdown();
                return;
            }

            TutorialCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void BtnDecline_Click(object sender, RoutedEventArgs e)
        {
            // Uygulamayı EULA reddettiği için tamamen kapat
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Collapses every panel first, so after the switch exactly one state panel is visible,
        /// plus one step panel for steps 2 to 4.
        /// </summary>
        private void UpdateState()
        {
            // Paneli tamamen gizle
            LanguageStatePanel.Visibility = Visibility.Collapsed;
            EULAStatePanel.Visibility = Visibility.Collapsed;
            TutorialStepsPanel.Visibility = Visibility.Collapsed;

            Step1Panel.Visibility = Visibility.Collapsed;
            Step2Panel.Visibility = Visibility.Collapsed;
            Step3Panel.Visibility = Visibility.Collapsed;

            switch (_currentStep)
            {
                case 0:
                    LanguageStatePanel.Visibility = Visibility.Visible;
                    break;
                case 1:
                    EULAStatePanel.Visibility = Visibility.Visible;
                    // Entering the EULA step always locks Accept again and scrolls to the top, so
                    // the end must be reached anew each time.
                    BtnAcceptEULA.IsEnabled = false;
                    TxtScrollNotice.Visibility = Visibility.Visible;
                    EULAScroll.ScrollToHome();
                    break;
                case 2:
                    TutorialStepsPanel.Visibility = Visibility.Visible;
                    Step1Panel.Visibility = Visibility.Visible;
                    break;
                case 3:
                    TutorialStepsPanel.Visibility = Visibility.Visible;
                    Step2Panel.Visibility = Visibility.Visible;
                    break;
                case 4:
                    TutorialStepsPanel.Visibility = Visibility.Visible;
                    Step3Panel.Visibility = Visibility.Visible;
                    break;
                default:
                    // The counter is left above 4, so any further UpdateState call raises the
                    // event again.
                    TutorialCompleted?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
    }
}
