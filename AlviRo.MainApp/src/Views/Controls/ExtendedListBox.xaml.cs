/*
 * A list control built on an inner ListBox. Its items are UserControl instances created from a
 * type and given a data object as DataContext. It pages by watching the vertical scroll bar found
 * in the visual tree after layout. When the thumb nears the end and NextPageExist is true, it
 * appends a loading placeholder, raises LoadNextPage and sets IsLoadingNext; the owner then calls
 * LoadNextCompleted to remove the placeholder and allow the next page. A tap raises
 * SelectionChanged with the item's data and SelectionItemChanged with the item control, then
 * clears the selection, and a long downward drag at the top raises Refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class ExtendedListBox : UserControl
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExtendedListBox()
        {
            InitializeComponent();
            // LayoutUpdated is used because the inner scroll bar exists only after the list's
            // template has been applied.
            DataList.LayoutUpdated += new EventHandler(DataList_LayoutUpdated);
            DataList.SelectionChanged += new SelectionChangedEventHandler(DataList_SelectionChanged);
            DataList.ManipulationCompleted += new EventHandler<System.Windows.Input.ManipulationCompletedEventArgs>(DataList_ManipulationCompleted);

            supportPager = true;
            IsLoadingNext = false;
        }
        #endregion

        #region 分页控制

        private bool supportPager;
        /// <summary>
        /// 获取或设置是否支持分页
        /// </summary>
        public bool SupportPager
        {
            get { return supportPager; }
            set { supportPager = value; }
        }

        public bool NextPageExist = true; //标示列表下边是否存在更多时候，以控制加载中的显示

        /// <summary>
        /// 是否正在加载下一页
        /// </summary>
        public bool IsLoadingNext;

        /// <summary>
        /// 加载下一页
        /// </summary>
        public event EventHandler LoadNextPage;

        private ScrollBar scrollBar;
        /// <summary>
        /// 滚动展示下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While a page is loading, scroll changes are ignored, so only one page request is
            // outstanding at a time.
            if (!IsLoadingNext)
            {
                ScrollBar scrollBar = (ScrollBar)sender;
                object val = scrollBar.GetValue(RangeBase.ValueProperty);
                object max = scrollBar.GetValue(RangeBase.MaximumProperty);
                if (val != null && max != null)
                {
                    double currentValue = (double)val;
                    double maxValue = (double)max;
                    // Fires within one unit of the end: with Maximum 120.6 the threshold is
                    // Floor(120.6) - 1 = 119, so a Value of 119 or more loads.
                    if (currentValue >= Math.Floor(maxValue) - 1 && NextPageExist)
                    {
                        LoadNext();
                    }
                }
            }
        }
        
        /// <summary>
        /// 加载下一通知页
        /// </summary>
        private void LoadNext()
        {
            // With paging off, reaching the end does nothing and IsLoadingNext stays false.
            if (supportPager)
            {
                // The placeholder must remain the last item until LoadNextCompleted, because
                // RemoveLast deletes whatever item is last.
                this.Add(typeof(AppInfoListLoadingNext), null);
                this.LoadNextPage(null, EventArgs.Empty);//触发加载下一页数据
                IsLoadingNext = true;//标识已在加载下一页
            }
        }
        #endregion 

        #region 公开方法
        public event EventHandler SelectionChanged;
        public event EventHandler SelectionItemChanged;

        /// <summary>
        /// 列表刷新事件
        /// </summary>
        public event EventHandler Refresh;//检查更新用到

        /// <summary>
        /// 添加数据项
        /// </summary>
        /// <param name="contentType">数据项对应的UserControl类型</param>
        /// <param name="data">数据</param>
        public void Add(Type contentType, object data)
        {
            // The control is created by full name from the type's own assembly, so contentType
            // must be a UserControl type with a public parameterless constructor.
            object userControl = contentType.Assembly.CreateInstance(contentType.FullName); //8-17需求： 列表新样式显示排序问题          
            UserControl cnt = userControl as UserControl;
            cnt.DataContext = data;
            // Only AppInfoListItem rows take a running number, so placeholders use none: adding
            // row A, a placeholder, then row B numbers A as 1 and B as 2.
            if (contentType == typeof(AppInfoListItem))
            {
                AppInfoListItem itemCnt = cnt as AppInfoListItem;
                itemCnt.ItemOrder.Text = specifyItemCount.ToString() + ". ";  //8-17需求： 列表新样式显示排序问题              
                specifyItemCount++;

                DataList.Items.Add(cnt);
            }
            else
            {
                DataList.Items.Add(cnt);
            }            
        }

        /// <summary>
        /// 添加数据项
        /// </summary>
        /// <param name="content">数据项对应的UserControl</param>
        /// <param name="data">数据</param>
        public void Add(UserControl content, object data)
        {
            // This overload uses the given control as is and gives it no row number.
            content.DataContext = data;
            DataList.Items.Add(content);
        }

        /// <summary>
        /// 清空列表
        /// </summary>
        public void Clear()
        {
            if (DataList.Items.Count > 0)
            {
                // Scrolls to the first item before clearing, so the scroll position is back at the
                // top when the list is refilled.
                DataList.ScrollIntoView(DataList.Items[0]);
            }
            // The next AppInfoListItem added after this is numbered 1 again.
            specifyItemCount = 1;  //8-18需求： 列表新样式显示排序问题            
            DataList.Items.Clear();
        }

        /// <summary>
        /// 移除尾部数据项
        /// </summary>
        public void RemoveLast()
        {
            if (DataList.Items.Count > 0)
            {
                DataList.Items.RemoveAt(DataList.Items.Count - 1);
            }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="contentType">数据项对应的UserControl类型</param>
        /// <param name="data">数据集合</param>
        public void DataSource(Type contentType, List<object> data)
        {
            // Replaces all items but, unlike Add, sets no row numbers and leaves specifyItemCount
            // unchanged.
            DataList.Items.Clear();
            foreach (var item in data)
            {
                object userControl = contentType.Assembly.CreateInstance(contentType.FullName);
                var cnt = userControl as UserControl;
                cnt.DataContext = item;
                DataList.Items.Add(cnt);
            }
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// Next number given to an AppInfoListItem. It starts at 1 and is reset only by Clear.
        /// </summary>
        int specifyItemCount = 1;  //8-17需求： 列表新样式显示排序问题        
      
        /// <summary>
        /// 列表更新事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataList_LayoutUpdated(object sender, EventArgs e)
        {            
            // Searches on every layout pass until a vertical scroll bar has been found, then stops
            // searching.
            if (scrollBar == null)
            {               
                foreach (var item in ElementHelper.GetVisualChildCollection<ScrollBar>(DataList))
                {
                   
                    {
                        if (item.Orientation == Orientation.Vertical)
                        {
                            scrollBar = item;
                            scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);                            
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // After reporting, SelectedItem is cleared so the same row can be tapped again.
            // Clearing raises this handler once more with no added items, which this check
            // ignores.
            if (e.AddedItems.Count > 0)
            {
                UserControl cnt = e.AddedItems[0] as UserControl;
                // Rows with no data, such as the loading placeholder, are not reported.
                if (cnt.DataContext == null)
                {
                    return;
                }
                object data = cnt.DataContext;
                if (EventHelper.EventExist(SelectionChanged))
                {
                    SelectionChanged(data, EventArgs.Empty);
                }
                if(EventHelper.EventExist(SelectionItemChanged))
                {
                    SelectionItemChanged(cnt, EventArgs.Empty);
                }
                (sender as ListBox).SelectedItem = null;
            }
        }
        #endregion

        #region 支持列表被拖动

        /// <summary>
        /// 手势完成后事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataList_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // A drag of more than 200 units downward while the list is scrolled to the very top
            // counts as a pull to refresh.
            if (e.TotalManipulation.Translation.Y > 200 && scrollBar.Value == 0)
            {
                //刷新列表--公告检查更新用到
                if (EventHelper.EventExist(Refresh))
                {
                    Refresh(this, EventArgs.Empty);                     
                }
            }
        }

        #endregion
    
        #region 加载下一页逻辑

        /// <summary>
        /// 开始加载第一页数据，此方法所有收藏，下载管理页面
        /// </summary>
        public void BeginLoadData()
        {           
            // Shows the loading placeholder for the first page; the owner removes it with
            // LoadNextCompleted or Clear.
            Add(typeof(AppInfoListLoadingNext), null);
        }
       

        /// <summary>
        /// 加载下一页完成
        /// </summary>
        public void LoadNextCompleted()
        {
            // The placeholder must still be the last row, or the row added after it is removed
            // instead.
            RemoveLast();
            IsLoadingNext = false;
        }

        #endregion
    }
}
