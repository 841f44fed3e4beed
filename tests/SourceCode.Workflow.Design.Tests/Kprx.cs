using System.IO;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Tests
{
    /// <summary>
    /// Writes a design object the way Process.Save writes the .kprx file and reads it back the
    /// way Process.Load does.
    /// </summary>
    internal static class Kprx
    {
        public static string Save(PersistableObject item)
        {
            var writer = new StringWriter();
            using (var info = new SerializationInfoProvider())
                info.Save(item, writer, false);
            return writer.ToString();
        }

        public static T Load<T>(string xml) where T : PersistableObject
        {
            using (var info = new SerializationInfoProvider())
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return (T)info.Load(reader);
        }
    }
}
