/*
 * A LongListSelector that turns finished swipes into paging events. After the template is applied
 * it finds its ScrollViewer by searching the visual tree breadth first. When a manipulation
 * completes, a long upward drag at the bottom raises LoadNext, and a long downward drag at the
 * very top raises Refresh. After each selection change it clears the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using AlviRo.Model;

namespace AlviRo.MainApp.Controls
{
    public class ExtendListBox : Microsoft.Phone.Controls.LongListSelector
    {
        #region LoadNext Event
        public event EventHandler LoadNext;
        #endregion

        #region Refresh Event
        public event EventHandler Refresh;
        #endregion

        #region SupportPager Property
        private bool _supportPager;
        public bool SupportPager
        {
            get { return _supportPager; }
            set { _supportPager = value; }

        }
        #endregion

        #region NextExist Property
        private bool _nextExist;
        public bool NextExist
        {
            get { return _nextExist; }
            set { _nextExist = value; }
        }
        #endregion

        #region scrollViewer
        private ScrollViewer _scrollViewer;
        #endregion

        #region Override Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Cached for the swipe checks in OnManipulationCompleted, which depends on a
            // ScrollViewer being found here.
            _scrollViewer = FindFirstChildOfType<ScrollViewer>(this);
        }

        protected override void OnManipulationCompleted(System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            var point= e.TotalManipulation.Translation;
            // The drag must move up by more than 100 while the offset is within 5 of the end. For
            // example, with ScrollableHeight 800, an offset of 796 passes (796 > 795) but 795 does
            // not.
            if (point.Y < -100 && (_scrollViewer.VerticalOffset > _scrollViewer.ScrollableHeight - 5))
            {
                if (this.LoadNext != null)
                    this.LoadNext(this, EventArgs.Empty);
            }
            // Refresh fires only when the drag moved down by more than 100 and the list sits
            // exactly at the top.
            if (e.TotalManipulation.Translation.Y > 100 && _scrollViewer.VerticalOffset == 0)
            {
                if (this.Refresh != null)
                    this.Refresh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 查找特定UI元素的子元素，采用广度优先遍历（BFS）
        /// </summary>
        /// <typeparam name="T">子元素类型</typeparam>
        /// <param name="root">父元素</param>
        static T FindFirstChildOfType<T>(DependencyObject root)
            where T : class
        {
            // Breadth-first order returns the shallowest match; null comes back when no descendant
            // is a T.
            var tree = new Queue<DependencyObject>();
            tree.Enqueue(root);

            while (0 < tree.Count)
            {
                var current = tree.Dequeue();
                // Children are visited from last to first, so among matching siblings the one with
                // the highest index wins; the root itself is never tested.
                for (var i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);

                    var castedChild = child as T;
                    if (castedChild != null)
                    {
                        return castedChild;
                    }

                    tree.Enqueue(child);
                }
            }
            return null;
        }

        #endregion
        public override void OnSelectionChangedExtends()
        {
            base.OnSelectionChangedExtends();
            // Leaves nothing selected, so a later tap on the same item counts as a new selection.
            this.SelectedItem = null;
        }
    }
}
