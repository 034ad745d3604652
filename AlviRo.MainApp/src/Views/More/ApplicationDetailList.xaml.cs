/*
 * Code-behind for a page that lists applications of one kind, split into software and game lists.
 * On the first navigation, the query string's type picks which ApplicationDetailListViewModel to
 * build. The two list controls are then bound to its collections and RunInit starts it, and later
 * navigations keep that view model. Selection and load-more events go to the view model's
 * commands, with "soft" or "game" naming the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using AlviRo.MainApp.ViewModel.More;
using AlviRo.Model;
using System.Collections.Generic;
using AlviRo.MainApp.Controls;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.More
{
    public partial class ApplicationDetailList : PhoneApplicationPage
    {
        private bool inited = false;
        /// <summary>
        /// Built with no type at first; it stays in use when the query's type matches none of the
        /// four known values.
        /// </summary>
        ApplicationDetailListViewModel dataContext = new ApplicationDetailListViewModel();
        private string type;
        public ApplicationDetailList()
        {     
            InitializeComponent();

            ApplicationBarBuilder.BuildApplicationBar(this, "更多页", true, true, true, true,true);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Guarded so that returning to the page keeps the lists and paging already loaded.
            if (!inited)
            {
                IDictionary<string, string> para = NavigationContext.QueryString;
                para.TryGetValue("type",out type);

                if (type.Equals("zune"))
                {
                    dataContext = new ApplicationDetailListViewModel(MainPageItemType.Zune);
                }
                if (type.Equals("latest"))
                {
                    dataContext = new ApplicationDetailListViewModel(MainPageItemType.Latest);
                }
                if (type.Equals("popular"))
                {
                    dataContext = new ApplicationDetailListViewModel(MainPageItemType.Popular);
                }
                if (type.Equals("guessyoulike"))
                {
                    dataContext = new ApplicationDetailListViewModel(MainPageItemType.GuessYouLike);
                }

                // Binding happens only after the view model is chosen, since the one from the
                // field initializer may just have been replaced.
                this.DataContext = dataContext;
                SoftELB.ItemsSource = dataContext.SoftList;
                GameELB.ItemsSource = dataContext.GameList;
                dataContext.RunInit();

                inited = true;
            }
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataContext.ListSelectionChanged.Execute(e);
        }

        private void SoftELB_LoadNext(object sender, EventArgs e)
        {
            dataContext.LoadNext.Execute("soft");
        }

        private void GameELB_LoadNext(object sender, EventArgs e)
        {
            dataContext.LoadNext.Execute("game");
        }
    }
}
