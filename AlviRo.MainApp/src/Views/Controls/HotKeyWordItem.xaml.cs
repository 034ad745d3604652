using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class HotKeyWordItem : UserControl
    {
        public HotKeyWordItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击事件 
        /// </summary>
        public event EventHandler Click;

        #region 事件

        /// <summary>
        /// Set by any drag over the item, so a tap that ends a scroll gesture is not treated as a
        /// click.
        /// </summary>
        private bool isMoved = false;

        /// <summary>
        /// Raises Click with the item's DataContext as sender, so handlers receive the keyword data
        /// rather than the control.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The lift that ends a drag raises no Click; the flag is cleared after every tap, so
            // the next tap clicks again.
            if (!isMoved)
            {
                if (EventHelper.EventExist(Click))
                {
                    Click(DataContext, EventArgs.Empty);
                }
            }
            isMoved = false;
        }

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            isMoved = true;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            KeyWord.Text = DataContext.ToString();
        }

        #endregion

    }
}
