/*
 * Holds an ID and a picture, given both as a path and as a loaded image; the constructor sets both
 * to the same default picture.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlviRo.Model
{
    public class Marquee
    {
        public string ID { get; set; }
        public string picPath { get; set; }
        public ImageSource Pic { get; set; }

        public Marquee()
        {
            picPath = "/Icons/sampleTopicIcon.jpg";
            Pic =new BitmapImage(new Uri("/Icons/sampleTopicIcon.jpg",UriKind.RelativeOrAbsolute));
        }
    }
}
