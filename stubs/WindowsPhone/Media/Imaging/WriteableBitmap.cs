// Stand-in for System.Windows.Media.Imaging.WriteableBitmap: a snapshot of an element. Nothing is
// drawn here, so the snapshot has no pixels.
namespace System.Windows.Media.Imaging
{
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(UIElement element, Transform transform)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
        }
    }
}
