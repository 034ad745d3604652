// Stand-in for the phone itself: what it shows the person (one line each on standard output), the
// host's lifetime calls, and the person's input. Used by the launch example and the tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone.StandIn
{
    /// <summary>What the phone shows: navigations, message boxes, launched tasks.</summary>
    public static class Screen
    {
        private static readonly ConcurrentQueue<KeyValuePair<string, string>> _shown = new ConcurrentQueue<KeyValuePair<string, string>>();

        internal static void Show(string kind, string text)
        {
            _shown.Enqueue(new KeyValuePair<string, string>(kind, text));
            Console.WriteLine(kind + ": " + text);
        }

        /// <summary>Every line of a kind ("navigate", "message", "browser", "marketplace", "sms", "email") shown so far.</summary>
        public static IEnumerable<string> Shown(string kind) => _shown.Where(l => l.Key == kind).Select(l => l.Value).ToList();

        /// <summary>The last line of a kind, or null.</summary>
        public static string Last(string kind) => Shown(kind).LastOrDefault();
    }

    /// <summary>The host's part: the UI loop, the lifetime events, the shown frame.</summary>
    public static class Phone
    {
        public static System.Windows.Threading.Dispatcher UiLoop => Deployment.Current.Dispatcher;

        public static PhoneApplicationFrame Frame => Application.Current.RootVisual as PhoneApplicationFrame;

        public static PhoneApplicationPage Page => Frame?.Content as PhoneApplicationPage;

        public static bool Closed { get; private set; }

        public static void Launch()
        {
            Closed = false;
            foreach (var service in Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                service.RaiseLaunching();
        }

        public static void Close()
        {
            foreach (var service in Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                service.RaiseClosing();
            Application.Current.RaiseExit();
            Closed = true;
        }
    }

    /// <summary>What a person does with the phone.</summary>
    public static class Device
    {
        /// <summary>A tap: buttons, menu items and app-bar buttons click; other elements get MouseLeftButtonUp, bubbling until handled.</summary>
        public static void Tap(object target)
        {
            if (target is Control { IsEnabled: false })
                return;
            switch (target)
            {
                case ButtonBase button:
                    button.PerformClick();
                    return;
                case Microsoft.Phone.Controls.MenuItem item:
                    item.PerformClick();
                    return;
                case ApplicationBarMenuItem barItem:
                    barItem.PerformClick();
                    return;
            }
            Press((UIElement)target, null);
        }

        /// <summary>The finger down, maybe moving, then lifted: MouseLeftButtonUp bubbles to the parents until handled.</summary>
        private static void Press(UIElement target, Action move)
        {
            var args = new MouseButtonEventArgs();
            move?.Invoke();
            for (var e = target; e != null && !args.Handled; e = VisualTreeHelper.GetParent(e) as UIElement)
                e.RaiseMouseLeftButtonUp(args);
        }

        /// <summary>A drag by (x, y) pixels (negative y pulls up), ending with the finger's lift.</summary>
        public static void Drag(UIElement target, double x, double y)
        {
            Press(target, target.RaiseManipulationDelta);
            target.RaiseManipulationCompleted(new Point(x, y));
        }

        public static void Type(TextBox box, string text)
        {
            box.Focus();
            box.Text = text;
        }

        public static void KeyUp(UIElement target, Key key) => target.RaiseKeyUp(new KeyEventArgs { Key = key });

        public static void Focus(UIElement target) => target.RaiseGotFocus();

        public static void Unfocus(UIElement target) => target.RaiseLostFocus();

        public static void Toggle(ToggleSwitch toggle) => toggle.IsChecked = toggle.IsChecked != true;

        /// <summary>Scrolls a list to its end: its vertical scroll bar's value goes to the maximum.</summary>
        public static void ScrollToEnd(DependencyObject list)
        {
            var bar = Descendants(list).OfType<ScrollBar>().First(b => b.Orientation == Orientation.Vertical);
            if (bar.Maximum <= bar.Value)
                bar.Maximum = bar.Value + 1;
            bar.Value = bar.Maximum;
        }

        /// <summary>Chooses an item of a list, pivot or panorama.</summary>
        public static void Choose(DependencyObject list, object item)
        {
            if (list is LongListSelector longList)
                longList.SelectedItem = item;
            else
                ((Selector)list).SelectedItem = item;
        }

        public static void Back() => Phone.Frame.BackKey();

        /// <summary>
        /// A tap-and-hold on an item of a list opens the item's context menu and returns it. Items
        /// have no templates here, so the list's own menu (ContextMenuService) stands for the one
        /// each item's template carried, with the held item as its DataContext.
        /// </summary>
        public static ContextMenu Hold(FrameworkElement list, object item)
        {
            var menu = ContextMenuService.GetContextMenu(list);
            menu.DataContext = item;
            menu.IsOpen = true;
            return menu;
        }

        /// <summary>
        /// One line of a person's input on the shown page: "tap NAME" (or a button's TEXT), "bar TEXT"
        /// (app-bar button or menu item), "choose NAME INDEX", "type NAME TEXT", "enter NAME", "drag NAME DY",
        /// "toggle NAME", "scroll NAME", "hold NAME INDEX ENTRY" (an entry of a held item's menu), "back".
        /// </summary>
        public static void Perform(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            if (Phone.Page == null)
                throw new ArgumentException("No page is shown yet");
            // The person sees only the chosen item of a pivot: names there come first.
            bool Hidden(DependencyObject e) => e != null && (e is PivotItem item && item.Parent is Pivot pivot && pivot.SelectedItem != item || Hidden(e.VisualParent));
            object Named(Func<FrameworkElement, bool> orElse = null) => Descendants(Phone.Page).OfType<FrameworkElement>().Where(e => e.Name == words[1]).OrderBy(Hidden).FirstOrDefault()
                ?? Descendants(Phone.Page).OfType<FrameworkElement>().Where(orElse ?? (_ => false)).OrderBy(Hidden).FirstOrDefault()
                ?? throw new ArgumentException("No element named " + words[1]);
            switch (words[0])
            {
                // A button with no name is found by its text.
                case "tap": Tap(Named(e => e is ButtonBase { Content: string text } && text == line.Trim().Substring(4))); break;
                case "bar":
                    var bar = Phone.Page.ApplicationBar;
                    Tap(bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>())
                        .First(b => b.Text == line.Trim().Substring(4)));
                    break;
                case "choose":
                    // A list of groups shows the items of its groups one after another, under the group names.
                    var list = (ItemsControl)Named();
                    Choose(list, list.Items.Cast<object>().SelectMany(i => i.GetType().GetInterfaces().Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IGrouping<,>))
                        ? ((System.Collections.IEnumerable)i).Cast<object>() : new[] { i }).ElementAt(int.Parse(words[2])));
                    break;
                case "type": Type((TextBox)Named(), words.Length > 2 ? words[2] : ""); break;
                case "enter": KeyUp((UIElement)Named(), Key.Enter); break;
                case "drag": Drag((UIElement)Named(), 0, double.Parse(words[2])); break;
                case "toggle": Toggle((ToggleSwitch)Named()); break;
                case "scroll": ScrollToEnd((DependencyObject)Named()); break;
                case "hold":
                    var held = (ItemsControl)Named();
                    var at = words[2].Split(' ');
                    Tap(Hold(held, held.Items[int.Parse(at[0])]).Items[int.Parse(at[1])]);
                    break;
                case "back": Back(); break;
                default: throw new ArgumentException("Unknown input: " + line);
            }
        }

        public static System.Collections.Generic.IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            foreach (var child in root.VisualChildren.ToList())
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }
    }
}
