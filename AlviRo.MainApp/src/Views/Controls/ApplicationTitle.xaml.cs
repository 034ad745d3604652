using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace AlviRo.MainApp.Views.Controls
{
	public partial class ApplicationTitle : UserControl
	{
		/// <summary>
		/// Backing field for Title, kept so the getter returns the last value set.
		/// </summary>
		private string title;
		/// <summary>
		/// Property that sets the text of the application title as it appears above the main content area.
		/// </summary>
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				// Pushes the value straight into the text block, so setting Title before
				// InitializeComponent would fail on a null UCTitle.
				UCTitle.Text = value;
			}
		}

		/// <summary>
		/// Builds the control from its XAML; Title is only safe to set after this runs.
		/// </summary>
		public ApplicationTitle()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
