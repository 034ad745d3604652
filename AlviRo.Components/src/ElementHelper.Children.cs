using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlviRo.Components
{
    public partial class ElementHelper
    {
        /// <summary>
        /// Walks the visual tree below parent depth first and adds each element of type T to the
        /// list. A null parent adds nothing.
        /// </summary>
        public static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : UIElement
        {
            if (parent == null)
                return;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                GetVisualChildCollection<T>(child, visualCollection);
            }
        }
    }
}
