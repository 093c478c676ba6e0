// Stand-in for System.Windows.Ink: a using of it is all the parts have; nothing is called.
namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}
