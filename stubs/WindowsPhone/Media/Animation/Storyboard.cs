// Stand-in for System.Windows.Media.Animation. (Skeleton: the media stand-in grows it.)
namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
    }
}
