/*
 * Code-behind for a category page that shows three lists from one CategoryDetailViewModel: latest,
 * hot and recommended. The constructor binds each list control straight to its collection. On
 * navigation, the category is read from the query string and passed to the view model through
 * SetDownloadTarget. Selection and load-more events are forwarded to the view model's commands,
 * with a string naming the list that needs more.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel.Category;

using AlviRo.Components;

namespace AlviRo.MainApp.Views.Category
{
    public partial class CategoryDetailView : PhoneApplicationPage
    {
        /// <summary>
        /// Filled from the query string on the first navigation; an empty categoryId means that has
        /// not happened yet.
        /// </summary>
        string categoryEnName = string.Empty;
        string categoryId = string.Empty;
        string categoryName = string.Empty;
        CategoryDetailViewModel dataContext;
        public CategoryDetailView()
        {
            InitializeComponent();
            dataContext = new CategoryDetailViewModel();
            this.DataContext = dataContext;

            AlviRo.Components.ApplicationBarBuilder.BuildApplicationBar(this, "分类页", true, true, true, true,true);
            LatestELB.ItemsSource = dataContext.LatestList;
            HotELB.ItemsSource = dataContext.HotList;
            RecommendELB.ItemsSource = dataContext.RecommendList;
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataContext.ListSelectionChanged.Execute(e);
        }

        private void LatestELB_LoadNext(object sender, System.EventArgs e)
        {
            // The same LoadNext command serves all three lists; "Latest", "Hot" and "Recommend"
            // tell it which one to extend.
            dataContext.LoadNext.Execute("Latest");
        }

        private void HotELB_LoadNext(object sender, System.EventArgs e)
        {
            dataContext.LoadNext.Execute("Hot");
        }

        private void RecommendELB_LoadNext(object sender, System.EventArgs e)
        {
            dataContext.LoadNext.Execute("Recommend");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Reading the query only while categoryId is empty keeps a return to this page from
            // resetting the download target.
            if (string.IsNullOrEmpty(categoryId))
            {
                IDictionary<string, string> para = NavigationContext.QueryString;

                para.TryGetValue("categoryEnName", out categoryEnName);
                para.TryGetValue("categoryId", out categoryId);
                para.TryGetValue("categoryName", out categoryName);

                if (string.IsNullOrEmpty(categoryId))
                {
                    NavigationService.GoBack();
                }
                dataContext.SetDownloadTarget(categoryEnName);
            }
        }
    }
}
