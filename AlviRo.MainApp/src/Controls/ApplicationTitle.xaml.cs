/*
 * Page title control: the Title setter keeps the value and copies it into the UCTitle text block.
 */
using System.Windows.Controls;

namespace AlviRo.MainApp.Controls
{
    public partial class ApplicationTitle : UserControl
    {
        private string title;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ApplicationTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 页面标题
        /// </summary>
        public string Title
        {
            get
            {
                // Returns the stored field rather than reading UCTitle's text.
                return title;
            }
            set
            {
                title = value;
                UCTitle.Text = value;
            }
        }
    }
}
