// Stand-in for SimpleJSON: the JSON tree (JSONNode/JSONObject/JSONArray), a view over a Newtonsoft JToken.
using System;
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

        public override string ToString()
        {
            return m_token.ToString(Formatting.None);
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
        internal JSONArray(JArray arr) : base(arr)
        {
        }
    }
}
