/*
 * Connects the subject list to the SubjectSubViewModel held in DataContext. Load, selection and
 * load-next events from the list are passed on to that view model's commands.
 */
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
        /// Hosts the subject list; choosing a subject runs the view model's selection command.
        /// </summary>
        public SubjectSubPage()
        {
            InitializeComponent();
        }

        private SubjectSubViewModel ViewModel
        {
            get { return (SubjectSubViewModel)DataContext; }
        }

        /// <summary>
        /// The list is bound to Subjects before Init runs. This handler stays attached, so Init
        /// runs again on every Loaded event.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            ELB.ItemsSource = ViewModel.Subjects;
            ViewModel.Init.Execute(null);
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.ListSelectionChanged.Execute(e);
        }

        private void ELB_LoadNext(object sender, System.EventArgs e)
        {
            ViewModel.LoadNext.Execute(null);
        }
    }
}
