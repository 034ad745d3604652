/*
 * Page for commenting on and sharing one app. On its first navigation it reads the type, id, name,
 * English name and category from the query string and takes App.CurrentFocusedApplication. The
 * share buttons build a link from category, id and English name and hand it to a browser, SMS or
 * email task. The comment button sends a GET request with WebClient and shows a message chosen by
 * the server's result code.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using AlviRo.MainApp.ViewModel.AppInfo;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.AppInfo
{
    public partial class CommentAndShare : PhoneApplicationPage
    {
        /// <summary>
        /// An empty value marks the page as not yet initialised; OnNavigatedTo replaces it with the
        /// requested type.
        /// </summary>
        private string actionType = "";
        private AppInfoViewModel appInfo;
        private string appId = "";
        private string AppEnName = "";
        private string categoryEnName = "";
        private string commentContent;

        public CommentAndShare()
        {
            InitializeComponent();
            ApplicationBarBuilder.BuildApplicationBar(this, "", true, true, true, true, true);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Guards against re-reading the query on later navigations, such as returning from a
            // launched share task.
            if (this.actionType == "")
            {
                var typeStr = "";
                string appName=string.Empty;
                var dictionary = NavigationContext.QueryString;
                // TryGetValue sets a missing key's value to null; string.Format then renders a
                // null appId, AppEnName or categoryEnName as empty text in the links.
                dictionary.TryGetValue("type", out typeStr);
                dictionary.TryGetValue("id", out appId);
                dictionary.TryGetValue("name", out appName);
                dictionary.TryGetValue("enName", out AppEnName);
                dictionary.TryGetValue("category", out categoryEnName);
                Title.Text = "把" + appName + "分享给朋友";
                this.actionType = typeStr;
                if (actionType == "DoShare")
                {
                    // A type of "DoShare" makes the container open on its second item instead of
                    // the first.
                    PagesContainer.DefaultItem = PagesContainer.Items[1];
                }
                appInfo = App.CurrentFocusedApplication;
            }
        }

        private void BlogShare_Click(object sender, RoutedEventArgs e)
        {
            // The share page of the microblog the button names, with the text and link of the SMS share.
            string link = string.Format("http://app-portal.example/app/{0}/{1}_{2}.html", categoryEnName, appId, AppEnName);
            // The SinaBlogShare button gets the first share page; any other sender gets the
            // second. Both take the encoded title as {0} and the encoded link as {1}.
            string sharePage = sender == SinaBlogShare ? "http://service.weibo.com/share/share.php?title={0}&url={1}" : "http://v.t.qq.com/share/share.php?title={0}&url={1}";
            WebBrowserTask blogShareTask = new WebBrowserTask();
            blogShareTask.URL = string.Format(sharePage, ExceptionHelper.UrlEncode("我发现了一个好玩的应用，你也来试试吧:"), ExceptionHelper.UrlEncode(link));
            blogShareTask.Show();
        }

        private void SMSShare_Click(object sender, RoutedEventArgs e)
        {
            SmsComposeTask smsShareTask = new SmsComposeTask();
            smsShareTask.Body = string.Format("我发现了一个好玩的应用，你也来试试吧: http://app-portal.example/app/{0}/{1}_{2}.html",categoryEnName,appId,AppEnName);
            smsShareTask.Show();
        }

        private void MailShare_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask mailShareTask = new EmailComposeTask();
            mailShareTask.Body = string.Format("我发现了一个好玩的应用，你也来试试吧: http://app-portal.example/app/{0}/{1}_{2}.html", categoryEnName, appId, AppEnName);
            mailShareTask.Show();
        }

        private void SubmitComment_Click(object sender, RoutedEventArgs e)
        {
            this.commentContent = CommentContent.Text;
            var client = new WebClient();
            client.DownloadStringCompleted += client_DownloadStringCompleted;
            // The user name is fixed and encoded and the password is left empty; appId is appended
            // without encoding, while the comment text is encoded.
            string parameters ="&ename=" + HttpUtility.UrlEncode("游客")+
            "&pass=&id=" + appId+
            "&content=" + HttpUtility.UrlEncode(this.commentContent);
            client.DownloadStringAsync(new Uri("http://app-portal.example/AppComment.aspx?c=&a=post&f=client" + parameters));
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On a transport error, Result is not read, because WebClient throws when Result is
            // accessed after an error.
            if (e.Error != null)
            {
                MessageBox.Show("通信过过程中发生错误，请稍候再试!");
                return;
            }
            var result = e.Result;
            // The server's reply is matched exactly: "1" means posted, "-1" means posted too soon,
            // and anything else counts as a failure.
            if (result.Equals("1"))
            {
                MessageBox.Show("评论发表成功!");
            }
            else if (result.Equals("-1"))
            {
                MessageBox.Show("你发表评论过快，请30秒后重试!");
            }
            else
            {
                MessageBox.Show("评论发表失败，请稍候再试!");
            }
        }
        private void postHelper_CallBack(object sender, EventArgs e)
        {
            MessageBox.Show((sender as string));
        }
    }
}
