// Stand-in for the phone's Silverlight application host: the application object, the UI thread's
// dispatcher loop, message boxes. Written from the project's callers.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread: one queue of work run by whoever pumps it (the host program or a test), with a
    /// SynchronizationContext so WebClient completions come back to it.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        internal Dispatcher() { }

        public void BeginInvoke(Action a) => _queue.Add(a);

        /// <summary>Makes the calling thread the UI thread and runs queued work until the condition holds or the time is up.</summary>
        public bool Run(Func<bool> until, TimeSpan timeout)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            var watch = Stopwatch.StartNew();
            while (!until())
            {
                var left = timeout == Timeout.InfiniteTimeSpan ? TimeSpan.MaxValue : timeout - watch.Elapsed;
                if (left <= TimeSpan.Zero)
                    return false;
                if (_queue.TryTake(out var work, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                    Execute(work);
            }
            return true;
        }

        /// <summary>Runs what is queued now and what that queues, until the queue stays empty for the given quiet time.</summary>
        public void RunUntilIdle(TimeSpan quiet, TimeSpan timeout)
        {
            var idleSince = Stopwatch.StartNew();
            Run(() =>
            {
                if (_queue.Count > 0)
                    idleSince.Restart();
                return idleSince.Elapsed >= quiet;
            }, timeout);
        }

        private static void Execute(Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException tie && tie.InnerException != null)
                    ex = tie.InnerException;
                if (!Application.RaiseUnhandledException(ex))
                    throw;
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { _dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) => _dispatcher.BeginInvoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
}

namespace System.Windows
{
    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();
        public new Dispatcher Dispatcher => _dispatcher;
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Content
    {
        /// <summary>The phone's screen width in portrait.</summary>
        public double ActualWidth => 480;
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Application
    {
        /// <summary>The phone's web requests read their whole response before handing it on, as a buffered stream.</summary>
        static Application()
        {
            WebRequest.RegisterPrefix("http://", new BufferingRequestCreator());
        }

        private sealed class BufferingRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                var request = WebRequest.CreateHttp(uri);
                request.AllowReadStreamBuffering = true;
                return request;
            }
        }

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        private UIElement _rootVisual;

        /// <summary>The shown tree: setting it loads it.</summary>
        public UIElement RootVisual
        {
            get => _rootVisual;
            set
            {
                _rootVisual = value;
                if (value != null)
                    FrameworkElement.Enter(value);
            }
        }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler Exit;

        /// <summary>Builds the element tree of the embedded XAML at the URI onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        /// <summary>True when the application's handler marked the exception handled.</summary>
        internal static bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            Current?.UnhandledException?.Invoke(Current, args);
            return args.Handled;
        }

        internal void RaiseExit() => Exit?.Invoke(this, EventArgs.Empty);
    }

    public enum MessageBoxButton { OKCancel = 1 }

    public enum MessageBoxResult { OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        /// <summary>Shows the text to the person; the answer is OK.</summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            WindowsPhone.StandIn.Screen.Show("message", messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText);
    }
}
