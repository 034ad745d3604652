// Stand-in for the store's servers (written from the app's callers): command-line entry.
// Usage: dotnet run --urls http://127.0.0.1:5099
var app = AppStoreServer.AppStoreServerHost.Build(args);
app.Start();
Console.WriteLine("store stand-in listening on " + string.Join(" ", app.Urls));
app.WaitForShutdown();
