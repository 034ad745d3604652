/*
 * User control for one marquee entry; its content comes entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using AlviRo.MainApp.ViewModel.AppInfo;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class MarqueeItem : UserControl
    {
        public MarqueeItem()
        {
            InitializeComponent();
        }
    }
}
