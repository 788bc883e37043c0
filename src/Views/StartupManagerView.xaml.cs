/*
 * Lists the programs that start with Windows and lets the user disable one. The list comes from a
 * StartupManagerService created in the constructor. It is loaded on Loaded and again after every
 * successful disable. Each disable button carries its item in Tag: the user confirms, the service
 * tries the change, and a failure is reported in a message box. Texts come from app resources with
 * English fallbacks.
 */
using System.Windows;
using System.Windows.Controls;
using GarsaNor.Services;

namespace GarsaNor.Views
{
    public partial class StartupManagerView : UserControl
    {
        private readonly StartupManagerService _startupService;

        public StartupManagerView()
        {
            InitializeComponent();
            _startupService = new StartupManagerService();
        }

        /// <summary>
        /// Runs on each Loaded event, so the list is re-read whenever the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadItems();
        }

        private void LoadItems()
        {
            try
            {
                var items = _startupService.GetStartupItems();
                StartupList.ItemsSource = items;
                // An empty result shows the no-items panel instead of the list.
                NoItemsPanel.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (System.Exception ex)
            {
                // Service errors are logged and shown to the user, and the list keeps what it had
                // before.
                Logger.LogError(ex, "StartupManagerView.LoadItems");
                MessageBox.Show(ex.Message, Application.Current.TryFindResource("StrError")?.ToString() ?? "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnDisable_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from anything but a Button whose Tag holds a StartupItem are ignored.
            if (sender is Button btn && btn.Tag is StartupManagerService.StartupItem item)
            {
                string? disableMsg = Application.Current.TryFindResource("StrConfirmDisable")?.ToString() 
                    ?? "Are you sure you want to disable {0} from starting with Windows?";
                string? confirmTitle = Application.Current.TryFindResource("StrConfirm")?.ToString() 
                    ?? "Confirm";
                
                // The resource text needs a {0} slot, which receives the item name.
                var result = MessageBox.Show(string.Format(disableMsg, item.Name), confirmTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    // A false return means the change was not made; the list is reloaded only on
                    // success.
                    if (_startupService.DisableItem(item))
                    {
                        LoadItems();
                    }
                    else
                    {
                        string? errorMsg = Application.Current.TryFindResource("StrDisableError")?.ToString() 
                            ?? "Could not disable this item. It might require administrator privileges.";
                        string? errorTitle = Application.Current.TryFindResource("StrError")?.ToString() 
                            ?? "Error";
                        
                        MessageBox.Show(errorMsg, errorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Başlangıç Yöneticisi", "Bilgisayarınız açılırken otomatik başlayan programları yöneterek açılış süresini hızlandırabilirsiniz.", CustomMessageBoxButton.Ok);
        }
    }
}
