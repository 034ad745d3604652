/*
 * Lists the download addresses for one app version and starts a download when one of them is
 * tapped. Either the versionId constructor or LoadDiskList requests the address list from the
 * server. Both paths share DownloadDownloadPathCompleted, which parses Item elements into
 * VersionAddress objects, binds them to DownloadAddressList and hides both loading indicators, on
 * success and on error alike.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Xml.Linq;

using AlviRo.Components;
using AlviRo.Model;

namespace AlviRo.MainApp.Views.Controls
{
	/// <summary>
	/// 下载界面控件
	/// </summary>
	public partial class AppDownloadListItem : UserControl
	{
		public NavigationService NavigationService { get; set; }
		public AppDownloadListItem()
		{
			InitializeComponent();
			// Hooked up in the shared constructor so that both construction paths react to taps.
			this.DownloadAddressList.SelectionChanged += new SelectionChangedEventHandler(DownloadAddressList_SelectionChanged);
		}

		/// <summary>
		/// 下载列表选择改变
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownloadAddressList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				// Clearing the selection right afterwards lets the same address be tapped again;
				// the SelectionChanged event this raises has no added items and is skipped by the
				// count check.
				var item = e.AddedItems[0] as VersionAddress;
				(sender as ListBox).SelectedItem = null;

				ApplicationDownloadHandler.ProcessDownload(item.DownloadUrl, true);
			}
		}

		/// <summary>
		/// 控件创建
		/// </summary>
		/// <param name="versionId"></param>
		public AppDownloadListItem(string versionId)
			: this()
		{
			WebClient client = new WebClient();
			client.DownloadStringCompleted += DownloadDownloadPathCompleted;
			// The request starts at construction, so this path needs no call to LoadDiskList.
			client.DownloadStringAsync(new Uri("http://portal.example/api/downloadlist.aspx?vid=" + versionId, UriKind.RelativeOrAbsolute));
		}

		/// <summary>
		/// 请求
		/// </summary>
		/// <param name="versionId"></param>
		public void LoadDiskList(string versionId = "")
		{
			string vid = versionId;

			// With no argument, the version id is taken from the DataContext, which must then be
			// an AppVersion.
			if (string.IsNullOrEmpty(versionId))
			{
				vid = (this.DataContext as AppVersion).VersionId;
			}

			WebClient client = new WebClient();
			client.DownloadStringCompleted += DownloadDownloadPathCompleted;
			client.DownloadStringAsync(new Uri("http://portal.example/api/downloadlist.aspx?vid=" + vid, UriKind.RelativeOrAbsolute));
		}

		/// <summary>
		/// 读取下载链接
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownloadDownloadPathCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			if (null != e.Error)
			{
				ExceptionHelper.ProcessException(e.Error);
				Loading1.Visibility = System.Windows.Visibility.Collapsed;
				Loading2.Visibility = System.Windows.Visibility.Collapsed;
				return;
			}
			using (TextReader tr = new StringReader(e.Result))
			{
				XDocument doc = XDocument.Load(tr);
				XElement root = doc.Root;

				// Every Item needs all four child elements, because reading Value of a missing one
				// throws. ToList materialises the query so that the last entry can be changed
				// before the list is bound.
				var list = (from c in root.Descendants("Item")
							select new VersionAddress
							{
								DownloadId = c.Element("DownloadId").Value,
								DownloadName = c.Element("DownloadName").Value,
								DownloadUrl = c.Element("DownloadUrl").Value,
								VersionId = c.Element("VersionId").Value
							}).ToList();

				if (list.Count > 0)
				{
					list[list.Count - 1].ShowSpa = System.Windows.Visibility.Collapsed;//最后去掉分割线
				}
				this.DownloadAddressList.ItemsSource = list;
				Loading1.Visibility = System.Windows.Visibility.Collapsed;
				Loading2.Visibility = System.Windows.Visibility.Collapsed;
			}
		}
	}
}
