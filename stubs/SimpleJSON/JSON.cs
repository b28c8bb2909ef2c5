// Stand-in for SimpleJSON (the game's object-binding variant): JSON.Parse / JSON.Serialize, handed on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = FieldContractResolver.instance,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.None
        };

        private static readonly JsonSerializer s_serializer = JsonSerializer.Create(s_settings);

        // Fills the fields of `target` from the text. With skipErrors a member that does not fit keeps its value;
        // malformed text always throws (the target is then left untouched).
        public static void Parse(string aJSON, object target, bool skipErrors)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            JToken token = ParseToken(aJSON);
            JsonSerializer serializer = s_serializer;
            if (skipErrors)
            {
                serializer = JsonSerializer.Create(s_settings);
                serializer.Error += (sender, args) => args.ErrorContext.Handled = true;
            }
            using (JsonReader reader = token.CreateReader())
            {
                serializer.Populate(reader, target);
            }
        }

        public static T Parse<T>(string aJSON)
        {
            JToken token = ParseToken(aJSON);
            return token.ToObject<T>(s_serializer);
        }

        // Fills `into` (a class instance) when given, else builds a new T.
        public static T Parse<T>(string aJSON, T into)
        {
            if (into == null || typeof(T).IsValueType)
            {
                return Parse<T>(aJSON);
            }
            Parse(aJSON, into, false);
            return into;
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, s_settings);
        }

        private static JToken ParseToken(string aJSON)
        {
            if (aJSON == null)
            {
                throw new ArgumentNullException(nameof(aJSON));
            }
            using (var reader = new JsonTextReader(new System.IO.StringReader(aJSON)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                JToken token = JToken.ReadFrom(reader);
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Additional text after the JSON value.");
                    }
                }
                return token;
            }
        }
    }
}
