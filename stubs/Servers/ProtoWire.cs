// Stand-in helper for the chat-server stand-in: the protobuf wire format (varint / length-delimited fields), without a protobuf library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Servers
{
    internal class ProtoField
    {
        public int number;
        public int wireType;
        public ulong varint;
        public byte[] bytes;

        public string Text
        {
            get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); }
        }
    }

    internal class ProtoWriter
    {
        private readonly MemoryStream m_stream = new MemoryStream();

        public byte[] ToArray()
        {
            return m_stream.ToArray();
        }

        private void Varint(ulong value)
        {
            while (value >= 0x80)
            {
                m_stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            m_stream.WriteByte((byte)value);
        }

        private void Tag(int number, int wireType)
        {
            Varint((ulong)((number << 3) | wireType));
        }

        // proto3: default values are not written.
        public ProtoWriter Int(int number, long value)
        {
            if (value != 0)
            {
                Tag(number, 0);
                Varint((ulong)value);
            }
            return this;
        }

        public ProtoWriter Bytes(int number, byte[] value)
        {
            if (value != null && value.Length > 0)
                Field(number, value);
            return this;
        }

        public ProtoWriter String(int number, string value)
        {
            return Bytes(number, string.IsNullOrEmpty(value) ? null : Encoding.UTF8.GetBytes(value));
        }

        // Sub-messages and repeated elements are written even when empty.
        public ProtoWriter Field(int number, byte[] value)
        {
            Tag(number, 2);
            Varint((ulong)value.Length);
            m_stream.Write(value, 0, value.Length);
            return this;
        }

        public ProtoWriter Message(int number, ProtoWriter message)
        {
            return Field(number, message.ToArray());
        }

        public ProtoWriter PackedInts(int number, IEnumerable<int> values)
        {
            var packed = new ProtoWriter();
            foreach (int v in values)
                packed.Varint((ulong)v);
            byte[] data = packed.ToArray();
            return data.Length == 0 ? this : Field(number, data);
        }

        public ProtoWriter Raw(ProtoField field)
        {
            Tag(field.number, field.wireType);
            if (field.wireType == 2)
            {
                Varint((ulong)field.bytes.Length);
                m_stream.Write(field.bytes, 0, field.bytes.Length);
            }
            else if (field.wireType == 0)
            {
                Varint(field.varint);
            }
            else
            {
                m_stream.Write(field.bytes, 0, field.bytes.Length);
            }
            return this;
        }
    }

    internal static class ProtoReader
    {
        public static List<ProtoField> Parse(byte[] data)
        {
            var fields = new List<ProtoField>();
            int pos = 0;
            while (pos < data.Length)
            {
                ulong tag = Varint(data, ref pos);
                var field = new ProtoField { number = (int)(tag >> 3), wireType = (int)(tag & 7) };
                switch (field.wireType)
                {
                    case 0:
                        field.varint = Varint(data, ref pos);
                        break;
                    case 1:
                        field.bytes = Slice(data, ref pos, 8);
                        break;
                    case 2:
                        field.bytes = Slice(data, ref pos, (int)Varint(data, ref pos));
                        break;
                    case 5:
                        field.bytes = Slice(data, ref pos, 4);
                        break;
                    default:
                        throw new InvalidDataException("Unsupported protobuf wire type " + field.wireType);
                }
                fields.Add(field);
            }
            return fields;
        }

        private static ulong Varint(byte[] data, ref int pos)
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (pos >= data.Length)
                    throw new InvalidDataException("Truncated protobuf varint");
                byte b = data[pos++];
                result |= (ulong)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                    return result;
            }
            throw new InvalidDataException("Bad protobuf varint");
        }

        private static byte[] Slice(byte[] data, ref int pos, int length)
        {
            if (length < 0 || pos + length > data.Length)
                throw new InvalidDataException("Truncated protobuf field");
            var slice = new byte[length];
            Buffer.BlockCopy(data, pos, slice, 0, length);
            pos += length;
            return slice;
        }

        public static ProtoField Find(List<ProtoField> fields, int number)
        {
            return fields.LastOrDefault(f => f.number == number);
        }

        public static string String(List<ProtoField> fields, int number)
        {
            ProtoField f = Find(fields, number);
            return f == null ? "" : f.Text;
        }

        public static byte[] Bytes(List<ProtoField> fields, int number)
        {
            ProtoField f = Find(fields, number);
            return f == null || f.bytes == null ? new byte[0] : f.bytes;
        }

        public static long Int(List<ProtoField> fields, int number)
        {
            ProtoField f = Find(fields, number);
            return f == null ? 0 : (long)f.varint;
        }
    }
}
