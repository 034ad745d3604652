/*
 * User control whose code only builds its markup's visual tree; it holds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace AlviRo.MainApp.Views.Controls
{
	public partial class NoData : UserControl
	{
		public NoData()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
