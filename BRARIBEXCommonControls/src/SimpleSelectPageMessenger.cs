/*
 * Two message types each carry one object, a serializer for saving page state or a deserializer
 * for restoring it. SimpleSelectPageMessenger names them as the save and restore pair of
 * PageStateMessenger, and SimpleSelectPage registers a handler for each of them.
 */
using GalaSoft.MvvmLight.Messaging;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// SimpleSelectPage の共通 MVVMLightMessage インターフェースクラス
    /// </summary>
    class SimpleSelectPageSavePageStateMessage
    {
        public SimpleSelectPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            this.Serializer = serializer;
        }

        /// <summary>
        /// SimpleSelectPage writes one double to this serializer, the list's vertical offset. It
        /// reads one double back from the deserializer of the restore message.
        /// </summary>
        public PrimitiveSerializer Serializer { get; private set; }
    }

    /// <summary>
    /// SimpleSelectPage の共通 MVVMLightMessage インターフェースクラス
    /// </summary>
    class SimpleSelectPageRestorePageStateMessage
    {
        public SimpleSelectPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            this.Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// SimpleSelectPage の共通 MVVMLightMessage インターフェースクラス
    /// </summary>
    class SimpleSelectPageMessenger : PageStateMessenger<SimpleSelectPageSavePageStateMessage, SimpleSelectPageRestorePageStateMessage>
    {
    }
}
