/*
 * Collects the UI elements of type T under a parent into a new list by handing the list to an
 * overload that fills it.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlviRo.Components
{
    public partial class ElementHelper
    {
        /// <summary>
        /// 获取元素内元素的List集合
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : UIElement
        {
            List<T> visualCollection = new List<T>();

            // A parent that is not a DependencyObject is passed on as null.
            GetVisualChildCollection<T>(parent as DependencyObject, visualCollection);
            return visualCollection;
        }
    }
}
