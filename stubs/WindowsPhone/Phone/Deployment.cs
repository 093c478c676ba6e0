// Stand-in for System.Windows.Deployment: the app's package; its Dispatcher is the app's.
namespace System.Windows
{
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment s_current = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return s_current; }
        }
    }
}
