// Stand-in for System.Windows.Shapes: shapes keep their fill; nothing is drawn. A filled shape
// takes touches over its area.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), new PropertyMetadata(null));

        protected Shape()
        {
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }

    public sealed class Rectangle : Shape
    {
        public Rectangle()
        {
        }
    }
}
