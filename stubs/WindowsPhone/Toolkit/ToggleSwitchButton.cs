// Stand-in for the Silverlight for Windows Phone Toolkit's ToggleSwitchButton (the switch part of
// a ToggleSwitch): a ToggleButton that a tap flips.
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls.Primitives
{
    public class ToggleSwitchButton : ToggleButton
    {
        public ToggleSwitchButton()
        {
        }
    }
}
