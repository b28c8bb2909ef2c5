// Stand-in for Anti-Cheat Toolkit (CodeStage): ObscuredFloat, a float that holds its value in plain form.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>
    {
        private float m_value;

        public ObscuredFloat(float value)
        {
            m_value = value;
        }

        // Get/Set/Add change the field they are called on (the game calls them on fields, not copies).
        public float Get()
        {
            return m_value;
        }

        public void Set(float value)
        {
            m_value = value;
        }

        public void Add(float value)
        {
            m_value += value;
        }

        public static implicit operator float(ObscuredFloat value)
        {
            return value.m_value;
        }

        public bool Equals(ObscuredFloat other)
        {
            return m_value.Equals(other.m_value);
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredFloat other && Equals(other);
        }

        public int CompareTo(ObscuredFloat other)
        {
            return m_value.CompareTo(other.m_value);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
