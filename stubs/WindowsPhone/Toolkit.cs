// Stand-in for the phone's Pivot/Panorama controls and the phone toolkit's controls
// (LongListSelector, ToggleSwitch, WrapPanel, ContextMenu). Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Microsoft.Phone.Controls
{
    /// <summary>Shows its first item until another is selected.</summary>
    public class Pivot : Selector
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem == null && Items.Count > 0)
                SelectSilently(Items[0]);
        }
    }

    public class PivotItem : ContentControl
    {
    }

    public class Panorama : Selector
    {
        public object DefaultItem { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
    }

    /// <summary>The item a LongListSelector hands out in its selection events.</summary>
    public class LongListSelectorItem
    {
        internal LongListSelectorItem(object item) { Item = item; }
        public object Item { get; }
    }

    public class LongListSelector : ItemsControl
    {
        private readonly ScrollViewer _scrollViewer = new ScrollViewer();
        private object _selectedItem;

        public LongListSelector()
        {
            Adopt(_scrollViewer);
        }

        /// <summary>Selecting an item raises SelectionChanged with it wrapped, then OnSelectionChangedExtends; null raises nothing.</summary>
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                var old = _selectedItem;
                _selectedItem = value;
                if (value == null || Equals(old, value))
                    return;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new object[] { new LongListSelectorItem(value) }));
                OnSelectionChangedExtends();
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public virtual void OnSelectionChangedExtends() { }

        internal override IEnumerable<DependencyObject> VisualChildren => new DependencyObject[] { _scrollViewer }.Concat(base.VisualChildren);
    }

    public class ToggleSwitch : ContentControl
    {
        private bool? _isChecked = false;

        /// <summary>A change raises Checked or Unchecked.</summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                // Setting null raises Unchecked in this stub; the toolkit's ToggleSwitch raises
                // its Indeterminate event for null.
                _isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
    }

    /// <summary>
    /// This WrapPanel does no layout at all; the toolkit's one arranges its children into wrapping
    /// rows or columns.
    /// </summary>
    public class WrapPanel : Panel
    {
    }

    /// <summary>Opening it raises Opened.</summary>
    public class ContextMenu : ItemsControl
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // Setting false raises nothing here, while the toolkit's ContextMenu raises Closed
                // when it closes.
                _isOpen = value;
                if (value)
                    Opened?.Invoke(this, new RoutedEventArgs());
            }
        }

        public event RoutedEventHandler Opened;
    }

    public static class ContextMenuService
    {
        private static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element) => (ContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
            if (element is FrameworkElement owner)
                owner.Adopt(value);
        }
    }

    public class MenuItem : ItemsControl
    {
        /// <summary>
        /// A click here only raises Click: the menu stays open and no Command runs. The toolkit's
        /// MenuItem closes its ContextMenu and executes its Command.
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>A tap raises Click.</summary>
        internal void PerformClick() => Click?.Invoke(this, new RoutedEventArgs());
    }
}
