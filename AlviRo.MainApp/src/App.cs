/*
 * Application entry point. It installs a global exception handler and a TransitionFrame root,
 * sends device and version details to the server once on launch, and removes three stored settings
 * on exit. The report runs on a background thread that posts the key/value list and retries, up to
 * three posts in all, until a callback returns result "1". The root frame becomes the visible root
 * only on its first navigation, and each navigation after that clears ImageHolder.
 * CurrentFocusedApplication is static state that CommentAndShare reads when it opens.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Navigation;
using AlviRo.Components;
using AlviRo.MainApp.ViewModel;
using AlviRo.MainApp.ViewModel.AppInfo;
using AlviRo.Model;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;

namespace AlviRo.MainApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so any page can reach it; CommentAndShare copies it the first time it is
        /// navigated to.
        /// </summary>
        public static AppInfoViewModel CurrentFocusedApplication;
        /// <summary>
        /// Both flags are written by postHelper_CallBack and read by the SendInfo loop on the
        /// background thread; volatile makes each pass of the loop see their latest values.
        /// </summary>
        private volatile bool _callbackCalled;
        private volatile bool _succeed;
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Runs on a fresh launch only, not on reactivation; the network work happens off the
            // UI thread.
            SendClientInfo();
        }

        // 激活状态 (仅 Windows Phone OS 7.1)。 
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 停用状态 (仅 Windows Phone OS 7.1)。 
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 退出状态 (Windows Phone 7 和 OS 7.1)。 
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Removing these keys keeps values stored during this run from carrying over into the
            // next launch.
            ViewModelLocator.Cleanup();
            ClearSetting("subject");
            ClearSetting("AppDetailId");
            ClearSetting("AppVersionNotify");
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航已失败；强制进入调试程序
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 程序已引发异常；强制进入调试程序
                Debugger.Break();
            }
            ExceptionHelper.ProcessException(e.ExceptionObject);
            // Marking the exception handled keeps the runtime from closing the app once
            // ExceptionHelper has processed it.
            e.Handled = true;
        }

        private void ClearSetting(string key)
        {
            // The key is removed only when present, so an absent key does nothing.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(key);
            }
        }

        #region 设备信息访问

        private List<KeyValuePair<string, string>> GetClientInfo()
        {
            var config = new AppConfigMgr();
            // Values come from AppConfigMgr and UserDeviceInfo; os, imei and mn are always sent
            // empty, and f is always "client".
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("cc", config["Partner"]),
                new KeyValuePair<string, string>("av", GetAppVersion()),
                new KeyValuePair<string, string>("uc",UserDeviceInfo.GetUserID()),
                new KeyValuePair<string, string>("dc",UserDeviceInfo.GetDeviceUniqueId()),
                new KeyValuePair<string, string>("dn",UserDeviceInfo.GetDeviceName()),
                new KeyValuePair<string, string>("dv",UserDeviceInfo.GetDeviceHardwareVersion()),
                new KeyValuePair<string, string>("bn",UserDeviceInfo.GetDeviceManufacturer()),
                new KeyValuePair<string, string>("rv",UserDeviceInfo.GetDeviceFirmwareVersion()),
                new KeyValuePair<string, string>("os",""),
                new KeyValuePair<string, string>("imei",""),
                new KeyValuePair<string, string>("mn",""),
                new KeyValuePair<string, string>("f","client"),
            };
        }

        private void SendClientInfo()
        {
            // The list is built on the calling thread and passed to SendInfo as the thread's start
            // argument, so launch does not wait for the network.
            var entry = new ParameterizedThreadStart(SendInfo);
            var backgroundThread = new Thread(entry);
            var msg = GetClientInfo();
            backgroundThread.Start(msg);
        }

        private string GetAppVersion()
        {
            var asm = Assembly.GetExecutingAssembly();
            var asmname = asm.FullName;
            var regex = new Regex(@"ersion=([\d\.]*)?");
            var m = regex.Match(asmname);
            return m.Groups[1].Value;
        }

        private void SendInfo(object msg)
        {
            var strList = msg as List<KeyValuePair<string, string>>;
            var postHelper = new NetHelper();
            postHelper.CallBack += postHelper_CallBack;
            this._succeed = false;

            // Starts true so the first pass sends at once; after that a new request goes out only
            // when the callback for the previous one has set it again.
            this._callbackCalled = true;
            var postTimes = 0;
            // The loop polls the flags until a success or a fourth send would be due. For example,
            // three failed results leave postTimes at 3, and the pass after the third callback
            // breaks out.
            while (!this._succeed)
            {
                if (this._callbackCalled)
                {
                    if (postTimes >= 3) break;
                    postHelper.BeginRequest("http://app-portal.example/api/UserData.aspx?a=add", strList, null);
                    this._callbackCalled = false;
                    postTimes++;
                }
            }
        }

        private void postHelper_CallBack(object sender, EventArgs e)
        {
            if (sender is NetHelper)
            {
                // Only a result of exactly "1" counts as success; any other result still marks the
                // callback as done, so SendInfo may retry.
                if ((sender as NetHelper).Result.Equals("1"))
                {
                    this._succeed = true;
                }
            }
            this._callbackCalled = true;
        }
        #endregion

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // NavigationHelper keeps the frame so other code can navigate through it.
            NavigationHelper.RootFrame = (TransitionFrame)RootFrame;
            // The first navigation completes initialisation, so the splash screen stays up until
            // then.
            RootFrame.Navigated += new NavigatedEventHandler(CompleteInitializePhoneApplication);

            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        private void RootFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Runs on every navigation after the first; the first is handled by
            // CompleteInitializePhoneApplication instead.
            ImageHolder.Clear();
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
            {
                RootVisual = RootFrame;
            }

            // Swapping handlers makes RootVisual get set once, and sends every later navigation to
            // RootFrame_Navigated.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
            RootFrame.Navigated += RootFrame_Navigated;
        }
        #endregion
    }
}
