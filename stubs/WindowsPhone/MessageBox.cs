// Stand-in for System.Windows.MessageBox: the host shows the text and the user answers OK.
namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            WindowsPhone.StandIn.Phone.ShowMessage(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
