/*
 * Lists saved cleaning history, which is loaded through HistoryService once the control has
 * loaded, and shows an empty-state panel when nothing comes back. Whenever ConfigManager raises
 * LanguageChanged, it reapplies its XAML language and refreshes the list so bound text re-renders.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GarsaNor.Services;

namespace GarsaNor.Views
{
    public partial class HistoryView : UserControl
    {
        private readonly HistoryService _historyService;

        public HistoryView()
        {
            InitializeComponent();
            _historyService = new HistoryService();
            // Runs once at construction so the initial language matches the settings before any
            // change event fires.
            UpdateLanguage();
            ConfigManager.LanguageChanged += UpdateLanguage;
        }

        private void UpdateLanguage()
        {
            // Dispatcher.Invoke lets the handler run correctly even when the event is raised off
            // the UI thread. The null check covers a call made before the list exists.
            Dispatcher.Invoke(() =>
            {
                Language = System.Windows.Markup.XmlLanguage.GetLanguage(ConfigManager.Settings.Language);
                if (HistoryList != null) HistoryList.Items.Refresh();
            });
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadHistory();
        }

        private async Task LoadHistory()
        {
            // A load failure is logged: the list keeps its previous source and the empty-state
            // panel stays unchanged.
            try
            {
                var history = await _historyService.LoadHistoryAsync();
                HistoryList.ItemsSource = history;
                // A null result and an empty list both show the empty-state panel.
                NoHistoryPanel.Visibility = (history == null || history.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (System.Exception ex) { Logger.LogError(ex, "HistoryView.LoadHistory"); }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Temizlik Geçmişi",
                "Daha önce yaptığınız tüm temizlik işlemlerinin kayıtlarını, tarihlerini ve kazandığınız alanı burada inceleyebilirsiniz.",
                CustomMessageBoxButton.Ok);
        }
    }
}
