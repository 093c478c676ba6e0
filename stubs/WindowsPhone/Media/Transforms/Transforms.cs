// Stand-in for System.Windows.Media's transforms: values kept on the element (nothing is drawn),
// each mapping points as the real one would.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public abstract class Transform : GeneralTransform
    {
        internal Transform()
        {
        }
    }

    /// <summary>Turns points by Angle degrees (clockwise on the screen) about the origin.</summary>
    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), new PropertyMetadata(0.0));

        public RotateTransform()
        {
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public override Point Transform(Point point)
        {
            double radians = Angle * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            return new Point(point.X * cos - point.Y * sin, point.X * sin + point.Y * cos);
        }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public TranslateTransform()
        {
        }

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public override Point Transform(Point point)
        {
            return new Point(point.X + X, point.Y + Y);
        }
    }

    public sealed class TransformCollection : Collection<Transform>
    {
        public TransformCollection()
        {
        }
    }

    /// <summary>The children applied in order: the first child's result goes to the second.</summary>
    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        private TransformCollection m_children = new TransformCollection();

        public TransformGroup()
        {
        }

        public TransformCollection Children
        {
            get { return m_children; }
            set { m_children = value; }
        }

        public override Point Transform(Point point)
        {
            foreach (Transform child in m_children)
            {
                point = child.Transform(point);
            }
            return point;
        }
    }
}
