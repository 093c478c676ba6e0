// Stand-in for System.Windows.Media.Animation.DoubleAnimation: a number property animated From a
// value To a value. The storyboard gives the property its end value at once.
namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double?), typeof(DoubleAnimation), new PropertyMetadata(null));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double?), typeof(DoubleAnimation), new PropertyMetadata(null));

        public static readonly DependencyProperty EasingFunctionProperty =
            DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(DoubleAnimation), new PropertyMetadata(null));

        public DoubleAnimation()
        {
        }

        public double? From
        {
            get { return (double?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double? To
        {
            get { return (double?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public IEasingFunction EasingFunction
        {
            get { return (IEasingFunction)GetValue(EasingFunctionProperty); }
            set { SetValue(EasingFunctionProperty, value); }
        }

        // To when set; else the animation ends on the value the property had.
        internal override object GetEndValue(object baseValue)
        {
            return To.HasValue ? To.Value : baseValue;
        }
    }
}
