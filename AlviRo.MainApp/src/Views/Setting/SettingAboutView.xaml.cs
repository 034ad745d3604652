/*
 * Shows the app version and update time and lets the user toggle four display options kept in
 * IsolatedStorageSettings. The constructor restores each ToggleSwitch from its stored key, where
 * one exists, and labels it on or off through SetStatus. Each CheckChanged handler writes the
 * switch's IsChecked back under the same key and relabels the switch. LinkButton_Click maps a
 * button's caption either to a web page or to an SMS share.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using AlviRo.Components;

namespace AlviRo.MainApp.Views.Setting
{
	/// <summary>
	/// 设置关于
	/// </summary>
	public partial class SettingAboutView : PhoneApplicationPage
	{
		/// <summary>
		/// 进入关于页面
		/// </summary>
		public SettingAboutView()
		{
			InitializeComponent();

			// Version and UpdateTime are read from AppConfigMgr by key and shown as text.
			var appConfig = new AppConfigMgr();

			AppVersion.Text = "版本: " + appConfig["Version"];
			UpdateTime.Text = "更新时间" + appConfig["UpdateTime"];

			//获取原有设置
			if (settings.Contains("DesktopAtom"))
			{
				// The settings field initializer has already run before this constructor body, so
				// settings can be used here. Convert.ToBoolean turns a stored null, saved when
				// IsChecked had no value, into false.
				BTNDesktopAtom.IsChecked = Convert.ToBoolean(settings["DesktopAtom"]);
			}
			// Called even when no value is stored, so the label matches the switch's default
			// state.
			SetStatus(BTNDesktopAtom);

			if (settings.Contains("LoadAppIcon"))
			{
				BTNLoadAppIcon.IsChecked = Convert.ToBoolean(settings["LoadAppIcon"]);
			}
			SetStatus(BTNLoadAppIcon);

			if (settings.Contains("LoadAppSnipe"))
			{
				BTNLoadAppSnipe.IsChecked = Convert.ToBoolean(settings["LoadAppSnipe"]);
			}
			SetStatus(BTNLoadAppSnipe);

			if (settings.Contains("LoadAppComment"))
			{
				BTNLoadAppComment.IsChecked = Convert.ToBoolean(settings["LoadAppComment"]);
			}
			SetStatus(BTNLoadAppComment);
		}

		/// <summary>
		/// 获取
		/// </summary>
		private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

		/// <summary>
		/// 设置toggleSwitch状态
		/// </summary>
		/// <param name="toggleSwitch"></param>
		private void SetStatus(ToggleSwitch toggleSwitch)
		{
			// An indeterminate (null) IsChecked is labelled as off.
			if (null != toggleSwitch)
			{
				toggleSwitch.Content = (toggleSwitch.IsChecked.HasValue && toggleSwitch.IsChecked.Value) ? "开" : "关";
			}
		}

		/// <summary>
		/// 桌面磁贴开关
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTNDesktopAtom_CheckChanged(object sender, RoutedEventArgs e)
		{
			if (!settings.Contains("DesktopAtom"))
			{
				// The nullable IsChecked is stored as it is, so the key can hold null; the
				// constructor reads that back as false.
				settings.Add("DesktopAtom", (sender as ToggleSwitch).IsChecked);
			}
			else
			{
				settings["DesktopAtom"] = (sender as ToggleSwitch).IsChecked;
			}

			// Applies the same labelling rule as SetStatus, inline.
			ToggleSwitch toggleSwitch = sender as ToggleSwitch;
			if (null != toggleSwitch)
			{
				toggleSwitch.Content = (toggleSwitch.IsChecked.HasValue && toggleSwitch.IsChecked.Value) ? "开" : "关";
			}
		}

		/// <summary>
		/// 应用列表加载图标
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTNLoadAppIcon_CheckChanged(object sender, RoutedEventArgs e)
		{
			// Same pattern as the DesktopAtom handler, under the LoadAppIcon key.
			if (!settings.Contains("LoadAppIcon"))
			{
				settings.Add("LoadAppIcon", (sender as ToggleSwitch).IsChecked);
			}
			else
			{
				settings["LoadAppIcon"] = (sender as ToggleSwitch).IsChecked;
			}
			ToggleSwitch toggleSwitch = sender as ToggleSwitch;
			if (null != toggleSwitch)
			{
				toggleSwitch.Content = (toggleSwitch.IsChecked.HasValue && toggleSwitch.IsChecked.Value) ? "开" : "关";
			}
		}

		/// <summary>
		/// 应用列表显示截图
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTNLoadAppSnipe_CheckChanged(object sender, RoutedEventArgs e)
		{
			// Same pattern again, under the LoadAppSnipe key.
			if (!settings.Contains("LoadAppSnipe"))
			{
				settings.Add("LoadAppSnipe", (sender as ToggleSwitch).IsChecked);
			}
			else
			{
				settings["LoadAppSnipe"] = (sender as ToggleSwitch).IsChecked;
			}
			ToggleSwitch toggleSwitch = sender as ToggleSwitch;
			if (null != toggleSwitch)
			{
				toggleSwitch.Content = (toggleSwitch.IsChecked.HasValue && toggleSwitch.IsChecked.Value) ? "开" : "关";
			}
		}

		/// <summary>
		/// 发现评论
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTNLoadAppComment_CheckChanged(object sender, RoutedEventArgs e)
		{
			// Same pattern again, under the LoadAppComment key.
			if (!settings.Contains("LoadAppComment"))
			{
				settings.Add("LoadAppComment", (sender as ToggleSwitch).IsChecked);
			}
			else
			{
				settings["LoadAppComment"] = (sender as ToggleSwitch).IsChecked;
			}
			ToggleSwitch toggleSwitch = sender as ToggleSwitch;
			if (null != toggleSwitch)
			{
				toggleSwitch.Content = (toggleSwitch.IsChecked.HasValue && toggleSwitch.IsChecked.Value) ? "开" : "关";
			}
		}

		/// <summary>
		/// 链接按钮点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LinkButton_Click(object sender, RoutedEventArgs e)
		{
			string navUrl = "";
			Button btn = sender as Button;
			// Dispatches on the button's caption text, so a caption changed in the markup falls
			// through to default and does nothing; a sender that is not a Button, or a null
			// Content, throws here.
			switch (btn.Content.ToString())
			{
				case "官方网站":
					navUrl = "http://portal.example";
					break;
				case "官方论坛":
					navUrl = "http://forum.example/forum.php";
					break;
				case "新浪微博":
					navUrl = "http://social.example/gamecenter/";
					break;					
				// Uses the same forum address as the second case.
				case "反馈与建议":
					navUrl = "http://forum.example/forum.php";
					break;
				case "分享给朋友":
					// Opens the SMS composer with a prefilled body and leaves navUrl empty, so no
					// browser opens.
					SmsComposeTask task = new SmsComposeTask();
					task.Body = "星辰WP7游戏中心真是不错，找应用方便快捷，推荐你也用用： " + "http://portal.example/app/";
					task.Show();
					break;
				default:
					break;
			}
			// Only the four web cases set navUrl; the share and default cases skip the browser.
			if (!string.IsNullOrEmpty(navUrl))
			{
				WebBrowserTask webTask = new WebBrowserTask();
				webTask.URL = navUrl;
				webTask.Show();
			}
		}
	}
}
