using System;
using System.Collections.Generic;
using System.Reflection;
using DB.XML;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace DB
{
    // How the data files bind to records: public instance fields only (no properties, so math structs
    // do not recurse), enums by name, colours as "#RRGGBB[AA]" (or {r,g,b,a}).
    internal static class DBJson
    {
        public static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new PublicFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Error,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = { new HexColorConverter() }
        });

        private class PublicFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                foreach (FieldInfo field in objectType.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        members.Add(field);
                    }
                }
                return members;
            }
        }

        private class HexColorConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Color) || objectType == typeof(Color?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Null:
                        return objectType == typeof(Color?) ? (object)null : default(Color);
                    case JsonToken.String:
                        Color32? parsed = XmlTools.ParseColor((string)reader.Value);
                        if (!parsed.HasValue)
                        {
                            throw new JsonSerializationException("Bad colour: " + reader.Value);
                        }
                        return (Color)parsed.Value;
                    default:
                        var c = new Color(0f, 0f, 0f, 1f);
                        var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
                        c.r = (float?)obj["r"] ?? 0f;
                        c.g = (float?)obj["g"] ?? 0f;
                        c.b = (float?)obj["b"] ?? 0f;
                        c.a = (float?)obj["a"] ?? 1f;
                        return c;
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }
                writer.WriteValue(XmlTools.ColorToString((Color)value));
            }
        }
    }
}
