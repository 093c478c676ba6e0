namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
