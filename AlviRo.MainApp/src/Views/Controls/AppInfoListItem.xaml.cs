using System;
using System.Windows;
using System.Windows.Controls;
using AlviRo.MainApp.ViewModel.MainPage;
using AlviRo.Model;
using AlviRo.MainApp.ViewModel;
using AlviRo.MainApp.ViewModel.AppInfo;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class AppInfoListItem : UserControl
    {
        public AppInfoListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives a list of apps this item's menu, opened by holding one of its apps: the held app is
        /// the item's data.
        /// </summary>
        public static void JoinMenu(FrameworkElement list)
        {
            var item = new AppInfoListItem();
            item.sectionContextMenu.Opened += (s, e) => item.DataContext = item.sectionContextMenu.DataContext;
            ContextMenuService.SetContextMenu(list, item.sectionContextMenu);
        }

        /// <summary>
        /// Gives a list of apps a menu, opened by holding one of its apps, whose entries (marketplace
        /// download, free download, comment/share, detail) run the list's commands on the held app.
        /// </summary>
        public static void JoinMenu(FrameworkElement list, ApplicationListContextMenu commands)
        {
            var menu = new ContextMenu();
            foreach (var command in new[] { commands.ZuneDownload, commands.FreeDownload, commands.CommentShare, commands.Detail })
            {
                var entry = new MenuItem();
                entry.Click += (s, e) => command.Execute(entry.DataContext);
                menu.Items.Add(entry);
            }
            ContextMenuService.SetContextMenu(list, menu);
        }

        private void ZuneDownload_Click(object sender, RoutedEventArgs e)
        {
            // Each menu action expects an ApplicationInfo as the DataContext.
            var info = DataContext as ApplicationInfo;
            ApplicationDownloadHandler.ProcessZuneDownload(info.ZuneUrl);
        }

        private void FreeDownload_Click(object sender, RoutedEventArgs e)
        {
            var appInfo = DataContext as ApplicationInfo;
            // The id is stored in settings as well as in the query string. App clears this key on
            // exit.
            IsolatedStorageSettingsHelper.SetValue("AppDetailId", appInfo.AppId);
            NavigationHelper.Navigation(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + appInfo.AppId + "&type=freedown", UriKind.Relative));
        }

        private void CommentShare_Click(object sender, RoutedEventArgs e)
        {
            var appInfo = DataContext as ApplicationInfo;
            // No type is passed here, so CommentAndShare opens on its comment item.
            NavigationHelper.Navigation(new Uri("/Views/AppInfo/CommentAndShare.xaml?id=" + appInfo.AppId+"&name="+System.Net.HttpUtility.UrlEncode(appInfo.AppName), UriKind.Relative));  
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            var appInfo = DataContext as ApplicationInfo;
            IsolatedStorageSettingsHelper.SetValue("AppDetailId", appInfo.AppId);
            NavigationHelper.Navigation(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + appInfo.AppId, UriKind.Relative));   

        }
    }
}
