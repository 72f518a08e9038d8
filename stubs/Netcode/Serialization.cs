// Stand-in for Netcode's serialization (INetworkSerializable, BufferSerializer, FastBufferWriter/Reader): values really go through a shared byte buffer.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter _implementation;

        internal BufferSerializer(TReaderWriter implementation)
        {
            _implementation = implementation;
        }

        public bool IsReader => _implementation.IsReader;
        public FastBufferReader GetFastBufferReader() => _implementation.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => _implementation.GetFastBufferWriter();
    }

    public struct BufferSerializerReader : IReaderWriter
    {
        private FastBufferReader _reader;

        public BufferSerializerReader(FastBufferReader reader)
        {
            _reader = reader;
        }

        public bool IsReader => true;
        public FastBufferReader GetFastBufferReader() => _reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("Cannot retrieve a FastBufferWriter from a serializer where IsReader = true");
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
        private FastBufferWriter _writer;

        public BufferSerializerWriter(FastBufferWriter writer)
        {
            _writer = writer;
        }

        public bool IsReader => false;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("Cannot retrieve a FastBufferReader from a serializer where IsReader = false");
        public FastBufferWriter GetFastBufferWriter() => _writer;
    }

    /// <summary>Shared state behind the buffer structs, so copies of a reader or writer move the same position.</summary>
    internal sealed class BufferHandle
    {
        public byte[] Data;
        public int Length;
        public int Position;
    }

    public struct FastBufferWriter : IDisposable
    {
        public struct ForPrimitives { }
        public struct ForNetworkSerializable { }
        public struct ForFixedStrings { }

        private readonly BufferHandle _handle;

        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            // Ignores allocator and maxSize, starts at least 16 bytes long and grows without limit
            // in Reserve, unlike Netcode, whose writer with the default maxSize keeps its given
            // size and whose WriteValueSafe throws OverflowException once it is full.
            _handle = new BufferHandle { Data = new byte[Math.Max(size, 16)] };
        }

        public byte[] ToArray() => _handle.Data.AsSpan(0, _handle.Length).ToArray();

        /// <summary>
        /// Frees nothing, as the buffer is a managed array; Netcode's writer releases its native
        /// buffer here, and using it afterwards is an error there.
        /// </summary>
        public void Dispose()
        {
        }

        private Span<byte> Reserve(int count)
        {
            if (_handle.Position + count > _handle.Data.Length)
            {
                Array.Resize(ref _handle.Data, Math.Max(_handle.Data.Length * 2, _handle.Position + count));
            }

            var span = _handle.Data.AsSpan(_handle.Position, count);
            _handle.Position += count;
            _handle.Length = Math.Max(_handle.Length, _handle.Position);
            return span;
        }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            MemoryMarshal.Write(Reserve(Unsafe.SizeOf<T>()), in value);
        }

        public void WriteValueSafe<T>(in T value, ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            var copy = value;
            copy.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
        }

        public void WriteValueSafe(in FixedString64Bytes value, ForFixedStrings unused = default) => WriteUtf8(value.ToString());

        public void WriteValueSafe(in FixedString128Bytes value, ForFixedStrings unused = default) => WriteUtf8(value.ToString());

        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            s ??= string.Empty;
            WriteValueSafe((uint)s.Length);
            foreach (var c in s)
            {
                if (oneByteChars)
                {
                    WriteValueSafe((byte)c);
                }
                else
                {
                    WriteValueSafe(c);
                }
            }
        }

        private void WriteUtf8(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            WriteValueSafe(bytes.Length);
            bytes.CopyTo(Reserve(bytes.Length));
        }
    }

    public struct FastBufferReader : IDisposable
    {
        private readonly BufferHandle _handle;

        public FastBufferReader(FastBufferWriter writer, Allocator allocator)
        {
            var data = writer.ToArray();
            _handle = new BufferHandle { Data = data, Length = data.Length };
        }

        /// <summary>
        /// Frees nothing, unlike Netcode's reader, which releases its native copy of the data here.
        /// </summary>
        public void Dispose()
        {
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (_handle.Position + count > _handle.Length)
            {
                throw new OverflowException("Reading past the end of the buffer");
            }

            var span = new ReadOnlySpan<byte>(_handle.Data, _handle.Position, count);
            _handle.Position += count;
            return span;
        }

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            value = MemoryMarshal.Read<T>(Take(Unsafe.SizeOf<T>()));
        }

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }

        public void ReadValueSafe(out FixedString64Bytes value, FastBufferWriter.ForFixedStrings unused = default) => value = ReadUtf8();

        public void ReadValueSafe(out FixedString128Bytes value, FastBufferWriter.ForFixedStrings unused = default) => value = ReadUtf8();

        public void ReadValueSafe(out string s, bool oneByteChars = false)
        {
            ReadValueSafe(out uint length);
            var chars = new char[length];
            for (var i = 0; i < length; i++)
            {
                if (oneByteChars)
                {
                    ReadValueSafe(out byte b);
                    chars[i] = (char)b;
                }
                else
                {
                    ReadValueSafe(out chars[i]);
                }
            }

            s = new string(chars);
        }

        private string ReadUtf8()
        {
            ReadValueSafe(out int length);
            if (length < 0)
            {
                throw new OverflowException("Reading past the end of the buffer");
            }

            return Encoding.UTF8.GetString(Take(length));
        }
    }
}
