/*
 * Page that shows one subject. It creates its own SubjectDetailViewModel, and on navigation copies
 * the subject stored in isolated storage settings under "subject" into that view model and into
 * the header controls, then starts the download. The list control is fed by hand from AppList each
 * time the view model reports that property changed.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel.Category;
using AlviRo.Model;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.Views.Category
{
    public partial class SubjectDetailView : PhoneApplicationPage
    {
        private SubjectDetailViewModel dataContext;
        private string subjectId;

        public SubjectDetailView()
        {
            InitializeComponent();
            dataContext = new SubjectDetailViewModel();
            DataContext = dataContext;            
            ApplicationBarBuilder.BuildApplicationBar(this, AppResources.AppResources.IndexTitle,
                                                       true, true, true, true, true);
            // The download replaces AppList with the grouped apps.
            dataContext.PropertyChanged += (s, e) =>
            {
                // Only the AppList change is forwarded; the header controls are set directly in
                // OnNavigatedTo instead.
                if (e.PropertyName == "AppList")
                    ELB.ItemsSource = dataContext.AppList;
            };
        }

        private void ELB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataContext.ListSelectionChanged.Execute(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (string.IsNullOrEmpty(subjectId))
            {
                string strSubJectId = string.Empty;
                NavigationContext.QueryString.TryGetValue("subjectId", out strSubJectId);
                // The subject is read from settings, not from the query string, so it must have
                // been stored under "subject" before navigating here.
                Subject subject = IsolatedStorageSettingsHelper.GetValue("subject") as Subject;
                dataContext.SubjectId = subject.SubjectId;
                dataContext.SubjectIcon = subject.SubjectIconPath.StartsWith("http://") ? subject.SubjectIconPath : "http://wp.appstore.example" + subject.SubjectIconPath;
                dataContext.SubjectTitle = subject.SubjectName;
                dataContext.SubjectDes = subject.SubjectInfoDesc;
                dataContext.SubjectViewCount = subject.ViewCount.ToString();
                SubjectIcon.Source = new BitmapImage(new System.Uri(dataContext.SubjectIcon));
                SubjectTitle.Text = dataContext.SubjectTitle;
                SubjectViewCount.Text = dataContext.SubjectViewCount;
                SubjectDes.Text = dataContext.SubjectDes;
                // Started last, because InitData builds its request from the SubjectId set above.
                dataContext.InitData();
            }
        }
    }
}
