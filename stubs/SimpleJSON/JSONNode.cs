// Stand-in for SimpleJSON: the JSON tree (JSONNode/JSONObject/JSONArray), a view over a Newtonsoft JToken.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        protected readonly JToken m_token;

        protected JSONNode(JToken token)
        {
            m_token = token ?? JValue.CreateNull();
        }

        internal JToken token
        {
            get { return m_token; }
        }

        internal static JSONNode Wrap(JToken token)
        {
            switch (token)
            {
                case null:
                    return null;
                case JObject obj:
                    return new JSONObject(obj);
                case JArray arr:
                    return new JSONArray(arr);
                default:
                    return new JSONNode(token);
            }
        }

        private static JToken Unwrap(JSONNode node)
        {
            if (node == null)
            {
                return JValue.CreateNull();
            }
            // A node already placed in another tree is copied (JToken has one parent).
            return node.m_token.Parent != null ? node.m_token.DeepClone() : node.m_token;
        }

        public virtual JSONNode this[string key]
        {
            get
            {
                return m_token is JObject obj ? Wrap(obj[key]) : null;
            }
            set
            {
                if (!(m_token is JObject obj))
                {
                    throw new InvalidOperationException("JSON node is not an object");
                }
                obj[key] = Unwrap(value);
            }
        }

        public virtual JSONNode this[int index]
        {
            get
            {
                return m_token is JArray arr && index >= 0 && index < arr.Count ? Wrap(arr[index]) : null;
            }
            set
            {
                if (!(m_token is JArray arr))
                {
                    throw new InvalidOperationException("JSON node is not an array");
                }
                if (index < 0 || index >= arr.Count)
                {
                    arr.Add(Unwrap(value));
                }
                else
                {
                    arr[index] = Unwrap(value);
                }
            }
        }

        public int Count
        {
            get
            {
                switch (m_token)
                {
                    case JObject obj:
                        return obj.Count;
                    case JArray arr:
                        return arr.Count;
                    default:
                        return 0;
                }
            }
        }

        public bool IsObject
        {
            get { return m_token.Type == JTokenType.Object; }
        }

        public bool IsArray
        {
            get { return m_token.Type == JTokenType.Array; }
        }

        public bool IsNull
        {
            get { return m_token.Type == JTokenType.Null; }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                if (m_token is JObject obj)
                {
                    foreach (KeyValuePair<string, JToken> pair in obj)
                    {
                        yield return pair.Key;
                    }
                }
            }
        }

        public IEnumerable<JSONNode> Children
        {
            get
            {
                if (m_token is JContainer container)
                {
                    foreach (JToken child in container.Children())
                    {
                        yield return Wrap(child is JProperty property ? property.Value : child);
                    }
                }
            }
        }

        public bool HasKey(string key)
        {
            return m_token is JObject obj && obj.ContainsKey(key);
        }

        public void Add(string key, JSONNode item)
        {
            this[key] = item;
        }

        public void Add(JSONNode item)
        {
            if (!(m_token is JArray arr))
            {
                throw new InvalidOperationException("JSON node is not an array");
            }
            arr.Add(Unwrap(item));
        }

        public JSONNode Remove(string key)
        {
            if (m_token is JObject obj && obj.TryGetValue(key, out JToken old))
            {
                obj.Remove(key);
                return Wrap(old);
            }
            return null;
        }

        public string Value
        {
            get
            {
                switch (m_token.Type)
                {
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return "";
                    case JTokenType.Object:
                    case JTokenType.Array:
                        return m_token.ToString(Formatting.None);
                    default:
                        return Convert.ToString(((JValue)m_token).Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
        }

        public long AsLong
        {
            get
            {
                return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : (long)AsDouble;
            }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public double AsDouble
        {
            get
            {
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;
            }
        }

        public bool AsBool
        {
            get
            {
                if (m_token.Type == JTokenType.Boolean)
                {
                    return (bool)m_token;
                }
                return bool.TryParse(Value, out bool v) ? v : AsDouble != 0.0;
            }
        }

        public JSONObject AsObject
        {
            get { return this as JSONObject; }
        }

        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        // Binds this subtree onto a new T, with the same member rules as JSON.Parse<T>.
        public T ToObject<T>()
        {
            return JSON.Parse<T>(ToString());
        }

        public override string ToString()
        {
            return m_token.ToString(Formatting.None);
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(long value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(double value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }
    }

    public class JSONObject : JSONNode
    {
        public JSONObject() : base(new JObject())
        {
        }

        internal JSONObject(JObject obj) : base(obj)
        {
        }
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() : base(new JArray())
        {
        }

        internal JSONArray(JArray arr) : base(arr)
        {
        }
    }
}
