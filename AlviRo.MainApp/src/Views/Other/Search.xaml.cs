/*
 * Builds the search page around its own SearchViewModel. The constructor binds the result list and
 * copies two view-model properties into the hot-keyword panel and the search bar. It also wires
 * the held result's menu to the app-list commands. After that, search bar and list events are
 * forwarded to the view model's commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel;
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
            ELB.ItemsSource = dataContext.ApplicationList;
            // A search hides the hot keywords; a tapped keyword is shown in the search bar.
            dataContext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ShowSearchKey")
                    HotContainer.Visibility = dataContext.ShowSearchKey;
                if (e.PropertyName == "KeyWords")
                    SearchBar.KeyWord = dataContext.KeyWords;
            };
            // The held result's menu runs the app-list commands on the held app.
            var commands = new ApplicationListContextMenu();
            // Each entry reads the menu's DataContext when it is clicked, which is the held
            // result. The Share entry runs the Detail command.
            ZuneDownload.Click += (s, e) => commands.ZuneDownload.Execute(sectionContextMenu.DataContext);
            FreeDownload.Click += (s, e) => commands.FreeDownload.Execute(sectionContextMenu.DataContext);
            CommentShare.Click += (s, e) => commands.CommentShare.Execute(sectionContextMenu.DataContext);
            Share.Click += (s, e) => commands.Detail.Execute(sectionContextMenu.DataContext);
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Init receives the hot-keyword control itself rather than data, and runs on every
            // Loaded event.
            dataContext.Init.Execute(HotKeyWords);
        }

        private void SearchBar_Search(object sender, EventArgs e)
        {
            // Both search commands receive the SearchBar control itself as their parameter.
            dataContext.Search.Execute(SearchBar);
        }

        private void SearchBar_KeyWordsCleared(object sender, EventArgs e)
        {
            dataContext.CancleSearch.Execute(SearchBar);
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataContext.ListSelectionChanged.Execute(e);
        }

        private void ELB_LoadNext(object sender, EventArgs e)
        {
            // When the list raises LoadNext, more results are requested with no parameter.
            dataContext.LoadNext.Execute(null);
        }
    }
}
