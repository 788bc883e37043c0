/*
 * Hosts the home page, bound to its own new HomeViewModel, with a help button that opens an info
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;
using GarsaNor.ViewModels;

namespace GarsaNor.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
            DataContext = new HomeViewModel();
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Ana Sayfa",
                "Bu sayfa sisteminizdeki gereksiz dosyaları tek tıkla temizlemenizi sağlar. İstemediğiniz temizlik alanlarını yan taraftaki menüden kapatabilirsiniz.",
                CustomMessageBoxButton.Ok);
        }
    }
}
