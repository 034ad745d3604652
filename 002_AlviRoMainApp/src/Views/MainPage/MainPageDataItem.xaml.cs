using System.Windows;
using System.Windows.Controls;
using AlviRo.MainApp.Controls;

namespace AlviRo.MainApp.Views.MainPage
{
    public partial class MainPageDataItem : UserControl
    {
        /// <summary>
        /// Item template for main-page list entries; the layout and bindings live in the XAML, so
        /// the code-behind only builds the component tree.
        /// </summary>
        public MainPageDataItem()
        {
            InitializeComponent();
        }
    }
}
