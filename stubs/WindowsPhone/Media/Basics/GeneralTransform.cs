// Stand-in for System.Windows.Media.GeneralTransform: maps points. TransformToVisual answers with
// a plain offset between two elements' places.
namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        internal GeneralTransform()
        {
        }

        public abstract Point Transform(Point point);
    }

    /// <summary>The offset from one element's place to another's.</summary>
    internal sealed class OffsetTransform : GeneralTransform
    {
        private readonly double m_x;
        private readonly double m_y;

        internal OffsetTransform(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public override Point Transform(Point point)
        {
            return new Point(point.X + m_x, point.Y + m_y);
        }
    }
}
