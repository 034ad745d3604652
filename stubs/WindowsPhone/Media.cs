// Stand-in for the phone's Silverlight media types: brushes, transforms, shapes, images and
// storyboards. Written from the project's callers; nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Markup;
using StbImageSharp;

namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get; }
        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        /// <summary>
        /// All four channels are dropped and an empty Color comes back. The runtime's Color keeps
        /// A, R, G and B.
        /// </summary>
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color();
    }

    public static class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class CompositeTransform : Transform
    {
        public double Rotation { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the picture's pixel size from the stream, from where it stands, as the phone decodes it.</summary>
        public void SetSource(Stream streamSource)
        {
            var rest = new MemoryStream();
            streamSource.CopyTo(rest);
            rest.Position = 0;
            var info = ImageInfo.FromStream(rest) ?? throw new InvalidOperationException("Not a picture.");
            PixelWidth = info.Width;
            PixelHeight = info.Height;
        }
    }

    public class BitmapImage : BitmapSource
    {
        private Uri _uriSource;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        /// <summary>An absolute http address is downloaded on the UI loop, then gives its pixel size.</summary>
        public Uri UriSource
        {
            get => _uriSource;
            set
            {
                _uriSource = value;
                if (value == null || !value.IsAbsoluteUri || !value.Scheme.StartsWith("http"))
                    return;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    var client = new WebClient();
                    client.OpenReadCompleted += (s, e) =>
                    {
                        // A failed download ends silently here. The phone's BitmapImage raises
                        // ImageFailed instead, an event this stub lacks.
                        if (e.Error != null)
                            return;
                        using (var buffer = new MemoryStream())
                        {
                            e.Result.CopyTo(buffer);
                            buffer.Position = 0;
                            SetSource(buffer);
                        }
                    };
                    client.OpenReadAsync(value);
                });
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Ellipse : Shape
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public event EventHandler Completed;

        internal TimeSpan Length => Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero;

        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    /// <summary>Completes after its longest child's duration (a timer, then the UI loop); Stop cancels.</summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private Timer _timer;

        public List<Timeline> Children { get; } = new List<Timeline>();

        /// <summary>
        /// Target and property are ignored, so Begin changes no value and From and To are never
        /// applied. The runtime's storyboard animates the targeted property.
        /// </summary>
        public static void SetTargetProperty(Timeline element, PropertyPath path) { }
        public static void SetTarget(Timeline timeline, DependencyObject target) { }

        public void Begin()
        {
            Stop();
            var length = Children.Select(c => c.Length).DefaultIfEmpty(Length).Max();
            Timer timer = null;
            timer = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_timer != timer)
                    return;
                _timer = null;
                RaiseCompleted();
            }), null, length, Timeout.InfiniteTimeSpan);
            _timer = timer;
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path) { }
    }
}

namespace System.Windows.Ink
{
    /// <summary>Only imported by the project's files.</summary>
    public class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}
