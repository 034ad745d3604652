using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Windows;
using AlviRo.MainApp;
using AlviRo.MainApp.Views.MainPage;
using AppStoreServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using WindowsPhone.StandIn;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("AlviRo.Tests.ClosingLastOrderer", "AlviRo.Tests")]

namespace AlviRo.Tests
{
    /// <summary>
    /// Starts the store stand-in on a free loopback port (the app reaches it through the proxy
    /// setting) and the app as the phone does, once per run; runs test steps on the UI loop.
    /// </summary>
    public static class PhoneRun
    {
        private static App _app;
        private static WebApplication _server;

        public static Store Store => Server.Services.GetRequiredService<Store>();

        public static WebApplication Server
        {
            get
            {
                if (_server == null)
                {
                    _server = AppStoreServerHost.Start("http://127.0.0.1:0");
                    WebRequest.DefaultWebProxy = new WebProxy(_server.Urls.First());
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                        store.Remove();
                }
                return _server;
            }
        }

        /// <summary>The app, launched on the main page (the example's steps).</summary>
        public static App App
        {
            get
            {
                if (_app == null)
                {
                    _ = Server;
                    Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                    Do(() =>
                    {
                        _app = new App();
                        Phone.Launch();
                        _app.RootFrame.Navigate(new Uri("/Views/MainPage/MainPageView.xaml", UriKind.Relative));
                    });
                    WaitFor(() => Phone.Page is MainPageView, "the main page");
                }
                return _app;
            }
        }

        /// <summary>Runs the step on the UI loop and waits for it.</summary>
        public static void Do(Action step)
        {
            var done = false;
            Exception error = null;
            Phone.UiLoop.BeginInvoke(() =>
            {
                try { step(); }
                catch (Exception e) { error = e; }
                finally { done = true; }
            });
            Assert.True(Phone.UiLoop.Run(() => done, TimeSpan.FromSeconds(30)), "UI step timed out");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Pumps the UI loop until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 20) =>
            Assert.True(Phone.UiLoop.Run(condition, TimeSpan.FromSeconds(seconds)), "timed out waiting for " + what);

        /// <summary>Back to the main page, the first page of the back stack.</summary>
        public static void Home()
        {
            _ = App;
            Do(() =>
            {
                while (App.RootFrame.CanGoBack)
                    App.RootFrame.GoBack();
            });
        }

        /// <summary>Goes to the page at the URI from the main page, as a person would through the app.</summary>
        public static T Open<T>(string uri) where T : class
        {
            Home();
            Do(() => App.RootFrame.Navigate(new Uri(uri, UriKind.Relative)));
            WaitFor(() => Phone.Page is T, typeof(T).Name);
            return Phone.Page as T;
        }

        /// <summary>The element of the shown page with that name (in the page or any control on it).</summary>
        public static T Named<T>(string name, DependencyObject root = null) where T : FrameworkElement =>
            Device.Descendants(root ?? Phone.Page).OfType<T>().First(e => e.Name == name);
    }

    /// <summary>Runs the collection that closes the app after all others.</summary>
    public class ClosingLastOrderer : ITestCollectionOrderer
    {
        public const string Closing = "Closing";

        public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName == Closing);
    }
}
