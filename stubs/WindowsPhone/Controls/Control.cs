namespace System.Windows.Controls
{
    public class Control
    {
    }
}
