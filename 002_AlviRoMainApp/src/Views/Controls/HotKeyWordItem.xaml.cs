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
            // Once a drag has set the flag, only the reset inside this branch can clear it, and
            // that branch never runs while the flag is set; after the first drag this handler
            // never raises Click again.
            if (!isMoved)
            {
                if (EventHelper.EventExist(Click))
                {
                    Click(DataContext, EventArgs.Empty);
                }
                isMoved = false;
            }
        }

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            isMoved = true;
        }

        #endregion

    }
}
