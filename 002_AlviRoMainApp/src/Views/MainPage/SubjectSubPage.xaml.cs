using System.Windows;
using System.Windows.Controls;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel.MainPage;
using AlviRo.Model;

namespace AlviRo.MainApp.Views.MainPage
{
    public partial class SubjectSubPage : UserControl
    {
        /// <summary>
        /// Hosts the subject list. Its item selection is left to the list control.
        /// </summary>
        public SubjectSubPage()
        {
            InitializeComponent();
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
