// Stand-in for the phone's Silverlight runtime: dependency objects and the element tree.
// Written from the project's callers; no rendering, layout, styles, templates or data binding.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Markup
{
    /// <summary>Names the property that takes an element's XAML content.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback callback) { Callback = callback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback callback) { DefaultValue = defaultValue; Callback = callback; }
        public object DefaultValue { get; }
        public PropertyChangedCallback Callback { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type type, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = type;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        internal string Name { get; }
        internal Type PropertyType { get; }
        internal PropertyMetadata Metadata { get; }

        internal object DefaultValue => Metadata.DefaultValue ?? (PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null);

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            new DependencyProperty(name, propertyType, typeMetadata);

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) =>
            new DependencyProperty(name, propertyType, defaultMetadata);
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;

        public bool CheckAccess() => Dispatcher.CheckAccess();

        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var v) ? v : dp.DefaultValue;

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value))
            {
                dp.Metadata.Callback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, old, value));
                OnPropertyChanged(dp, old, value);
            }
        }

        public void ClearValue(DependencyProperty dp) => _values.Remove(dp);

        internal virtual void OnPropertyChanged(DependencyProperty dp, object oldValue, object newValue) { }

        /// <summary>The visual children, as the element's template would give them on the phone.</summary>
        internal virtual IEnumerable<DependencyObject> VisualChildren => Enumerable.Empty<DependencyObject>();

        internal DependencyObject VisualParent { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Transform RenderTransform { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        protected virtual void OnManipulationStarted(ManipulationStartedEventArgs e) { }
        protected virtual void OnManipulationDelta(ManipulationDeltaEventArgs e) { }
        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e) { }

        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) => MouseLeftButtonDown?.Invoke(this, e);
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) => MouseLeftButtonUp?.Invoke(this, e);

        internal void RaiseManipulationDelta(Point translation)
        {
            OnManipulationStarted(new ManipulationStartedEventArgs());
            ManipulationStarted?.Invoke(this, new ManipulationStartedEventArgs());
            var delta = new ManipulationDeltaEventArgs { CumulativeManipulation = new ManipulationDelta { Translation = translation } };
            OnManipulationDelta(delta);
            ManipulationDelta?.Invoke(this, delta);
        }

        internal void RaiseManipulationCompleted(Point translation)
        {
            var done = new ManipulationCompletedEventArgs { TotalManipulation = new ManipulationDelta { Translation = translation } };
            OnManipulationCompleted(done);
            ManipulationCompleted?.Invoke(this, done);
        }

        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        internal void RaiseGotFocus() => GotFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        internal void RaiseLostFocus() => LostFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private ResourceDictionary _resources;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources => _resources ?? (_resources = new ResourceDictionary());

        /// <summary>Inherited down the tree unless set on the element itself.</summary>
        public object DataContext
        {
            get
            {
                for (DependencyObject e = this; e != null; e = e.VisualParent)
                {
                    var value = (e as FrameworkElement)?.GetLocalDataContext();
                    if (value != null)
                        return value;
                }
                return null;
            }
            set => SetValue(DataContextProperty, value);
        }

        private object GetLocalDataContext() => GetValue(DataContextProperty);

        public DependencyObject Parent => VisualParent;

        public bool IsLoaded { get; private set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        public virtual void OnApplyTemplate() { }

        public object FindName(string name)
        {
            for (DependencyObject e = this; e != null; e = e.VisualParent)
            {
                if (e is FrameworkElement fe && fe._names.TryGetValue(name, out var found))
                    return found;
            }
            return null;
        }

        internal void RegisterName(string name, object element) => _names[name] = element;

        internal void RaiseLayoutUpdated() => LayoutUpdated?.Invoke(this, EventArgs.Empty);

        /// <summary>Gives the element and its subtree OnApplyTemplate then Loaded, as entering a shown tree does.</summary>
        internal static void Enter(DependencyObject element)
        {
            if (element is FrameworkElement fe)
            {
                if (fe.IsLoaded)
                    return;
                fe.IsLoaded = true;
                fe.OnApplyTemplate();
                fe.Loaded?.Invoke(fe, new RoutedEventArgs { OriginalSource = fe });
            }
            foreach (var child in element.VisualChildren.ToList())
                Enter(child);
        }

        internal static void Leave(DependencyObject element)
        {
            if (element is FrameworkElement fe)
            {
                if (!fe.IsLoaded)
                    return;
                fe.IsLoaded = false;
                fe.Unloaded?.Invoke(fe, new RoutedEventArgs { OriginalSource = fe });
            }
            foreach (var child in element.VisualChildren.ToList())
                Leave(child);
        }

        /// <summary>Joins a child into this element's tree; entering a shown tree loads it.</summary>
        internal void Adopt(object child)
        {
            if (child is DependencyObject d)
            {
                d.VisualParent = this;
                if (IsLoaded)
                    Enter(d);
            }
        }

        internal void Orphan(object child)
        {
            if (child is DependencyObject d && d.VisualParent == this)
            {
                Leave(d);
                d.VisualParent = null;
            }
        }
    }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    /// <summary>A collection whose items become the owner's children.</summary>
    public class ChildCollection<T> : ObservableCollection<T>
    {
        private readonly FrameworkElement _owner;
        internal ChildCollection(FrameworkElement owner) { _owner = owner; }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.Adopt(item); }
        protected override void RemoveItem(int index) { _owner.Orphan(this[index]); base.RemoveItem(index); }
        protected override void SetItem(int index, T item) { _owner.Orphan(this[index]); base.SetItem(index, item); _owner.Adopt(item); }
        protected override void ClearItems() { foreach (var item in this) _owner.Orphan(item); base.ClearItems(); }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => reference.VisualChildren.Count();
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => reference.VisualChildren.ElementAt(childIndex);
        public static DependencyObject GetParent(DependencyObject reference) => reference.VisualParent;
    }
}
