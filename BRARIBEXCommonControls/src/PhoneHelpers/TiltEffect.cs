using System;
using System.Collections.Generic;

namespace BRARIBEX.Common.Controls.PhoneHelpers
{
    /// <summary>
    /// The kinds of control that tilt when touched. CompCtrlToggleSwitch takes ButtonBase out of
    /// them while a finger is on the switch and puts it back afterwards.
    /// </summary>
    public static class TiltEffect
    {
        private static readonly List<Type> tiltableItems = new List<Type>();

        public static void AddTiltSupport(Type type)
        {
            if (!tiltableItems.Contains(type))
            {
                tiltableItems.Add(type);
            }
        }

        public static void RemoveTiltSupport(Type type)
        {
            tiltableItems.Remove(type);
        }
    }
}
