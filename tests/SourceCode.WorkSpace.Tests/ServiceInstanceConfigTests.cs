/*
 * Checks that the SmartObjects page's private CreateServiceInstanceConfigXML builds its
 * authentication elements from URL-encoded form fields without losing characters such as '&'. A
 * fake worker request carries the posted body. That request is installed as HttpContext.Current
 * and handed to the page through Page's non-public SetContext. The private method is then invoked
 * by reflection and its XML is parsed back. Because the current context is shared state, the
 * finally block resets it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    /// <summary>
    /// The service instance configuration the SmartObjects plug-in's handler builds from the posted form.
    /// </summary>
    public class ServiceInstanceConfigTests
    {
        /// <summary>
        /// Serves a preloaded POST body with a form content type, so the runtime fills Request.Form
        /// from memory instead of a connection.
        /// </summary>
        private sealed class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            /// <summary>
            /// The page runs at the root virtual path over the temp folder, with an empty query
            /// string, and any output is discarded.
            /// </summary>
            public FormRequest(string form) : base("/", Path.GetTempPath(), "PageAJAX.aspx", "", TextWriter.Null) { _body = Encoding.UTF8.GetBytes(form); }

            public override string GetHttpVerbName() { return "POST"; }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                // This is the UTF-8 byte count, which equals the string length here only because
                // the form text is all ASCII.
                if (index == HeaderContentLength) return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() { return _body; }

            /// <summary>
            /// Tells the runtime the whole body is already in GetPreloadedEntityBody, so it reads
            /// nothing further.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        [Fact]
        public void TheCredentialsAreStoredAsTyped()
        {
            var page = new Management_Plugins_SmartObjects_Pages_PageAJAX();
            // Base64 output can hold '+', '/' and '='. It is escaped below because a bare '+'
            // would decode as a space in a form.
            string extra = Convert.ToBase64String(Encoding.UTF8.GetBytes("x & y"));
            // "Tom+%26+Jerry" decodes to "Tom & Jerry" ('+' is a space and %26 is '&'), and
            // "a%26b" decodes to "a&b". Unescaped ampersands would split these into extra fields.
            HttpContext.Current = new HttpContext(new FormRequest("UserName=Tom+%26+Jerry&Password=a%26b&Extra=" + Uri.EscapeDataString(extra) + "&ConfigSettings="));
            try
            {
                // The page is given its request as the runtime gives it (Mono's Page.SetContext).
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { HttpContext.Current });
                string xml = (string)typeof(Management_Plugins_SmartObjects_Pages_PageAJAX)
                    .GetMethod("CreateServiceInstanceConfigXML", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

                var doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode auth = doc.SelectSingleNode("serviceconfig/serviceauthentication");
                // The XML parser turns entities back into characters, so InnerText holds a raw '&'
                // only if the page escaped it when writing.
                Assert.Equal("Tom & Jerry", auth.SelectSingleNode("username").InnerText);
                Assert.Equal("a&b", auth.SelectSingleNode("password").InnerText);
                Assert.Equal("x & y", auth.SelectSingleNode("extra").InnerText);
            }
            finally
            {
                // Cleared so that no later code on this thread sees the fake request.
                HttpContext.Current = null;
            }
        }
    }
}
