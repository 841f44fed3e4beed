/*
 * Stateless helpers that convert objects to and from JSON with JavaScriptSerializer and escape
 * text for HTML or XML. They also read embedded resource files as text and strip characters other
 * than ASCII letters, digits and spaces.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace SourceCode.QA.SmartFormsTester.Helpers
{
    public class Helper
    {
        public Helper() { }

        public static string GetJSONString(object obj)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }


        public string HTMLEncodeString(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        public static object GetObjectFromJSON(string text, Type type)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Deserialize(text, type);
        }

        public string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            // The resource name is the fixed prefix plus filename, looked up in the assembly of
            // this object's runtime type. An unknown name yields a null stream, and StreamReader
            // throws on a null stream.
            using (Stream stream = this.GetType().Assembly.
                       GetManifestResourceStream("SourceCode.QA.SmartFormsTester.XML." + filename))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }

            return result;
        }

        public string XMLEscape(string text)
        {
            string result = text;

            // Ampersands are replaced first so that the ampersands added by the later replacements
            // are not escaped again. For example a<b becomes a&lt;b, not a&amp;lt;b.
            result = result.Replace("&", "&amp;");
            result = result.Replace("<", "&lt;");
            result = result.Replace(">", "&gt;");
            result = result.Replace("\"", "&quot;");
            result = result.Replace("'", "&apos;");

            return result;
        }

        public string RemoveSpecialCharacters(string text, string replacementCharacter = "")
        {
            // The pattern matches each character that is not an ASCII letter, digit or space, and
            // replaces it one for one. For example "Test-1!" becomes "Test1", or "Test_1_" with
            // "_" as the replacement.
            Regex regex = new Regex("[^a-z A-Z0-9]", RegexOptions.CultureInvariant);
            return regex.Replace(text, replacementCharacter);
        }
    }
}
