using System.Windows;
using System.Windows.Controls;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel.MainPage;

namespace AlviRo.MainApp.Views.MainPage
{
    public partial class MainPageDataItem : UserControl
    {
        /// <summary>
        /// One main-page list; once loaded it shows and starts its view model's list.
        /// </summary>
        public MainPageDataItem()
        {
            InitializeComponent();
        }

        private MainPageDataItemViewModel ViewModel
        {
            get { return (MainPageDataItemViewModel)DataContext; }
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            ELB.ItemsSource = ViewModel.ApplicationList;
            Controls.AppInfoListItem.JoinMenu(ELB, ViewModel.AppListContextMenu);
            ViewModel.Init.Execute(null);
            // Loaded comes again on each return to the page; the joins are made once.
            LayoutRoot.Loaded -= LayoutRoot_Loaded;
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.ListSelectionChanged.Execute(e);
        }

        private void ELB_LoadNext(object sender, System.EventArgs e)
        {
            ViewModel.LoadNext.Execute(null);
        }

        private void btnSoftWare_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadSoftware.Execute(ELB);
        }

        private void btnGame_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadGame.Execute(ELB);
        }
    }
}
