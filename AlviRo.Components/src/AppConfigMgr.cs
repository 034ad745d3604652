/*
 * Holds a fixed set of string settings, added in the constructor and read through a read-only
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO.IsolatedStorage;

namespace AlviRo.Components
{
    /// <summary>
    /// 应用程序配置
    /// </summary>
    public class AppConfigMgr
    {
        #region 配置属性
        /// <summary>
        /// 配置读取
        /// </summary>
        /// <param name="key">配置键</param>
        public string this[string key]
        {
            get
            {
                // A key not added in the constructor makes the dictionary indexer throw
                // KeyNotFoundException instead of returning null.
                return Settings[key];
            }
        }
        #endregion

        private Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// 构造函数
        /// </summary>
        public AppConfigMgr()
        {
            // Dictionary.Add throws on a duplicate key, so each key can be added only once here.
            Settings.Add("Partner", "TestConfig");
            Settings.Add("Key115", "YOUR_115_KEY");
            Settings.Add("Version", "1.1.0.3");
            Settings.Add("UpdateTime", "2012-02-03");
        }

    }
}
