using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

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
	}
}
