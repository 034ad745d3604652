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
        public object DefaultValue { get; }
        public PropertyChangedCallback Callback { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(Type type, PropertyMetadata metadata)
        {
            PropertyType = type;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        internal Type PropertyType { get; }
        internal PropertyMetadata Metadata { get; }

        internal object DefaultValue => Metadata.DefaultValue ?? (PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null);

        /// <summary>
        /// The name and owner type are ignored, and each call makes a new property. The runtime
        /// registers the property under its name on the owner type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            new DependencyProperty(propertyType, typeMetadata);

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) =>
            new DependencyProperty(propertyType, defaultMetadata);
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }
        /// <summary>
        /// Only the new value is carried. The runtime's arguments also give OldValue and the
        /// Property that changed.
        /// </summary>
        public object NewValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;

        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var v) ? v : dp.DefaultValue;

        /// <summary>
        /// There is no thread check here. Silverlight throws UnauthorizedAccessException when a
        /// dependency object is set from a thread other than its UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value))
            {
                dp.Metadata.Callback?.Invoke(this, new DependencyPropertyChangedEventArgs(value));
                OnPropertyChanged(dp);
            }
        }

        internal virtual void OnPropertyChanged(DependencyProperty dp) { }

        /// <summary>The visual children, as the element's template would give them on the phone.</summary>
        internal virtual IEnumerable<DependencyObject> VisualChildren => Enumerable.Empty<DependencyObject>();

        internal DependencyObject VisualParent { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        /// <summary>
        /// The four sides are dropped and no side can be read back. The runtime struct keeps Left,
        /// Top, Right and Bottom.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// No OldValue or NewValue is carried, unlike the runtime's arguments, which give both.
    /// </summary>
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Transform RenderTransform { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e) { }

        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) => MouseLeftButtonUp?.Invoke(this, e);

        internal void RaiseManipulationDelta() => ManipulationDelta?.Invoke(this, new ManipulationDeltaEventArgs());

        internal void RaiseManipulationCompleted(Point translation)
        {
            var done = new ManipulationCompletedEventArgs { TotalManipulation = new ManipulationDelta { Translation = translation } };
            OnManipulationCompleted(done);
            ManipulationCompleted?.Invoke(this, done);
        }

        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        internal void RaiseGotFocus() => GotFocus?.Invoke(this, new RoutedEventArgs());
        internal void RaiseLostFocus() => LostFocus?.Invoke(this, new RoutedEventArgs());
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
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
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

        /// <summary>
        /// In this stub, GetValue(DataContextProperty) gives only the locally set value, and
        /// inheritance lives only in the DataContext getter. On the phone, GetValue itself returns
        /// the inherited value.
        /// </summary>
        private object GetLocalDataContext() => GetValue(DataContextProperty);

        public DependencyObject Parent => VisualParent;

        public bool IsLoaded { get; private set; }

        public event RoutedEventHandler Loaded;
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
                fe.Loaded?.Invoke(fe, new RoutedEventArgs());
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
