/*
 * Wraps a DependencyObject so tree queries can walk the visual tree. Children yields its direct
 * visual children lazily through VisualTreeHelper, and Parent returns its visual parent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlviRo.MainApp.Controls
{
    //FrameworkElement or DependencyObject
    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        private DependencyObject _item;
        public VisualTreeAdapter(DependencyObject item)
        {
            _item = item;
        }
        public IEnumerable<DependencyObject> Children()
        {
            // The count is read once when enumeration starts, and each child is then fetched by
            // index, so no list is built.
            int childrenCount = VisualTreeHelper.GetChildrenCount(_item);
            for (int i = 0; i < childrenCount; i++)
            {
                yield return VisualTreeHelper.GetChild(_item, i);
            }
        }

        public DependencyObject Parent
        {
            get { return VisualTreeHelper.GetParent(_item); }
        }
    }
}
