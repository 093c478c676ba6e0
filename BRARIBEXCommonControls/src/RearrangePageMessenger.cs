/*
 * Declares two read-only message types and one messenger. One message carries a
 * PrimitiveSerializer for saving page state; the other carries a PrimitiveDeserializer for
 * restoring it. RearrangePageMessenger specialises PageStateMessenger on these two message types
 * and adds no members of its own.
 */
using GalaSoft.MvvmLight.Messaging;

namespace BRARIBEX.Common.Controls
{
    internal class RearrangePageSavePageStateMessage
    {
        public RearrangePageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }

    internal class RearrangePageRestorePageStateMessage
    {
        public RearrangePageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    internal class RearrangePageMessenger : PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>
    {
    }
}
