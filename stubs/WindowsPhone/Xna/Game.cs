// Stand-in for XNA's Game: only what the parts call. Exit ends the app's run in the host.
namespace Microsoft.Xna.Framework
{
    public class Game
    {
        public Game()
        {
        }

        public void Exit()
        {
            WindowsPhone.StandIn.Phone.Exit();
        }
    }
}
