// Replacement for the System.Json library (JsonValue, JsonObject, JsonArray, JsonPrimitive),
// which the registry does not serve. It hands the work on to System.Text.Json; ToString()
// gives JSON text, with strings quoted and escaped.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Nodes = System.Text.Json.Nodes;

namespace System.Json
{
    public class JsonValue
    {
        static readonly JsonSerializerOptions TextOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal readonly Nodes.JsonNode node;

        internal JsonValue(Nodes.JsonNode node)
        {
            this.node = node;
        }

        public static JsonValue Load(Stream stream)
        {
            return Wrap(Nodes.JsonNode.Parse(stream));
        }

        public static JsonValue Parse(string jsonString)
        {
            return Wrap(Nodes.JsonNode.Parse(jsonString));
        }

        static JsonValue Wrap(Nodes.JsonNode node)
        {
            if (node is Nodes.JsonObject)
                return new JsonObject(node);
            if (node is Nodes.JsonArray)
                return new JsonArray(node);
            return new JsonPrimitive(node);
        }

        /// <summary>Members of an object, items of an array.</summary>
        public int Count
        {
            get
            {
                if (node is Nodes.JsonObject o)
                    return o.Count;
                if (node is Nodes.JsonArray a)
                    return a.Count;
                throw new InvalidOperationException("A JSON primitive has no count.");
            }
        }

        public bool ContainsKey(string key)
        {
            return AsObject().ContainsKey(key);
        }

        public JsonValue this[string key]
        {
            get
            {
                Nodes.JsonNode child;
                if (!AsObject().TryGetPropertyValue(key, out child))
                    throw new KeyNotFoundException("The JSON object has no member " + key + ".");
                return Wrap(child);
            }
        }

        public JsonValue this[int index]
        {
            get
            {
                if (node is Nodes.JsonArray a)
                    return Wrap(a[index]);
                throw new InvalidOperationException("The JSON value is not an array.");
            }
        }

        Nodes.JsonObject AsObject()
        {
            if (node is Nodes.JsonObject o)
                return o;
            throw new InvalidOperationException("The JSON value is not an object.");
        }

        public override string ToString()
        {
            return node == null ? "null" : node.ToJsonString(TextOptions);
        }

        /// <summary>
        /// This stub converts only string and int implicitly and has no conversions back out.
        /// System.Json's JsonValue also converts implicitly from other primitives such as bool,
        /// long and double, and explicitly back to them.
        /// </summary>
        public static implicit operator JsonValue(string value)
        {
            return new JsonPrimitive(Nodes.JsonValue.Create(value));
        }

        public static implicit operator JsonValue(int value)
        {
            return new JsonPrimitive(Nodes.JsonValue.Create(value));
        }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        public JsonObject() : base(new Nodes.JsonObject())
        {
        }

        internal JsonObject(Nodes.JsonNode node) : base(node)
        {
        }

        public void Add(string key, JsonValue value)
        {
            Nodes.JsonNode child = value == null ? null : value.node;
            if (child != null && child.Parent != null)
                child = child.DeepClone();
            ((Nodes.JsonObject)node).Add(key, child);
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            foreach (var member in (Nodes.JsonObject)node)
                yield return new KeyValuePair<string, JsonValue>(member.Key, this[member.Key]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Here JsonArray has only the inherited index getter. System.Json's JsonArray is a list of
    /// JsonValue that can be enumerated and added to.
    /// </summary>
    public class JsonArray : JsonValue
    {
        internal JsonArray(Nodes.JsonNode node) : base(node)
        {
        }
    }

    public class JsonPrimitive : JsonValue
    {
        internal JsonPrimitive(Nodes.JsonNode node) : base(node)
        {
        }
    }
}
