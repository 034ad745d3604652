/*
 * View model for the main page. It holds one sub view model per section: three item lists that
 * differ only by MainPageItemType, plus subject, category and recommendation views. All six are
 * created in the constructor. Every setter except RecommendationDataContext raises
 * PropertyChanged, so bindings update when a section is replaced.
 */
using GalaSoft.MvvmLight;
using AlviRo.MainApp.ViewModel.MainPage;
using AlviRo.Model;
using GalaSoft.MvvmLight.Threading;

namespace AlviRo.MainApp.ViewModel.MainPage
{
    public class MainPageViewModel : ViewModelBase
    {
        private MainPageDataItemViewModel _zuneDataContext;
        public MainPageDataItemViewModel ZuneDataContext
        {
            get
            {
                return _zuneDataContext;
            }
            set
            {
                _zuneDataContext = value;
                RaisePropertyChanged("ZuneDataContext");
            }
        }

        private MainPageDataItemViewModel _latestDataContext;
        public MainPageDataItemViewModel LatestDataContext
        {
            get
            {
                return _latestDataContext;
            }
            set
            {
                _latestDataContext = value;
                RaisePropertyChanged("LatestDataContext");
            }
        }

        private MainPageDataItemViewModel _popularDataContext;
        public MainPageDataItemViewModel PopularDataContext
        {
            get
            {
                return _popularDataContext;
            }
            set
            {
                _popularDataContext = value;
                RaisePropertyChanged("PopularDataContext");
            }
        }

        private SubjectSubViewModel _subjectDataContext;
        public SubjectSubViewModel SubjectDataContext
        {
            get
            {
                return _subjectDataContext;
            }
            set
            {
                _subjectDataContext = value;
                RaisePropertyChanged("SubjectDataContext");
            }
        }

        private CategorySubViewModel _categoryDataContext;
        public CategorySubViewModel CategoryDataContext
        {
            get
            {
                return _categoryDataContext;
            }
            set
            {
                _categoryDataContext = value;
                RaisePropertyChanged("CategoryDataContext");
            }
        }

        private MainPageRecommendationViewModel _recommendationDataContext;
        /// <summary>
        /// This setter raises no PropertyChanged, so bindings see only the value that is present
        /// when they first read it.
        /// </summary>
        public MainPageRecommendationViewModel RecommendationDataContext{
            get
            {
                return _recommendationDataContext;
            }
            set
            {
                _recommendationDataContext = value;
            }
        }

        public MainPageViewModel()
        {
            // The Zune, Latest and Popular sections share one view model type, told apart by the
            // MainPageItemType passed in.
            ZuneDataContext = new MainPageDataItemViewModel(MainPageItemType.Zune);
            LatestDataContext = new MainPageDataItemViewModel(MainPageItemType.Latest);
            PopularDataContext = new MainPageDataItemViewModel(MainPageItemType.Popular);
            // Subject and category sections use their own view model types, each created with no
            // arguments.
            SubjectDataContext = new SubjectSubViewModel();
            CategoryDataContext = new CategorySubViewModel();
            RecommendationDataContext = new MainPageRecommendationViewModel();
        }

        public override void Cleanup()
        {
            // Adds nothing beyond the base class cleanup.
            base.Cleanup();
        }
    }
}
