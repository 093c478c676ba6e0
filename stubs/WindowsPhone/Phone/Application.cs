// Stand-in for System.Windows.Application: the running app. (Skeleton: the shell stand-in grows
// it; Application.LoadComponent is in Xaml/.)
namespace System.Windows
{
    public partial class Application
    {
        private static Application s_current;

        public Application()
        {
            s_current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current
        {
            get { return s_current; }
        }

        public ResourceDictionary Resources { get; set; }

        public UIElement RootVisual { get; set; }
    }
}
