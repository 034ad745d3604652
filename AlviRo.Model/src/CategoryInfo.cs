/*
 * Holds a category's id, names, abbreviations, genre and app count, and derives the category's
 * icon image path from its English abbreviation.
 */
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace AlviRo.Model
{
    public class CategoryInfo
    {
        private string icon;

        /// <summary>
        /// 类别ID
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 类型中文名称缩写
        /// </summary>
        public string CategoryAbbr { get; set; }

        /// <summary>
        /// 类型英文名称缩写
        /// </summary>
        public string CategoryEnAbbr { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string CategoryGenre { get; set; }

        /// <summary>
        /// 应用数量
        /// </summary>
        public int AppCount { get; set; }

        /// <summary>
        /// 获取图片
        /// </summary>
        public string Icon
        {
            // The path is built from CategoryEnAbbr on each read: the abbreviation game gives
            // /Icons/AppType/game.jpg, and a null abbreviation gives /Icons/AppType/.jpg.
            get { return "/Icons/AppType/" + CategoryEnAbbr + ".jpg";}
            set { icon = value; }
        }
        
        public CategoryInfo()
        {
        }

        public CategoryInfo(string name)
        {
        }
    }
}
