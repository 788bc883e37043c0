/*
 * Shows a modal message dialog and reports the clicked button through its own result enum. The
 * static Show builds the window, sets its owner, waits in ShowDialog until a click handler stores
 * a result and closes the window, then returns that result. The constructor picks which buttons
 * are visible from the button set passed in.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarsaNor.Views
{
    public enum CustomMessageBoxResult
    {
        Ok,
        Yes,
        No,
        Cancel
    }

    public enum CustomMessageBoxButton
    {
        Ok,
        YesNo
    }

    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Stays Cancel when the window is closed without a button click, because only the click
        /// handlers change it.
        /// </summary>
        public CustomMessageBoxResult Result { get; private set; } = CustomMessageBoxResult.Cancel;

        public CustomMessageBox(string title, string message, CustomMessageBoxButton buttons)
        {
            InitializeComponent();
            TxtTitle.Text = title;
            TxtMessage.Text = message;

            // Ok shows only the Ok button. YesNo shows Yes and No and hides Ok.
            if (buttons == CustomMessageBoxButton.Ok)
            {
                BtnYes.Visibility = Visibility.Collapsed;
                BtnNo.Visibility = Visibility.Collapsed;
                BtnOk.Visibility = Visibility.Visible;
            }
            else if (buttons == CustomMessageBoxButton.YesNo)
            {
                BtnYes.Visibility = Visibility.Visible;
                BtnNo.Visibility = Visibility.Visible;
                BtnOk.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = CustomMessageBoxResult.Yes;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = CustomMessageBoxResult.No;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = CustomMessageBoxResult.Ok;
            Close();
        }

        public static CustomMessageBoxResult Show(Window? owner, string title, string message, CustomMessageBoxButton buttons)
        {
            var dlg = new CustomMessageBox(title, message, buttons)
            {
                Owner = owner
            };
            // ShowDialog blocks until the window closes, so Result is final when the next line
            // reads it.
            dlg.ShowDialog();
            return dlg.Result;
        }
    }
}
