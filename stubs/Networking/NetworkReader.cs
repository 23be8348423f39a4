// Stands in for UnityEngine.Networking.NetworkReader (UNET): reads back what NetworkWriter wrote.
using System;
using System.Buffers.Binary;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        ReadOnlySpan<byte> Take(int count)
        {
            if (position + count > buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + position + " runs past the end (" + buffer.Length + ")");
            var span = new ReadOnlySpan<byte>(buffer, position, count);
            position += count;
            return span;
        }

        public byte ReadByte() { return Take(1)[0]; }
        public bool ReadBoolean() { return ReadByte() == 1; }
        public short ReadInt16() { return BinaryPrimitives.ReadInt16LittleEndian(Take(2)); }
        public ushort ReadUInt16() { return BinaryPrimitives.ReadUInt16LittleEndian(Take(2)); }
        public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }
        public long ReadInt64() { return BinaryPrimitives.ReadInt64LittleEndian(Take(8)); }
        public float ReadSingle() { return BinaryPrimitives.ReadSingleLittleEndian(Take(4)); }
        public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

        /// <summary>A zero count gives an empty array.</summary>
        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            return Take(count).ToArray();
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
                return a0;
            byte a1 = ReadByte();
            if (a0 <= 248)
                return (uint)(240 + 256 * (a0 - 241) + a1);
            byte a2 = ReadByte();
            if (a0 == 249)
                return (uint)(2288 + 256 * a1 + a2);
            byte a3 = ReadByte();
            if (a0 == 250)
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
            byte a4 = ReadByte();
            if (a0 == 251)
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
            throw new IndexOutOfRangeException("ReadPackedUInt32: bad first byte " + a0);
        }
    }
}
