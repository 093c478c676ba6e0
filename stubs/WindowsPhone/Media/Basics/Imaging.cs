// Stand-in for System.Windows.Media's image sources: an image is the address it comes from;
// nothing is decoded.
namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
        internal ImageSource()
        {
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal BitmapSource()
        {
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource == null ? base.ToString() : UriSource.OriginalString;
        }
    }
}
