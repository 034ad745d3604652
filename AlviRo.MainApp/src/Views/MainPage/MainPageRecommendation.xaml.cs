using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using AlviRo.MainApp.ViewModel.MainPage;

namespace AlviRo.MainApp.Views.MainPage
{
	public partial class MainPageRecommendation : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML; the constructor has no other state or setup.
		/// </summary>
		public MainPageRecommendation()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
			var viewModel = (MainPageRecommendationViewModel)DataContext;
			viewModel.RecommendationItemInit.Execute(Banner);
			ELB.ItemsSource = viewModel.ApplicationList;
			Controls.AppInfoListItem.JoinMenu(ELB);
			viewModel.Init.Execute(null);
			// Loaded comes again on each return to the page; the joins are made once.
			LayoutRoot.Loaded -= LayoutRoot_Loaded;
		}

		private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((MainPageRecommendationViewModel)DataContext).ListSelectionChanged.Execute(e);
		}
	}
}
