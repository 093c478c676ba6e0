// Stand-in for System.Windows.Media.Animation's easing functions: kept as values on the
// animations (the stand-in sets end values at once), with their curve for whoever asks.
namespace System.Windows.Media.Animation
{
    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public enum EasingMode
    {
        EaseOut = 0,
        EaseIn = 1,
        EaseInOut = 2,
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public static readonly DependencyProperty EasingModeProperty =
            DependencyProperty.Register("EasingMode", typeof(EasingMode), typeof(EasingFunctionBase), new PropertyMetadata(EasingMode.EaseOut));

        internal EasingFunctionBase()
        {
        }

        public EasingMode EasingMode
        {
            get { return (EasingMode)GetValue(EasingModeProperty); }
            set { SetValue(EasingModeProperty, value); }
        }

        public double Ease(double normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    return EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1.0 - EaseInCore(1.0 - normalizedTime);
                default:
                    return normalizedTime < 0.5
                        ? EaseInCore(normalizedTime * 2.0) / 2.0
                        : (1.0 - EaseInCore((1.0 - normalizedTime) * 2.0)) / 2.0 + 0.5;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }

    public sealed class SineEase : EasingFunctionBase
    {
        public SineEase()
        {
        }

        protected override double EaseInCore(double normalizedTime)
        {
            return 1.0 - Math.Sin(Math.PI * 0.5 * (1.0 - normalizedTime));
        }
    }
}
