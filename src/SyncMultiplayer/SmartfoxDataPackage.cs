/*
 * Builds and reads SmartFox data objects tagged with a packet type byte. Typed Add methods write
 * into the SFS object, the Get methods decode Unity vectors and quaternions from byte arrays at
 * offset 0, and the packet id is written only when ToDataPackage is called.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyncMultiplayer
{
    public class SmartfoxDataPackage
    {
        /// <summary>
        /// Key for the packet type byte; it is read back by the ISFSObject constructor.
        /// </summary>
        private const string PACKET_ID_KEY = "0";
        private ISFSObject m_data;

        public PacketId PacketIdValue { get; private set; }
        public ISFSObject Data { get { return m_data; } }

        public SmartfoxDataPackage(PacketId packetId)
        {
            PacketIdValue = packetId;
            m_data = new SFSObject();
        }

        public SmartfoxDataPackage(ISFSObject data)
        {
            m_data = data;
            // Reads the type byte from received data; the data must contain this key.
            PacketIdValue = (PacketId)m_data.GetByte(PACKET_ID_KEY);
        }

        /// <summary>
        /// Writes the type byte again on each call, so a changed PacketIdValue is picked up and the
        /// same object is returned.
        /// </summary>
        public virtual ISFSObject ToDataPackage()
        {
            m_data.PutByte(PACKET_ID_KEY, (byte)PacketIdValue);
            return m_data;
        }

        public void Add(string key, byte value)
        {
            m_data.PutByte(key, value);
        }

        public Vector3 GetVector3(string key)
        {
            return CustomTypes.DeserializeVector3(m_data.GetByteArray(key).Bytes, 0);
        }

        public Quaternion GetQuaternion(string key)
        {
            return CustomTypes.DeserializeQuaternion(m_data.GetByteArray(key).Bytes, 0);
        }

        public void Add(string key, byte[] value)
        {
            m_data.PutByteArray(key, new ByteArray(value));
        }

        public void Add(string key, int value)
        {
            m_data.PutInt(key, value);
        }

        public void Add(string key, string value)
        {
            m_data.PutText(key, value);
        }

        public void Add(string key, ulong value)
        {
            // The value is cast to a signed long, so values above long.MaxValue come out negative,
            // e.g. ulong.MaxValue is stored as -1.
            m_data.PutLong(key, (long)value);
        }

        public void Add(string key, float value)
        {
            m_data.PutFloat(key, value);
        }

        public void Add(string key, bool value)
        {
            m_data.PutBool(key, value);
        }

        public void AddLongArray(string key, List<ulong> positions)
        {
            // Each ulong is cast to long in order, with the same sign wrap as the ulong Add
            // overload.
            m_data.PutLongArray(key, positions.Map(val => (long)val).ToArray());
        }

        public void AddSFSArray(string key, Sfs2X.Entities.Data.SFSArray array)
        {
            m_data.PutSFSArray(key, array);
        }
    }
}
