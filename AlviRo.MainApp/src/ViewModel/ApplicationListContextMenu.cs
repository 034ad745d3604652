/*
 * Supplies four commands that a per-app context menu binds to. Each one casts its parameter to
 * ApplicationInfo and does nothing for null. Zune download hands the item's marketplace URL to
 * ApplicationDownloadHandler, and the other three navigate through NavigationHelper to a detail or
 * comment page built from AppId. Each command is built on the first read of its property and
 * cached in a backing field, and the commands share no other state.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AlviRo.Components;
using AlviRo.Model;
namespace AlviRo.MainApp.ViewModel
{
    /// <summary>
    /// Commands for the per-app context menu. Each command takes the ApplicationInfo of the row as
    /// its parameter.
    /// </summary>
    public class ApplicationListContextMenu:ViewModelBase
    {
        private RelayCommand<Object> _ZuneDownload;
        public RelayCommand<Object> ZuneDownload
        {
            get
            {
                // Built on first read and cached, so every binding that reads the property gets
                // the same command instance.
                if (_ZuneDownload == null)
                {
                    _ZuneDownload = new RelayCommand<object>(
                        (p) =>
                        {
                            // A direct cast, so any non-null parameter that is not an
                            // ApplicationInfo throws. Null passes through and is ignored.
                            ApplicationInfo info = (ApplicationInfo)p;
                            if (info != null)
                            {
                                // Without a marketplace URL the user sees a message and nothing is
                                // launched.
                                if (string.IsNullOrEmpty(info.ZuneUrl))
                                {
                                    MessageBox.Show("Zune下载地址不存在");
                                    return;
                                }
                                // The URL is passed on as stored, with no encoding or checks
                                // beyond the empty test above.
                                ApplicationDownloadHandler.ProcessZuneDownload(info.ZuneUrl);
                            }

                        });
                }
                return _ZuneDownload;
            }
            set
            {
                // The setter stores the new command without raising PropertyChanged, so a binding
                // that already read the old command keeps using it.
                _ZuneDownload = value;
            }
        }

        private RelayCommand<Object> _FreeDownload;
        public RelayCommand<Object> FreeDownload
        {
            get
            {
                if (_FreeDownload == null)
                {
                    _FreeDownload = new RelayCommand<object>(
                        (p) =>
                        {
                            // Same cast rule as ZuneDownload: null is ignored and a parameter of
                            // another type throws.
                            ApplicationInfo info = (ApplicationInfo)p;
                            if (info != null)
                            {
                                // Opens the detail page with type=freedown, so that page can start
                                // the free download.
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + info.AppId + "&type=freedown", UriKind.Relative));
                            }

                        });
                }
                return _FreeDownload;
            }
            set
            {
                _FreeDownload = value;
            }
        }

        private RelayCommand<Object> _CommentShare;
        public RelayCommand<Object> CommentShare
        {
            get
            {
                if (_CommentShare == null)
                {
                    _CommentShare = new RelayCommand<object>(
                        (p) =>
                        {
                            ApplicationInfo info = (ApplicationInfo)p;
                            // Without encoding, a name containing characters such as & or = would
                            // split into extra query parameters and cut the name short.
                            if (info != null)
                            {
                                // AppName is escaped for the query string.
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/CommentAndShare.xaml?id=" + info.AppId + "&name=" + System.Net.HttpUtility.UrlEncode(info.AppName), UriKind.Relative));
                            }

                        });
                }
                return _CommentShare;
            }
            set
            {
                _CommentShare = value;
            }
        }

        private RelayCommand<Object> _Detail;
        public RelayCommand<Object> Detail
        {
            get
            {
                if (_Detail == null)
                {
                    _Detail = new RelayCommand<object>(
                        (p) =>
                        {
                            ApplicationInfo info = (ApplicationInfo)p;
                            if (info != null)
                            {
                                // Same page and AppDetailId as FreeDownload but with no type
                                // value, so the detail page opens without being told to start a
                                // download.
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + info.AppId, UriKind.Relative));
                            }

                        });
                }
                return _Detail;
            }
            set
            {
                _Detail = value;
            }
        }
    }
}
