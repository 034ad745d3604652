/*
 * Holds one version's id, name, description and update time for display. Setting a non-empty
 * description makes the visibility property Visible and announces that change through
 * ViewModelBase, because the visibility setter raises no notification itself.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace AlviRo.Model
{
    public class AppVersion : ViewModelBase
    {

        /// <summary>
        /// 版本Id
        /// </summary>
        public string VersionId { get; set; }

        /// <summary>
        /// 版本名称
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 版本说明
        /// </summary>
        private string _VersionDescription;
        public string VersionDescription 
        {
            get { return _VersionDescription; }
            set 
            { 
                _VersionDescription = value;
                // Only a non-empty value changes the visibility; null or empty leaves it as it
                // was, which is Collapsed by default.
                if (!string.IsNullOrEmpty(value))
	            {
                    VersionDescriptionVisibility=Visibility.Visible;
                    RaisePropertyChanged("VersionDescriptionVisibility");
	            }
            }
        }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public string UpdateTime { get; set; }

        private Visibility _VersionDescriptionVisibility = Visibility.Collapsed;
        public Visibility VersionDescriptionVisibility
        {
            get { return _VersionDescriptionVisibility; }
            set { _VersionDescriptionVisibility = value; }
        }
    }
}
