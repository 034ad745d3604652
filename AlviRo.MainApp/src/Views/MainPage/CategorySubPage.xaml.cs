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

        private CategorySubViewModel ViewModel
        {
            get { return (CategorySubViewModel)DataContext; }
        }

        /// <summary>
        /// The view model swaps CategoryList for the games or software list, so the list follows
        /// the property.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            ELB.ItemsSource = ViewModel.CategoryList;
            ViewModel.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == "CategoryList")
                    ELB.ItemsSource = ViewModel.CategoryList;
            };
            ViewModel.Init.Execute(null);
            // Loaded comes again on each return to the page; the joins are made once.
            LayoutRoot.Loaded -= LayoutRoot_Loaded;
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.ListSelectionChanged.Execute(e);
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
