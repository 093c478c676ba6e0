/*
 * Reads values back from a binary stream in the layout that PrimitiveSerializer writes, with one
 * method per type, each consuming exactly what the matching Serialize overload produced. The
 * stream carries no type markers, so reads must come in the same order and with the same types as
 * the writes; otherwise every later read misinterprets the bytes. The reader is held but not
 * owned: this class neither opens nor disposes it.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    public class PrimitiveDeserializer
    {
        private BinaryReader reader = null;
        public PrimitiveDeserializer(BinaryReader reader)
        {
            this.reader = reader;
        }

        public bool DeserializeBoolean()
        {
            return this.reader.ReadBoolean();
        }

        public byte DeserializeByte()
        {
            return this.reader.ReadByte();
        }

        public char DeserializeChar()
        {
            return this.reader.ReadChar();
        }

        public float DeserializeFloat()
        {
            return this.reader.ReadSingle();
        }

        public double DeserializeDouble()
        {
            return this.reader.ReadDouble();
        }

        public int DeserializeInt()
        {
            return this.reader.ReadInt32();
        }

        public long DeserializeLong()
        {
            return this.reader.ReadInt64();
        }

        public sbyte DeserializeSByte()
        {
            return this.reader.ReadSByte();
        }

        public short DeserializeShort()
        {
            return this.reader.ReadInt16();
        }

        public uint DeserializeUInt()
        {
            return this.reader.ReadUInt32();
        }

        public ulong DeserializeULong()
        {
            return this.reader.ReadUInt64();
        }

        public ushort DeserializeUShort()
        {
            return this.reader.ReadUInt16();
        }

        public string DeserializeString()
        {
            // The writer stores both null and the empty string as empty, and both come back as
            // null, so an empty string never survives a round trip.
            string str = this.reader.ReadString();
            if (str == "")
                return null;
            return str;
        }

        public ImageSource DeserializeImageSource()
        {
            string str = this.reader.ReadString();
            if (str == "")
                return null;
            // The stored string must be a relative URI, because the Uri constructor with
            // UriKind.Relative throws on an absolute one.
            return new BitmapImage(new Uri(str, UriKind.Relative));
        }

        public HighlightRegion DeserializeHighlightRegion()
        {
            int beginIndex = this.reader.ReadInt32();
            int length = this.reader.ReadInt32();
            // The pair 0,0 is the null marker, so a real region starting at index 0 with length 0
            // also reads back as null.
            if (beginIndex == 0 && length == 0)
                return null;
            return new HighlightRegion(beginIndex, length);
        }
    }
}
