/*
 * Keeps a process-wide dictionary of decoded images keyed by path string, created on first use.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace AlviRo.Components
{
    public class ImageHolder
    {
        private static Dictionary<string,BitmapImage> _loadedImage = null;

        public static  Dictionary<string, BitmapImage> LoadedImage
        {
            get
            {
                if (_loadedImage == null)
                {
                    _loadedImage = new Dictionary<string, BitmapImage>();
                }
                return _loadedImage;
            }
            // Assigning null is allowed; the getter then creates a new empty dictionary.
            set { _loadedImage = value; }
        }

        
        /// <summary>
        /// The first image stored for a key is kept, and later Adds with the same key are ignored.
        /// </summary>
        public static void Add(string key,BitmapImage value)
        {
            if (!LoadedImage.ContainsKey(key))
            {
                LoadedImage.Add(key, value);

            }
        }

        /// <summary>
        /// Returns null both for an unknown key and for a key stored with a null image.
        /// </summary>
        public static BitmapImage GetLoadedImage(string key)
        {
            if (!LoadedImage.ContainsKey(key))
                return null;

            var item = LoadedImage[key];
            if (item == null)
                return null;

            return item;
        }

        public static void Clear()
        {
            LoadedImage.Clear();
        }

    }
}
