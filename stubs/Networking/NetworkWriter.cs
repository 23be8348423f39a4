// Stands in for UnityEngine.Networking.NetworkWriter (UNET): writes values into a growing byte buffer
// in UNET's layout (little-endian fixed-size values, packed uint32, ushort-prefixed bytes).
using System;
using System.Buffers.Binary;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] buffer = new byte[64];

        /// <summary>Write position, which is also the written length.</summary>
        public int Position { get; private set; }

        /// <summary>The internal buffer; only the first Position bytes are written data.</summary>
        public byte[] AsArray() { return buffer; }

        /// <summary>A copy of the written bytes.</summary>
        public byte[] ToArray() { return buffer.AsSpan(0, Position).ToArray(); }

        public void SeekZero() { Position = 0; }

        Span<byte> Take(int count)
        {
            if (Position + count > buffer.Length)
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + count));
            var span = new Span<byte>(buffer, Position, count);
            Position += count;
            return span;
        }

        public void Write(byte value) { Take(1)[0] = value; }
        public void Write(bool value) { Write((byte)(value ? 1 : 0)); }
        public void Write(short value) { BinaryPrimitives.WriteInt16LittleEndian(Take(2), value); }
        public void Write(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(Take(2), value); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Take(4), value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(Take(4), value); }
        public void Write(long value) { BinaryPrimitives.WriteInt64LittleEndian(Take(8), value); }
        public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(Take(4), value); }
        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }

        /// <summary>ushort count then the first count bytes; null or 0 writes only a zero count.</summary>
        public void WriteBytesAndSize(byte[] value, int count)
        {
            if (value == null || count == 0)
            {
                Write((ushort)0);
                return;
            }
            if (count > ushort.MaxValue)
                throw new IndexOutOfRangeException("NetworkWriter WriteBytesAndSize too long: " + count);
            Write((ushort)count);
            new ReadOnlySpan<byte>(value, 0, count).CopyTo(Take(count));
        }

        /// <summary>
        /// UNET's variable-length uint: up to 240 in one byte, up to 2287 in two (first byte 241-248),
        /// up to 67823 in three (249), else 250 + 3 bytes or 251 + 4 bytes, little-endian.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                Write((byte)value);
            }
            else if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                Write((byte)250);
                Write((byte)value);
                Write((byte)(value >> 8));
                Write((byte)(value >> 16));
            }
            else
            {
                Write((byte)251);
                Write(value);
            }
        }
    }
}
