/*
 * Hosts the FAQ page, which only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace GarsaNor.Views
{
    public partial class FaqView : UserControl
    {
        public FaqView()
        {
            InitializeComponent();
        }
    }
}
