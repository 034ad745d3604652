/*
 * Wraps the application's IsolatedStorageSettings with set, get and remove calls by key.
 */
using System.IO.IsolatedStorage;

namespace AlviRo.Components
{
    public class IsolatedStorageSettingsHelper
    {


        /// <summary>
        /// 存储设置方法
        /// </summary>
        /// <param name="key">关键词</param>
        /// <param name="value">设置值</param>
        public static void SetValue(string key, object value)
        {
            // Add is used only for a new key and the indexer for an existing one, so storing never
            // fails on a duplicate key.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                IsolatedStorageSettings.ApplicationSettings.Add(key, value);
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings[key] = value;
            }
        }
        /// <summary>
        /// 获取设置方法
        /// </summary>
        /// <param name="key">关键词</param>
        public static object GetValue(string key)
        {
            // A missing key returns null, the same as a key stored with a null value.
            return IsolatedStorageSettings.ApplicationSettings.Contains(key) ? IsolatedStorageSettings.ApplicationSettings[key] : null;

        }

        /// <summary>
        /// 清空设置
        /// </summary>
        public static void ClearSetting(string key)
        {
            // Removing a key that is not there does nothing.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(key);
            }
        }
    }
}
