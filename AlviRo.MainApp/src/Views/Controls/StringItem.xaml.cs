/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class StringItem : UserControl
    {
        public StringItem()
        {
            InitializeComponent();
        }
    }
}
