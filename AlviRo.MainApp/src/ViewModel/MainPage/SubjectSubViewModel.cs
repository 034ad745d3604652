/*
 * Pages through a subject list from a web service into a bound collection, with one WebClient
 * shared by every request. LoadNextPage starts a request only when a further page may exist and
 * none is in flight. SubjectsDownloadCompleted parses the result, advances the page number,
 * appends the subjects, queues their icons and decides whether another page exists. Init loads the
 * first page once, LoadNext loads later pages, and selecting an entry stores that subject and
 * navigates to its detail view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Windows.Controls;
using AlviRo.Components;
using AlviRo.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.ViewModel.MainPage
{
    public class SubjectSubViewModel : ViewModelBase
    {
        private bool inited;

        /// <summary>
        /// Becomes false once a page returns other than 10 subjects, after which LoadNextPage
        /// starts nothing.
        /// </summary>
        bool nextExist = true;

        /// <summary>
        /// 1-based number of the next page to request; incremented only after a successful
        /// response, so a failed page is requested again.
        /// </summary>
        int page = 1;

        RelayCommand _loadNext;
        WebClient wc = new WebClient();

        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;

        private RelayCommand _init;

        SubjectIconDownloaderInstance _subjectIconDownloader;

        private bool _loadingNext;
        private ObservableCollection<Subject> _subjects;
        /// <summary>
        /// Sets and gets the LoadNext property.
        /// </summary>
        public RelayCommand LoadNext
        {
            get
            {
                // LoadingNext takes the state LoadNextPage left, so it stays false when no request
                // was started because there are no more pages.
                return _loadNext ?? (_loadNext =
                    new RelayCommand(() =>
                                     {
                                         LoadNextPage();
                                         LoadingNext = _loadingNext;
                                     }));
            }

            set { _loadNext = value; }
        }
        

        /// <summary>
        /// Lists the selection changed.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                return this._listSelectionChanged ?? (this._listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(p =>
                {
                    if (p.AddedItems.Count < 1)
                    {
                        return;
                    }

                    // The added item must be a LongListSelectorItem wrapping a Subject, otherwise
                    // the cast throws.
                    var selectItem = (Subject)((LongListSelectorItem)p.AddedItems[0]).Item;
                    // The whole selected subject is stored under the settings key "subject" and
                    // its SubjectId goes in the query string.
                    IsolatedStorageSettingsHelper.SetValue("subject", selectItem);
                    NavigationHelper.Navigate(new Uri("/Views/Category/SubjectDetailView.xaml?subjectId=" + selectItem.SubjectId, UriKind.Relative));
                }));
            }

            set
            {
                this._listSelectionChanged = value;
            }
        }

        /// <summary>
        /// Sets and gets the Init property.
        /// </summary>
        public RelayCommand Init
        {
            get
            {
                return this._init ?? (this._init = new RelayCommand(() =>
                {
                    if (!inited)
                    {
                        this.LoadNextPage();
                        // LoadNextPage sets only the backing field, so assigning the property here
                        // raises the LoadingNext notification.
                        LoadingNext = true;
                        inited = true;
                    }
                }));
            }

            set
            {
                this._init = value;
            }
        }



        public bool LoadingNext
        {
            get { return _loadingNext; }
            set
            {
                _loadingNext = value;
                RaisePropertyChanged("LoadingNext");
            }
        }




        public ObservableCollection<Subject> Subjects
        {
            get { return _subjects; }
            set { _subjects = value; }
        }

        

        public SubjectSubViewModel()
        {
            _subjects = new ObservableCollection<Subject>();

            _subjectIconDownloader = new SubjectIconDownloaderInstance();
            wc.DownloadStringCompleted += SubjectsDownloadCompleted;

        }

        /// <summary>
        /// The WebClient delivers each finished request here, and an error clears the loading flag
        /// but leaves the page number unchanged.
        /// </summary>
        void SubjectsDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LoadingNext = false;
                ExceptionHelper.ProcessException(e.Error);
                return;
            }
            var pageSubjects = XMLParser.ParseSubject(e.Result);
            page++;
            LoadingNext = false;

            // Example: a page of 10 subjects keeps nextExist true, so one more request follows; if
            // that page comes back empty, nextExist turns false.
            nextExist = pageSubjects.Count == 10;
            foreach (var subject in pageSubjects)
            {
                Subjects.Add(subject);
            }
            _subjectIconDownloader.AddNeedDownload(pageSubjects);
        }

        public void LoadNextPage()
        {
            if (nextExist && !_loadingNext)
            {
                wc.DownloadStringAsync(new Uri("http://wp.appstore.example/api/subjectlist.aspx?f=client&page=" + page));
                // Set without notification; callers raise LoadingNext themselves. While it is true
                // the guard keeps a second DownloadStringAsync off the shared WebClient.
                _loadingNext = true;
            }
        }
    }
}
