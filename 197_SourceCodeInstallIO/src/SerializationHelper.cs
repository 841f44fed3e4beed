/*
 * Writes an object that XmlSerializer can handle to an indented UTF-16 XML file. It creates the
 * parent folder and deletes any existing file first, so the new content fully replaces the old.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Install.IO
{
    public static class SerializationHelper
    {
        public static void Save(string path, object serializeableObject)
        {
            var directoryName = Path.GetDirectoryName(path);

            // A bare file name has no directory part, so no folder is created and the path
            // resolves against the current directory.
            if (!string.IsNullOrEmpty(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            IOHelper.DeleteFile(path, false, true);

            using (var writer = new XmlTextWriter(path, Encoding.Unicode))
            {
                writer.Formatting = Formatting.Indented;
                var serializer = new XmlSerializer(serializeableObject.GetType());
                serializer.Serialize(writer, serializeableObject);
                writer.Flush();
            }
        }
    }
}
