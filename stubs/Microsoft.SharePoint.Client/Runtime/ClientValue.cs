// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A value sent and answered whole: its public properties are its fields.</summary>
    public class ClientValue
    {
        /// <summary>
        /// In this stub, TypeId defaults to "SP." plus the class name, whereas SharePoint's client
        /// library gives each value type a fixed GUID type id of its own.
        /// </summary>
        public virtual string TypeId => "SP." + GetType().Name;

        internal virtual void FromJson(JToken json)
        {
            var values = json as JObject;
            if (values == null)
                return;
            foreach (var property in values.Properties())
            {
                var member = GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (member != null && member.CanWrite)
                    member.SetValue(this, ClientJson.Convert(property.Value, member.PropertyType));
            }
        }

        internal JToken ToJson()
        {
            var json = new JObject { ["_ObjectType_"] = TypeId };
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name != "TypeId" && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(this);
                json[property.Name] = value == null ? JValue.CreateNull() : value is ClientValue ? ((ClientValue)value).ToJson() : value is System.IO.Stream ? ToBase64((System.IO.Stream)value) : JToken.FromObject(value);
            }
            return json;
        }

        // A stream goes as its bytes, in base64 like any byte array.
        private static JToken ToBase64(System.IO.Stream stream)
        {
            using (var bytes = new System.IO.MemoryStream())
            {
                stream.CopyTo(bytes);
                return System.Convert.ToBase64String(bytes.ToArray());
            }
        }
    }
}
