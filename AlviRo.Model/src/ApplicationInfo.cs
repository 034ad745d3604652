/*
 * Carries one application's catalogue data and formats most of it for display. Raw values are
 * stored as set, and the getters turn them into labels, image paths, sizes and date text on each
 * read. The constructor supplies a default icon path, which the icon getter extends with the id.
 * Several getters convert or split their stored string, so those fields must hold a value of the
 * expected form before they are read.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace AlviRo.Model
{
    public class ApplicationInfo : ViewModelBase
    {
        #region 变量

        private string _itemOrder;
        
        private string _groupName;
        /// <summary>
        /// 序号
        /// </summary>
        public string ItemOrder
        {
            get
            {
                // A set value of 3 reads back as "3.", and null or empty reads back as an empty
                // string.
                if (!string.IsNullOrEmpty(_itemOrder))
                {
                    return _itemOrder + ".";
                }
                return "";
            }
            set
            {
                _itemOrder = value;
            }
        }
        /// <summary>
        /// 软件ID
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// 软件名称
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 软件英文名称
        /// </summary>
        public string AppEnName { get; set; }

        /// <summary>
        /// 软件图标
        /// </summary>
        private string appIconPath;
        public string AppIconPath 
        {
            // The path is built on each read, so a later AppId is used: with the default prefix
            // and AppId 42 this gives /ApplicationIcon.png#42_app.png.
            get { return appIconPath + "#" + AppId + "_app.png"; }
            set { appIconPath = value; }
        }

        /// <summary>
        /// 软件类别id
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// 软件类型
        /// </summary>
        public string CategoryName { get; set; }

        private int appRating;
        /// <summary>
        /// 软件评级  (返回5分图片地址) 字符串到字符型需要转换
        /// </summary>
        public string AppRating { get 
        {
            // A rating of 0 is shown as 1, then the rating is doubled to pick an image: 0 gives
            // /Icons/2fen.png and 3 gives /Icons/6fen.png.
            int rate = (appRating == 0 ? 1 : appRating) * 2;
            return "/Icons/" + rate.ToString()+"fen.png";
        } set { appRating = Convert.ToInt32(value); } }

        private string appPrice;
        /// <summary>
        /// 软件价格
        /// </summary>
        public string AppPrice 
        {
            get 
            {
                // A stored value that converts to zero, including null, yields the fixed free
                // label with a leading space; text that is not a number makes this read throw.
                if (Convert.ToDecimal(appPrice) == 0)
                {
                    return " 免费";
                }
                else
                {
                    return appPrice;
                }
            }
            set { appPrice = value; }
        }

        /// <summary>
        /// 软件分组名称
        /// </summary>
        public string GroupName 
        {
            get { return _groupName; }
            set { _groupName = value; } 
        }


        private double appSize;
        /// <summary>
        /// 软件大小
        /// </summary>
        public double AppSize
        {
            // Divides the stored value by 1024 twice and rounds to one decimal, so 3,145,728 reads
            // back as 3.
            get { return Math.Round(appSize/1024/1024,1); }
            set { appSize = value; }
        }


        //软件大小描述
        public string AppSizeDescription
        {
            get
            {
                // Uses the raw field rather than AppSize: 2,097,152 gives 2M, and 512,000 gives
                // 500K.
                if (appSize>=1024*1024)
                {
                    double size = Math.Round(appSize / 1024 / 1024,2);
                    return size.ToString() + "M";
                }
                return Math.Round(appSize / 1024, 2).ToString() + "K";
            }
        }

        public int Size { get; set; }

        private int downCount;
        /// <summary>
        /// 软件评分   15颗星 = 下载量
        /// </summary>
        public int DownCount
        {
            // Reads back fifteen times the stored count, so 4 gives 60.
            get { return 15 * downCount; }
            set { downCount = value; }
        }

        /// <summary>
        /// 软件下载地址
        /// </summary>
        public string ZuneUrl { get; set; }

        private string editTime;
        /// <summary>
        /// 软件最后更新时间
        /// </summary>
        public string EditTime
        {
            // Keeps the text before the first space, which drops any time part after a date; the
            // field must be set before this is read.
            get { return editTime.Split(' ')[0]; }
            set { editTime = value; }
        }

        private string addTime;
        /// <summary>
        /// 添加时间
        /// </summary>
        public string AddTime
        {
            get { return addTime.Split(' ')[0]; }
            set { addTime = value; }
        }
        #endregion

        public ApplicationInfo()
        {
            appIconPath = "/ApplicationIcon.png";
        }
    }
}
