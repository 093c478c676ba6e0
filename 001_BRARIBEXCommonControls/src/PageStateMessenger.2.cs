using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Each closed pair of message types gets its own static Messenger, so recipients registered
    /// for one page's save and restore messages never see another page's traffic.
    /// </summary>
    abstract class PageStateMessenger<TSavePageStateMessage, TRestorePageStateMessage>
    {
        private static Messenger messenger = new Messenger();

        public static void Register(object recipient, System.Action<TSavePageStateMessage> savePageStateAction, System.Action<TRestorePageStateMessage> restorePageStateAction)
        {
            // Both handlers are registered against the same recipient so that one Unregister call
            // can drop the pair together.
            messenger.Register<TSavePageStateMessage>(recipient, savePageStateAction);
            messenger.Register<TRestorePageStateMessage>(recipient, restorePageStateAction);
        }

        /// <summary>
        /// Recipients should call this when they go away, since the static messenger lives for the
        /// whole app domain.
        /// </summary>
        public static void Unregister(object recipient)
        {
            messenger.Unregister<TSavePageStateMessage>(recipient);
            messenger.Unregister<TRestorePageStateMessage>(recipient);
        }

        public static void Send(TSavePageStateMessage message)
        {
            messenger.Send(message);
        }

        public static void Send(TRestorePageStateMessage message)
        {
            messenger.Send(message);
        }

    }

}
