using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel.Other;

namespace AlviRo.MainApp.Views.Other
{
    public partial class Search : PhoneApplicationPage
    {
        /// <summary>
        /// Each Search page owns its own view model, created fresh with the page.
        /// </summary>
        SearchViewModel dataContext;

        public Search()
        {
            InitializeComponent();
            dataContext = new SearchViewModel();
            DataContext = dataContext;
            ApplicationBarBuilder.BuildApplicationBar(this, "搜索", true, true, true, true, true);    
        }
    }
}
