/*
 * Code-behind for a list item user control whose only logic is loading its XAML in the
 * constructor.
 */
using AlviRo.Model;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class TopicsListItem : UserControl
    {
        public TopicsListItem()
        {
            InitializeComponent();
        }
    }
}
