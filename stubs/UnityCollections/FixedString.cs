// Stand-in for Unity.Collections FixedString64Bytes/FixedString128Bytes: unmanaged strings holding their UTF-8 bytes inline (a longer string is cut at a character boundary).
using System;
using System.Text;

namespace Unity.Collections
{
    internal static unsafe class FixedStringBytes
    {
        public static ushort Write(string source, byte* destination, int capacity)
        {
            byte[] encoded = Encoding.UTF8.GetBytes(source ?? "");
            int length = Math.Min(encoded.Length, capacity);
            while (length > 0 && length < encoded.Length && (encoded[length] & 0xC0) == 0x80) length--;
            for (int i = 0; i < length; i++) destination[i] = encoded[i];
            return (ushort)length;
        }

        public static string Read(byte* source, int length) => Encoding.UTF8.GetString(source, length);

        public static bool Equal(byte* a, byte* b, int length) => new ReadOnlySpan<byte>(a, length).SequenceEqual(new ReadOnlySpan<byte>(b, length));

        public static int Hash(byte* source, int length)
        {
            var hash = new HashCode();
            hash.AddBytes(new ReadOnlySpan<byte>(source, length));
            return hash.ToHashCode();
        }
    }

    public unsafe struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        public const int UTF8MaxLengthInBytes = 61;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[62];

        /// <summary>
        /// A string longer than 61 UTF-8 bytes is silently cut here. With Unity's collection checks
        /// on, the package's constructor throws an ArgumentException instead.
        /// </summary>
        public FixedString64Bytes(string source)
        {
            this = default;
            fixed (byte* p = bytes) utf8LengthInBytes = FixedStringBytes.Write(source, p, UTF8MaxLengthInBytes);
        }

        public static implicit operator FixedString64Bytes(string b) => new FixedString64Bytes(b);

        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);

        public bool Equals(FixedString64Bytes other)
        {
            if (utf8LengthInBytes != other.utf8LengthInBytes) return false;
            fixed (byte* p = bytes) return FixedStringBytes.Equal(p, other.bytes, utf8LengthInBytes);
        }

        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);

        public override int GetHashCode()
        {
            fixed (byte* p = bytes) return FixedStringBytes.Hash(p, utf8LengthInBytes);
        }

        public override string ToString()
        {
            fixed (byte* p = bytes) return FixedStringBytes.Read(p, utf8LengthInBytes);
        }
    }

    public unsafe struct FixedString128Bytes : IEquatable<FixedString128Bytes>
    {
        public const int UTF8MaxLengthInBytes = 125;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[126];

        public FixedString128Bytes(string source)
        {
            this = default;
            fixed (byte* p = bytes) utf8LengthInBytes = FixedStringBytes.Write(source, p, UTF8MaxLengthInBytes);
        }

        public static implicit operator FixedString128Bytes(string b) => new FixedString128Bytes(b);

        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);

        public bool Equals(FixedString128Bytes other)
        {
            if (utf8LengthInBytes != other.utf8LengthInBytes) return false;
            fixed (byte* p = bytes) return FixedStringBytes.Equal(p, other.bytes, utf8LengthInBytes);
        }

        public override bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);

        public override int GetHashCode()
        {
            fixed (byte* p = bytes) return FixedStringBytes.Hash(p, utf8LengthInBytes);
        }

        public override string ToString()
        {
            fixed (byte* p = bytes) return FixedStringBytes.Read(p, utf8LengthInBytes);
        }
    }
}
