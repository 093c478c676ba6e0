/*
 * Ends the running application by creating a Quit instance, a bare XNA Game subclass, and calling
 * its Exit method.
 */
using Microsoft.Xna.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace BRARIBEX.Shell.Registry
{
    public class QuitProgram
    {
        public static void ExitProgram()
        {
            Quit quit = new Quit();
            quit.Exit();
        }
    }

    public class Quit : Game
    {
        public Quit() : base() { }
    }
}
