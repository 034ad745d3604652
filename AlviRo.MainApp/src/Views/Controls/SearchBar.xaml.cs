/*
 * Combines a text box, a clear button and a search button into a search bar that raises events
 * rather than searching itself. Setting KeyWord goes through the dependency property, whose change
 * callback copies the value into the text box. Reading KeyWord returns the text box contents
 * directly, so typed text is seen without a binding. The clear button's visibility follows focus
 * and text: it is hidden while editing and shown again when focus leaves with text present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.Controls
{
    /// <summary>
    /// 主应用程序自定义搜索条。
    /// DependencyProperty类型的属性KeyWord与此控件的KeyWords控件绑定。
    /// 搜索关键词存储在KeyWord中。
    /// 外部直接访问KeyWord获取关键词。
    /// 搜索条有两种方式激活搜索：点击搜索按钮，回车 。
    /// </summary>
    public partial class SearchBar : UserControl
    {
        #region 属性与关联
        public static readonly DependencyProperty KeyWordProperty =
            DependencyProperty.Register("KeyWord", typeof(string),
            typeof(SearchBar), new PropertyMetadata(OnKeyWordChanged));

        /// <summary>
        /// Runs only when the stored value actually changes, so setting the same keyword again does
        /// not refresh the text box even if the user has typed over it since.
        /// </summary>
        private static void OnKeyWordChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            SearchBar _sb = (SearchBar)o;
            _sb.KeyWords.Text = Convert.ToString(e.NewValue);
            // This only ever shows the clear button. Convert.ToString turns a null value into an
            // empty string, so null or empty leaves the current visibility unchanged.
            if (!Convert.ToString(e.NewValue).Equals(""))
                _sb.CancelSearch.Visibility = Visibility.Visible;
        }

        public string KeyWord
        {
            // Reads the text box instead of GetValue, so the result includes typed text that was
            // never written back to the property.
            get { return KeyWords.Text; }
            set { SetValue(KeyWordProperty, value);}
        }
        #endregion

        #region 事件
        public event EventHandler Search;
        public event EventHandler KeyWordsCleared;
        #endregion

        public SearchBar()
        {
            InitializeComponent();
        }

        #region 搜索功能的UI效果
        private void CancelSearch_KeyUp(object sender, KeyEventArgs e)
        { 
        }

        private void DoSearch_KeyUp(object sender, KeyEventArgs e)
        { 
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            CancelSearch.Visibility = Visibility.Collapsed;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (KeyWords.Text.Length > 0)
            {
                CancelSearch.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 搜索功能的实现
        /// <summary>
        /// 搜索条的清空按钮：清空搜索条，发出KeyWordsCleared事件。
        /// </summary>
        private void CancelSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the text box does not reset the KeyWord property, so a later assignment of
            // the previous keyword will not trigger OnKeyWordChanged.
            KeyWords.Text = "";
            CancelSearch.Visibility = Visibility.Collapsed;
            if (EventHelper.EventExist(KeyWordsCleared))
            {
                KeyWordsCleared(this, EventArgs.Empty);
            }
        }

        private void DoSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EventHelper.EventExist(Search))
            {
                Search(this, EventArgs.Empty);
            }
        }

        private void KeyWords_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter and the search button raise the same Search event with empty arguments, so
            // subscribers must read the keyword from KeyWord.
            if ((e.Key == Key.Enter) && (EventHelper.EventExist(Search)))
            {
                Search(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
