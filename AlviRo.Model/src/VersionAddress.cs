/*
 * Describes one download link of a version, tied to that version through VersionId. ShowSpa is a
 * visibility value that starts as Visible, and the class does not announce later changes to
 * bindings.
 */
using System.Windows;

namespace AlviRo.Model
{
    public class VersionAddress
    {
        /// <summary>
        /// 下载id
        /// </summary>
        public string DownloadId { get; set; }

        /// <summary>
        /// 下载名称
        /// </summary>
        public string DownloadName { get; set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 版本Id
        /// </summary>
        public string VersionId { get; set; }


        private Visibility _ShowSpa;
        public Visibility ShowSpa
        {
            get { return _ShowSpa; }
            set { _ShowSpa = value; }

        }

        public VersionAddress()
        {
            _ShowSpa = Visibility.Visible;
        }
    }
}
