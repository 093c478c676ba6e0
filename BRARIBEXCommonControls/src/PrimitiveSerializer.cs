/*
 * Writes primitive values and two control types to a binary stream through a held BinaryWriter,
 * with one overload per type. Null or unsupported objects are written as placeholder values
 * instead of being skipped. Each overload therefore always writes the same shape, which keeps the
 * matching PrimitiveDeserializer reads aligned. The writer is neither opened nor disposed here.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace BRARIBEX.Common.Controls
{
    public class PrimitiveSerializer
    {
        private BinaryWriter writer = null;

        public PrimitiveSerializer(BinaryWriter writer)
        {
            this.writer = writer;
        }

        public void Serialize(bool value)
        {
            this.writer.Write(value);
        }

        public void Serialize(byte value)
        {
            this.writer.Write(value);
        }

        public void Serialize(char value)
        {
            this.writer.Write(value);
        }

        public void Serialize(float value)
        {
            this.writer.Write(value);
        }

        public void Serialize(double value)
        {
            this.writer.Write(value);
        }

        public void Serialize(int value)
        {
            this.writer.Write(value);
        }

        public void Serialize(long value)
        {
            this.writer.Write(value);
        }

        public void Serialize(sbyte value)
        {
            this.writer.Write(value);
        }

        public void Serialize(short value)
        {
            this.writer.Write(value);
        }

        public void Serialize(uint value)
        {
            this.writer.Write(value);
        }

        public void Serialize(ulong value)
        {
            this.writer.Write(value);
        }

        public void Serialize(ushort value)
        {
            this.writer.Write(value);
        }

        public void Serialize(string value)
        {
            // Null and empty both become the empty string, since BinaryWriter.Write(string) throws
            // on null; the reader then turns the empty string back into null.
            this.writer.Write((string.IsNullOrEmpty(value) ? "" : value));
        }

        public void Serialize(ImageSource value)
        {
            if (value == null)
            {
                this.writer.Write("");
                return;
            }
            BitmapImage bitmapImage = value as BitmapImage;
            // Only a BitmapImage with a UriSource can be stored. Any other ImageSource, e.g. a
            // bitmap set from a stream, is written as empty and restores as null.
            if (bitmapImage == null || bitmapImage.UriSource == null)
            {
                this.writer.Write("");
                return;
            }
            // OriginalString keeps the URI text exactly as given, which the reader turns back into
            // a relative Uri.
            this.writer.Write(bitmapImage.UriSource.OriginalString);
        }

        public void Serialize(HighlightRegion value)
        {
            if (value == null)
            {
                // The literal 0 is an int, so each write takes four bytes and matches the two
                // ReadInt32 calls on the reading side.
                this.writer.Write(0);
                this.writer.Write(0);
                return;
            }
            this.writer.Write(value.BeginIndex);
            this.writer.Write(value.Length);
        }
    }
}
