// Stand-in for Anti-Cheat Toolkit (CodeStage): writes the obscured types as their plain JSON values.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal class ObscuredJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ObscuredInt) || objectType == typeof(ObscuredFloat) || objectType == typeof(ObscuredBool);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case ObscuredInt i:
                    writer.WriteValue((int)i);
                    break;
                case ObscuredFloat f:
                    writer.WriteValue((float)f);
                    break;
                case ObscuredBool b:
                    writer.WriteValue((bool)b);
                    break;
                default:
                    writer.WriteNull();
                    break;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.Null)
            {
                return type == objectType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(ObscuredInt))
            {
                return new ObscuredInt(Convert.ToInt32(reader.Value));
            }
            if (type == typeof(ObscuredFloat))
            {
                return new ObscuredFloat(Convert.ToSingle(reader.Value));
            }
            return new ObscuredBool(Convert.ToBoolean(reader.Value));
        }
    }
}
