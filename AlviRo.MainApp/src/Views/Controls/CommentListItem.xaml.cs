/*
 * User control for one entry in a comment list, loaded from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class CommentListItem : UserControl
    {
        public CommentListItem()
        {
            InitializeComponent();
        }
    }
}
