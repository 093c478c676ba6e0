// Stand-in for System.Windows.Resources: a using of it is all the parts have; nothing is called.
namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
