// Stand-in for SimpleJSON (the game's object-binding variant): which members bind, as Newtonsoft contracts.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SimpleJSON
{
    // Binds instance fields, public and private, of the type and its bases; an auto-property's backing
    // field takes the property's name. Left out: [JsonIgnore]/[NonSerialized] fields, readonly fields,
    // delegates (events, callbacks), fields whose type is marked [JsonIgnore], and Unity object references.
    // Properties bind only with [JsonSerialize].
    internal class FieldContractResolver : DefaultContractResolver
    {
        public static readonly FieldContractResolver instance = new FieldContractResolver();

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (IsBound(field) && names.Add(MemberName(field)))
                    {
                        members.Add(field);
                    }
                }
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    if (property.IsDefined(typeof(JsonSerializeAttribute), true) && property.GetIndexParameters().Length == 0
                        && names.Add(property.Name))
                    {
                        members.Add(property);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = MemberName(member);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            return property;
        }

        private static bool IsBound(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            if (field.IsDefined(typeof(JsonIgnoreAttribute), true))
            {
                return false;
            }
            if (field.Name.EndsWith(">k__BackingField", StringComparison.Ordinal))
            {
                PropertyInfo owner = field.DeclaringType.GetProperty(MemberName(field),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (owner != null && owner.IsDefined(typeof(JsonIgnoreAttribute), true))
                {
                    return false;
                }
            }
            return IsDataType(field.FieldType);
        }

        private static bool IsDataType(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type == typeof(IntPtr))
            {
                return false;
            }
            if (type.IsDefined(typeof(JsonIgnoreAttribute), true))
            {
                return false;
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Object")
                {
                    return false;
                }
            }
            return true;
        }

        private static string MemberName(MemberInfo member)
        {
            string name = member.Name;
            if (name.StartsWith("<", StringComparison.Ordinal) && name.EndsWith(">k__BackingField", StringComparison.Ordinal))
            {
                return name.Substring(1, name.IndexOf('>') - 1);
            }
            return name;
        }
    }
}
