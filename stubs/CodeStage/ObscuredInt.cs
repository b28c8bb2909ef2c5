// Stand-in for Anti-Cheat Toolkit (CodeStage): ObscuredInt, an int that holds its value in plain form.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
    {
        private int m_value;

        public ObscuredInt(int value)
        {
            m_value = value;
        }

        // The real toolkit re-encrypts with a new key; here the value is kept as it is.
        public void ApplyNewCryptoKey()
        {
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.m_value;
        }

        public bool Equals(ObscuredInt other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt other && Equals(other);
        }

        public int CompareTo(ObscuredInt other)
        {
            return m_value.CompareTo(other.m_value);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }
}
