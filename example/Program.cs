// Does the phone's part in starting the app and no more: the app's folder, App on the UI loop,
// Launching, the start page; then the person's input, one line each (see Device.Perform), until it
// ends; then the app closes.
using System;
using System.IO;
using System.Threading;
using AlviRo.MainApp;
using WindowsPhone.StandIn;

Directory.SetCurrentDirectory(AppContext.BaseDirectory);
Phone.UiLoop.BeginInvoke(() =>
{
    var app = new App();
    Phone.Launch();
    app.RootFrame.Navigate(new Uri("/Views/MainPage/MainPageView.xaml", UriKind.Relative));
});

var ended = false;
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var input = line;
        Phone.UiLoop.BeginInvoke(() =>
        {
            try { if (!Phone.Closed) Device.Perform(input); }
            catch (ArgumentException e) { Console.Error.WriteLine(e.Message); }
        });
    }
    Phone.UiLoop.BeginInvoke(() => ended = true);
}) { IsBackground = true }.Start();

Phone.UiLoop.Run(() => ended || Phone.Closed, Timeout.InfiniteTimeSpan);
Phone.UiLoop.RunUntilIdle(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(60));
if (!Phone.Closed)
    Phone.UiLoop.BeginInvoke(Phone.Close);
Phone.UiLoop.RunUntilIdle(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));
