// Stand-in for the phone's Silverlight controls (System.Windows.Controls...).
// Written from the project's callers; controls hold their content and raise their events, nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Focus always raises GotFocus and returns true in this stub, even when IsEnabled is
        /// false; Silverlight returns false and moves no focus when the control cannot take it.
        /// </summary>
        public bool Focus()
        {
            RaiseGotFocus();
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get => _content;
            set
            {
                Orphan(_content);
                _content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren =>
            _content is DependencyObject d ? new[] { d } : Enumerable.Empty<DependencyObject>();
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get => _content;
            set { Orphan(_content); _content = value; Adopt(value); }
        }

        internal override IEnumerable<DependencyObject> VisualChildren =>
            _content != null ? new DependencyObject[] { _content } : Enumerable.Empty<DependencyObject>();
    }

    public class Button : ButtonBase
    {
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private ChildCollection<UIElement> _children;

        public ChildCollection<UIElement> Children => _children ?? (_children = new ChildCollection<UIElement>(this));

        internal override IEnumerable<DependencyObject> VisualChildren => Children;
    }

    public class Grid : Panel
    {
    }

    public enum Orientation { Vertical, Horizontal }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBox : Control
    {
        private string _text = "";

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class ScrollViewer : ContentControl
    {
        private readonly ScrollBar _vertical = new ScrollBar { Orientation = Orientation.Vertical };
        private readonly ScrollBar _horizontal = new ScrollBar { Orientation = Orientation.Horizontal };

        public ScrollViewer()
        {
            Adopt(_vertical);
            Adopt(_horizontal);
        }

        public double VerticalOffset => _vertical.Value;
        public double ScrollableHeight => _vertical.Maximum;

        internal override IEnumerable<DependencyObject> VisualChildren =>
            new DependencyObject[] { _vertical, _horizontal }.Concat(base.VisualChildren);
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>The items; an ItemsSource, once set, is shown in place of the items added by hand.</summary>
    public class ItemCollection : ChildCollection<object>
    {
        internal ItemCollection(FrameworkElement owner) : base(owner) { }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private ItemCollection _items;
        private IEnumerable _itemsSource;

        public ItemCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ItemCollection(this);
                    _items.CollectionChanged += (s, e) => OnItemsChanged(e);
                }
                return _items;
            }
        }

        /// <summary>The items shown: the source's items, followed as it changes.</summary>
        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= SourceChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The Items list is cleared and refilled from the source on every change, so items
            // added by hand are replaced. Silverlight instead throws when Items is changed while
            // ItemsSource is in use.
            Items.Clear();
            if (_itemsSource != null)
                foreach (var item in _itemsSource.Cast<object>().ToList())
                    Items.Add(item);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(RaiseLayoutUpdated);
        }

        internal override IEnumerable<DependencyObject> VisualChildren => Items.OfType<DependencyObject>();
    }

    public class ListBox : Selector
    {
        private readonly ScrollViewer _scrollViewer = new ScrollViewer();

        public ListBox()
        {
            Adopt(_scrollViewer);
        }

        /// <summary>
        /// ScrollIntoView does nothing in this stub, unlike Silverlight, where it scrolls the list
        /// until the item is visible.
        /// </summary>
        public void ScrollIntoView(object item) { }

        internal override IEnumerable<DependencyObject> VisualChildren => new DependencyObject[] { _scrollViewer }.Concat(base.VisualChildren);
    }

    public class ProgressBar : RangeBase
    {
    }

    public class Page : UserControl
    {
        public System.Windows.Navigation.NavigationService NavigationService { get; internal set; }
        public System.Windows.Navigation.NavigationContext NavigationContext { get; } = new System.Windows.Navigation.NavigationContext();

        protected internal virtual void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) { }
    }

    public class Frame : ContentControl
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), null);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        internal override void OnPropertyChanged(DependencyProperty dp)
        {
            if (dp == ValueProperty)
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
        }
    }

    public class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public class Selector : ItemsControl
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value == null ? new object[0] : new[] { value }));
            }
        }

        /// <summary>
        /// SelectedIndex can only be read here and is worked out from SelectedItem. Silverlight
        /// also lets it be set to change the selection.
        /// </summary>
        public int SelectedIndex => _selectedItem == null ? -1 : Items.IndexOf(_selectedItem);

        public event SelectionChangedEventHandler SelectionChanged;

        internal void SelectSilently(object item) => _selectedItem = item;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_selectedItem != null && !Items.Contains(_selectedItem))
                _selectedItem = null;
            base.OnItemsChanged(e);
        }
    }
}
