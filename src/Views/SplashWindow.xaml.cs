/*
 * A window with no logic beyond loading its XAML layout.
 */
using System.Windows;

namespace GarsaNor.Views
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
