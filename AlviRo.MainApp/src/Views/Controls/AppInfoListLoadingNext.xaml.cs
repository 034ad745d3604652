/*
 * Code-behind for a XAML user control that adds no behavior of its own; the constructor only loads
 * the markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.Views.Controls 
{
    /// <summary>
    /// 用于App列表的翻页控制。
    /// </summary>
    public partial class AppInfoListLoadingNext : UserControl
    {
        public AppInfoListLoadingNext()
        {
            InitializeComponent();
        }
    }
}
