/*
 * User control that shows one image whose address is its DataContext string. The image is loaded
 * when the Image element loads, and GetImage returns its current source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AlviRo.MainApp.Views.Controls
{
    public partial class ImageListItem : UserControl
    {
        public ImageListItem()
        {
            InitializeComponent();
        }

        public ImageSource GetImage()
        {
            return Img.Source;
        }

        /// <summary>
        /// Shows the picture at the address the item was given.
        /// </summary>
        private void Img_Loaded(object sender, RoutedEventArgs e)
        {
            // new Uri(string) expects an absolute address here and throws if the DataContext
            // string is not one.
            Img.Source = new BitmapImage(new System.Uri((string)DataContext));
        }
    }
}
