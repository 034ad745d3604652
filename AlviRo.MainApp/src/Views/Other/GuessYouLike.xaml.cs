/*
 * Page that shows one main-page list in guess-you-like mode. Its GuessYou element is given a
 * MainPageDataItemViewModel for that item type, and the application bar uses the page's own title
 * resource.
 */
using Microsoft.Phone.Controls;
using AlviRo.Components;
using AlviRo.Model;
using AlviRo.MainApp.ViewModel.MainPage;

namespace AlviRo.MainApp.Views.Other
{
    public partial class GuessYouLike : PhoneApplicationPage
    {
        private bool Inited = false;

        public GuessYouLike()
        {
            InitializeComponent();
            GuessYou.DataContext = new MainPageDataItemViewModel(MainPageItemType.GuessYouLike);
            ApplicationBarBuilder.BuildApplicationBar(this, AppResources.AppResources.GuessYou, true, true, true, true, true);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }
    }
}
