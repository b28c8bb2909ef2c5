// Stand-in for SmartFox 2X client API: binary and JSON forms of SFSObject/SFSArray, typed value access.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    internal static class SFSCodec
    {
        // Missing entry -> default; a number stored under another numeric type is converted (the wire keeps the type).
        public static T As<T>(SFSDataWrapper w)
        {
            if (w == null || w.Data == null)
                return default(T);
            if (w.Data is T)
                return (T)w.Data;
            if (w.Data is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)Convert.ChangeType(w.Data, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            throw new InvalidCastException("SFS value of type " + (SFSDataType)w.Type + " is not " + typeof(T).Name);
        }

        public static byte[] Encode(ISFSObject obj)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms, Encoding.UTF8))
            {
                WriteObject(bw, obj);
                bw.Flush();
                return ms.ToArray();
            }
        }

        public static SFSObject DecodeObject(byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                return ReadObject(br);
            }
        }

        private static void WriteObject(BinaryWriter bw, ISFSObject obj)
        {
            string[] keys = obj.GetKeys();
            bw.Write(keys.Length);
            foreach (string key in keys)
            {
                bw.Write(key);
                WriteValue(bw, obj.GetData(key));
            }
        }

        private static void WriteArray(BinaryWriter bw, ISFSArray arr)
        {
            bw.Write(arr.Size());
            for (int i = 0; i < arr.Size(); i++)
                WriteValue(bw, arr.GetWrappedElementAt(i));
        }

        private static SFSObject ReadObject(BinaryReader br)
        {
            var obj = new SFSObject();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = br.ReadString();
                obj.Put(key, ReadValue(br));
            }
            return obj;
        }

        private static SFSArray ReadArray(BinaryReader br)
        {
            var arr = new SFSArray();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
                arr.Add(ReadValue(br));
            return arr;
        }

        private static void WriteValue(BinaryWriter bw, SFSDataWrapper w)
        {
            var type = (SFSDataType)w.Type;
            if (w.Data == null)
                type = SFSDataType.NULL;
            bw.Write((byte)type);
            object d = w.Data;
            switch (type)
            {
                case SFSDataType.NULL: break;
                case SFSDataType.BOOL: bw.Write(Convert.ToBoolean(d)); break;
                case SFSDataType.BYTE: bw.Write(Convert.ToByte(d)); break;
                case SFSDataType.SHORT: bw.Write(Convert.ToInt16(d)); break;
                case SFSDataType.INT: bw.Write(Convert.ToInt32(d)); break;
                case SFSDataType.LONG: bw.Write(Convert.ToInt64(d)); break;
                case SFSDataType.FLOAT: bw.Write(Convert.ToSingle(d)); break;
                case SFSDataType.DOUBLE: bw.Write(Convert.ToDouble(d)); break;
                case SFSDataType.UTF_STRING:
                case SFSDataType.TEXT: bw.Write((string)d); break;
                case SFSDataType.BYTE_ARRAY:
                    byte[] bytes = ((ByteArray)d).Bytes;
                    bw.Write(bytes.Length);
                    bw.Write(bytes);
                    break;
                case SFSDataType.BOOL_ARRAY: WriteList(bw, (bool[])d, bw.Write); break;
                case SFSDataType.SHORT_ARRAY: WriteList(bw, (short[])d, bw.Write); break;
                case SFSDataType.INT_ARRAY: WriteList(bw, (int[])d, bw.Write); break;
                case SFSDataType.LONG_ARRAY: WriteList(bw, (long[])d, bw.Write); break;
                case SFSDataType.FLOAT_ARRAY: WriteList(bw, (float[])d, bw.Write); break;
                case SFSDataType.DOUBLE_ARRAY: WriteList(bw, (double[])d, bw.Write); break;
                case SFSDataType.UTF_STRING_ARRAY: WriteList(bw, (string[])d, bw.Write); break;
                case SFSDataType.SFS_ARRAY: WriteArray(bw, (ISFSArray)d); break;
                case SFSDataType.SFS_OBJECT: WriteObject(bw, (ISFSObject)d); break;
                default: throw new NotSupportedException("SFS type " + type);
            }
        }

        private static void WriteList<T>(BinaryWriter bw, T[] items, Action<T> write)
        {
            bw.Write(items.Length);
            foreach (T item in items)
                write(item);
        }

        private static T[] ReadList<T>(BinaryReader br, Func<T> read)
        {
            var items = new T[br.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
                items[i] = read();
            return items;
        }

        private static SFSDataWrapper ReadValue(BinaryReader br)
        {
            var type = (SFSDataType)br.ReadByte();
            object d;
            switch (type)
            {
                case SFSDataType.NULL: d = null; break;
                case SFSDataType.BOOL: d = br.ReadBoolean(); break;
                case SFSDataType.BYTE: d = br.ReadByte(); break;
                case SFSDataType.SHORT: d = br.ReadInt16(); break;
                case SFSDataType.INT: d = br.ReadInt32(); break;
                case SFSDataType.LONG: d = br.ReadInt64(); break;
                case SFSDataType.FLOAT: d = br.ReadSingle(); break;
                case SFSDataType.DOUBLE: d = br.ReadDouble(); break;
                case SFSDataType.UTF_STRING:
                case SFSDataType.TEXT: d = br.ReadString(); break;
                case SFSDataType.BYTE_ARRAY: d = new ByteArray(br.ReadBytes(br.ReadInt32())); break;
                case SFSDataType.BOOL_ARRAY: d = ReadList(br, br.ReadBoolean); break;
                case SFSDataType.SHORT_ARRAY: d = ReadList(br, br.ReadInt16); break;
                case SFSDataType.INT_ARRAY: d = ReadList(br, br.ReadInt32); break;
                case SFSDataType.LONG_ARRAY: d = ReadList(br, br.ReadInt64); break;
                case SFSDataType.FLOAT_ARRAY: d = ReadList(br, br.ReadSingle); break;
                case SFSDataType.DOUBLE_ARRAY: d = ReadList(br, br.ReadDouble); break;
                case SFSDataType.UTF_STRING_ARRAY: d = ReadList(br, br.ReadString); break;
                case SFSDataType.SFS_ARRAY: d = ReadArray(br); break;
                case SFSDataType.SFS_OBJECT: d = ReadObject(br); break;
                default: throw new InvalidDataException("SFS type " + type);
            }
            return new SFSDataWrapper(type, d);
        }

        public static string ToJson(object container)
        {
            return JsonConvert.SerializeObject(ToPlain(container));
        }

        private static object ToPlain(object value)
        {
            var obj = value as ISFSObject;
            if (obj != null)
            {
                var dict = new Dictionary<string, object>();
                foreach (string key in obj.GetKeys())
                    dict[key] = ToPlain(obj.GetData(key).Data);
                return dict;
            }
            var arr = value as ISFSArray;
            if (arr != null)
            {
                var list = new List<object>();
                for (int i = 0; i < arr.Size(); i++)
                    list.Add(ToPlain(arr.GetWrappedElementAt(i).Data));
                return list;
            }
            var bytes = value as ByteArray;
            if (bytes != null)
                return Convert.ToBase64String(bytes.Bytes);
            return value;
        }
    }
}
