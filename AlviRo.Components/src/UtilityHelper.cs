using System;
using System.Windows;

namespace AlviRo.Components
{
    /// <summary>
    /// 工具类方法
    /// </summary>
    public class UtilityHelper
    {
        /// <summary>
        /// 比较版本1是否高于版本2
        /// </summary>
        /// <param name="v1">版本1</param>
        /// <param name="v2">版本2</param>
        /// <returns>true:版本1较高，false:版本1不高于版本2</returns>
        public static bool VersionCompare(string v1, string v2)
        {
            // Both strings go through the same packing over the same number of parts, the shorter
            // one counting its missing parts as 0, so the result depends only on the packed integers.
            int parts = Math.Max(v1.Split('.').Length, v2.Split('.').Length);
            return VersionToInt(v1, parts) > VersionToInt(v2, parts);
        }
        /// <summary>
        /// 转换版本为Int
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private static int VersionToInt(string v, int parts)
        {
            // A null string throws here, and a part that is not a number makes Convert.ToInt32
            // throw FormatException.
            string[] va = v.Split('.');
            int packed = 0;
            for (int j = 0; j < parts; j++)
            {
                // Each part multiplies the running total by 101 and then adds the part. For
                // example, "1.1" gives 1, then 1 + 100 + 1 = 102.
                packed += packed * 100 + (j < va.Length ? System.Convert.ToInt32(va[j]) : 0);
            }

            return packed;
        }
    }

    /// <summary>
    /// IsolatedStorageFile帮助类
    /// </summary>
    public class IsolatedStorageFileHelper
    {
        private static System.IO.IsolatedStorage.IsolatedStorageFile isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();

        public static void CreateDirectory(string path, bool pathContainsFileName = false)
        {
            string directory = path;
            if (pathContainsFileName)
            {
                // This keeps the text before the last "/". A path with no "/" makes LastIndexOf
                // return -1, and Substring then throws.
                directory = path.Substring(0, path.LastIndexOf("/"));
            }
            // An existing directory is left alone, so calling this again for the same path is
            // harmless.
            if (isf.DirectoryExists(directory))
            {
                return;
            }
            isf.CreateDirectory(directory);
        }

        public static System.IO.IsolatedStorage.IsolatedStorageFileStream CreateFile(string file)
        {
            return isf.CreateFile(file);
        }

        public static bool FileExists(string file)
        {
            return isf.FileExists(file);
        }
    }
}
