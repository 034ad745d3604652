// Stand-in for the phone's page navigation (System.Windows.Navigation, PhoneApplicationFrame/Page,
// the toolkit's TransitionFrame). Written from the project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// No Uri, Content or NavigationMode is carried, unlike the runtime's arguments, which give
        /// all three.
        /// </summary>
        internal NavigationEventArgs() { }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; } = new Dictionary<string, string>();
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page) { Source = source; Page = page; }
        public Uri Source { get; }
        internal Page Page { get; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }

        public bool CanGoBack => _frame.CanGoBack;
        public IEnumerable<JournalEntry> BackStack => _frame.BackStack;
        public bool Navigate(Uri source) => _frame.Navigate(source);
        public void GoBack() => _frame.GoBack();
        public JournalEntry RemoveBackEntry() => _frame.RemoveBackEntry();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    /// <summary>
    /// Shows one page at a time: navigating creates the page of the URI's XAML path, keeps the old
    /// page on the back stack, and tells both pages.
    /// </summary>
    public class PhoneApplicationFrame : Frame
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack => _backStack.Count > 0;
        public IEnumerable<JournalEntry> BackStack => Enumerable.Reverse(_backStack).ToList();
        public Uri CurrentSource { get; private set; }

        /// <summary>The navigation happens on the UI loop after the caller returns, as on the phone.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A page that cannot be made throws out of this dispatched call, and
                // NavigationFailed is never raised here. The runtime raises NavigationFailed for a
                // failed navigation.
                var page = CreatePage(source);
                Show(source, page, NavigationMode.New);
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("No entry in the back stack.");
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            // Going back happens at once inside this call. The runtime's GoBack returns first and
            // navigates later.
            Show(entry.Source, entry.Page, NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack)
                return null;
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        private void Show(Uri source, Page page, NavigationMode mode)
        {
            var old = Content as Page;
            if (old != null)
            {
                // The old page gets no OnNavigatingFrom and so cannot cancel. The runtime calls
                // OnNavigatingFrom first, with cancellable arguments.
                old.OnNavigatedFrom(new NavigationEventArgs());
                if (mode == NavigationMode.New)
                    _backStack.Add(new JournalEntry(CurrentSource, old));
            }
            CurrentSource = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext.QueryString = ParseQuery(source);
            WindowsPhone.StandIn.Screen.Show("navigate", source.OriginalString);
            var args = new NavigationEventArgs();
            Content = null;
            page.OnNavigatedTo(args);
            if (Content != null)
                return;                                 // the page went back while being navigated to
            Content = page;
            Navigated?.Invoke(this, args);
        }

        /// <summary>The back key: the page may cancel; else back, or with nothing to go back to the app closes.</summary>
        internal void BackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            page?.OnBackKeyPress(args);
            if (args.Cancel)
                return;
            if (CanGoBack)
                GoBack();
            else
                WindowsPhone.StandIn.Phone.Close();
        }

        private static Page CreatePage(Uri source)
        {
            var path = source.OriginalString.Split('?')[0].TrimStart('/');
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                if (!asm.GetManifestResourceNames().Contains(path))
                    continue;
                var type = asm.GetType(XamlLoader.ClassOf(asm, path));
                return (Page)Activator.CreateInstance(type);
            }
            throw new InvalidOperationException("No page at " + source);
        }

        private static IDictionary<string, string> ParseQuery(Uri source)
        {
            var query = new Dictionary<string, string>();
            var parts = source.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length < 2)
                return query;
            foreach (var pair in parts[1].Split('&').Where(p => p.Length > 0))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return query;
        }
    }

    /// <summary>The phone toolkit's frame with page transitions; here a plain frame.</summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
