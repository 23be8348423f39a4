// Stands in for SimpleJSON (JSON.Parse and JSONNode), handing on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON))
                return new JSONNode(document.RootElement.Clone());
        }
    }

    public class JSONNode
    {
        readonly JsonElement element;

        internal JSONNode(JsonElement element)
        {
            this.element = element;
        }

        /// <summary>The member with that name, or null when there is none (or this is no object).</summary>
        public JSONNode this[string aKey]
        {
            get
            {
                JsonElement child;
                return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out child)
                    ? new JSONNode(child) : null;
            }
        }

        /// <summary>A string's text, JSON null as null, any other value as its JSON text.</summary>
        public static implicit operator string(JSONNode d)
        {
            if (d is null || d.element.ValueKind == JsonValueKind.Null)
                return null;
            return d.element.ValueKind == JsonValueKind.String ? d.element.GetString() : d.element.GetRawText();
        }
    }
}
