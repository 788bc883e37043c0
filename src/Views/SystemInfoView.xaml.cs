/*
 * Code-behind for a control that binds to its own new SystemInfoViewModel and shows an explanatory
 * message box over its host window when the info button is clicked.
 */
using System.Windows.Controls;
using GarsaNor.ViewModels;

namespace GarsaNor.Views
{
    public partial class SystemInfoView : UserControl
    {
        public SystemInfoView()
        {
            InitializeComponent();
            DataContext = new SystemInfoViewModel();
        }

        private void BtnInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CustomMessageBox.Show(System.Windows.Window.GetWindow(this), "Sistem Bilgisi",
                "Bilgisayarınızın donanım özellikleri, işletim sistemi bilgileri ve bileşen detaylarını bu ekrandan görebilirsiniz.",
                CustomMessageBoxButton.Ok);
        }
    }
}
