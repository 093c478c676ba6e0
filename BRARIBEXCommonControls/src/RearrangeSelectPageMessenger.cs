/*
 * Two message types each carry one object, a serializer for saving page state or a deserializer
 * for restoring it. The closing class names them as the save and restore pair of
 * PageStateMessenger for the rearrange-select page. Each message holds its object in a read-only
 * property set in its constructor.
 */
using GalaSoft.MvvmLight.Messaging;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// DataTransferMessageのPageStateMessageインターフェース
    /// </summary>
    class RearrangeSelectPageSavePageStateMessage
    {
        public RearrangeSelectPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            this.Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }

    class RearrangeSelectPageRestorePageStateMessage
    {
        public RearrangeSelectPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            this.Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    class RearrangeSelectPageMessenger : PageStateMessenger<RearrangeSelectPageSavePageStateMessage, RearrangeSelectPageRestorePageStateMessage>
    {
    }
}
