using System.Windows;
using System.Windows.Controls;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel.MainPage;
using AlviRo.Model;

namespace AlviRo.MainApp.Views.MainPage
{
    public partial class CategorySubPage : UserControl
    {
        /// <summary>
        /// Hosts the category list with software and game buttons.
        /// </summary>
        public CategorySubPage()
        {
            InitializeComponent();
        }
    }
}
