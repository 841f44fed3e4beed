// Stand-in for SourceCode.EnvironmentServices' settings client. The settings server it talks to is not here, so the
// settings are kept in this process, by category and name, as XML text; the connection is the host client's own.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.EnvironmentServices
{
    public class SettingClient : BaseAPI, IDisposable
    {
        private static readonly Dictionary<string, SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>>> Store =
            new Dictionary<string, SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>>>(StringComparer.OrdinalIgnoreCase);

        public bool OwnsConnection { get; set; }

        public void AddSetting<T>(string category, string name, string key, T value, XDocument metadata)
        {
            lock (Store)
            {
                SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>> items;
                if (!Store.TryGetValue(category, out items))
                    Store[category] = items = new SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, Tuple<string, XDocument>> values;
                if (!items.TryGetValue(name, out values))
                    items[name] = values = new Dictionary<string, Tuple<string, XDocument>>();
                values[key] = Tuple.Create(ToText(value), metadata);
            }
        }

        public Setting<T> GetSetting<T>(string category, string name)
        {
            lock (Store)
            {
                SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>> items;
                Dictionary<string, Tuple<string, XDocument>> values;
                if (!Store.TryGetValue(category, out items) || !items.TryGetValue(name, out values))
                    return null;
                return ToSetting<T>(name, values, true);
            }
        }

        public ListSetting<T> GetSetting<T>(string category, bool loadData)
        {
            var list = new ListSetting<T>();
            lock (Store)
            {
                SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>> items;
                if (Store.TryGetValue(category, out items))
                    foreach (var item in items)
                        list.Add(ToSetting<T>(item.Key, item.Value, loadData));
            }
            return list;
        }

        public void DeleteSetting(string category, string name)
        {
            lock (Store)
            {
                SortedDictionary<string, Dictionary<string, Tuple<string, XDocument>>> items;
                if (Store.TryGetValue(category, out items))
                    items.Remove(name);
            }
        }

        public void Dispose()
        {
            if (OwnsConnection && Connection != null)
                DeleteConnection();
        }

        private static Setting<T> ToSetting<T>(string name, Dictionary<string, Tuple<string, XDocument>> values, bool loadData)
        {
            var setting = new Setting<T>(name);
            foreach (var value in values)
                setting.Set(value.Key, loadData ? FromText<T>(value.Value.Item1) : default(T), value.Value.Item2);
            return setting;
        }

        private static string ToText(object value)
        {
            var xml = value as XmlNode;
            if (xml != null)
                return xml.OuterXml;
            return value == null ? null : value.ToString();
        }

        private static T FromText<T>(string text)
        {
            if (text == null)
                return default(T);
            if (typeof(T) == typeof(XDocument))
                return (T)(object)XDocument.Parse(text);
            if (typeof(T) == typeof(XmlDocument))
            {
                var doc = new XmlDocument();
                doc.LoadXml(text);
                return (T)(object)doc;
            }
            return (T)Convert.ChangeType(text, typeof(T));
        }
    }
}
