using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;
using AlviRo.MainApp;
using WindowsPhone.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlviRo.Tests
{
    /// <summary>Starts the app as the phone does (once per run) and runs test steps on its UI loop.</summary>
    public static class PhoneRun
    {
        private static App _app;

        public static App App
        {
            get
            {
                if (_app == null)
                {
                    Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                    Do(() => _app = new App());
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
    }
}
