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
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public double FontSize { get; set; }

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
                var old = _content;
                _content = value;
                Adopt(value);
                OnContentChanged(old, value);
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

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

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private ChildCollection<UIElement> _children;
        public Brush Background { get; set; }

        public ChildCollection<UIElement> Children => _children ?? (_children = new ChildCollection<UIElement>(this));

        internal override IEnumerable<DependencyObject> VisualChildren => Children;
    }

    public class Grid : Panel
    {
        public static void SetRow(UIElement element, int value) { }
        public static void SetColumn(UIElement element, int value) { }
    }

    public enum Orientation { Vertical, Horizontal }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;
        public Brush Background { get; set; }

        public UIElement Child
        {
            get => _child;
            set { Orphan(_child); _child = value; Adopt(value); }
        }

        internal override IEnumerable<DependencyObject> VisualChildren =>
            _child != null ? new DependencyObject[] { _child } : Enumerable.Empty<DependencyObject>();
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public enum TextWrapping { NoWrap, Wrap }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string _text = "";

        public string Text
        {
            get => _text;
            set
            {
                if (_text == (value ?? ""))
                    return;
                _text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public event TextChangedEventHandler TextChanged;
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get; set; }
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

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
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public void ScrollToVerticalOffset(double offset) => _vertical.Value = offset;

        internal override IEnumerable<DependencyObject> VisualChildren =>
            new DependencyObject[] { _vertical, _horizontal }.Concat(base.VisualChildren);
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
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

        public DataTemplate ItemTemplate { get; set; }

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

        public void ScrollIntoView(object item) { }

        internal override IEnumerable<DependencyObject> VisualChildren => new DependencyObject[] { _scrollViewer }.Concat(base.VisualChildren);
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class DataTemplate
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

    public enum Stretch { None, Fill, Uniform, UniformToFill }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        internal void PerformClick() => OnClick();
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal void Toggle()
        {
            IsChecked = IsChecked != true;
            (IsChecked == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), null);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        internal override void OnPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == ValueProperty)
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>((double)oldValue, (double)newValue) { OriginalSource = this });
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
                var old = _selectedItem;
                _selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }) { OriginalSource = this });
            }
        }

        public int SelectedIndex
        {
            get => _selectedItem == null ? -1 : Items.IndexOf(_selectedItem);
            set => SelectedItem = value < 0 ? null : Items[value];
        }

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
