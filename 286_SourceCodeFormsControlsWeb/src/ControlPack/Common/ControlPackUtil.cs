/*
 * Static helpers for controls: checking that a string is an absolute HTTP or HTTPS URL, reading an
 * embedded resource from an assembly as text, and wrapping SVG markup in a div with the given
 * classes.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    public static class ControlPackUtil
    {
        public static bool IsValidWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static string ReadResource(string name, Assembly assembly = null)
        {
            if (assembly == null) assembly = Assembly.GetExecutingAssembly();

            string resourceName = name;
            // A name that already carries the full namespace prefix is used as is. A shorter name
            // is matched by suffix, and Single throws if no resource, or more than one, ends with
            // it.
            if (!name.StartsWith("SourceCode.Forms.Controls.Web.ControlPack."))
            {
                resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
            }

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Wraps an SVG sprite sheet in a div of the given classes, so its symbols can be referenced by the control's markup.
        /// </summary>
        public static System.Web.UI.HtmlControls.HtmlGenericControl AddSVGToWrapper(string svg, string cssClass)
        {
            var wrapper = new System.Web.UI.HtmlControls.HtmlGenericControl("div") { InnerHtml = svg };
            wrapper.Attributes.Add("class", cssClass);
            return wrapper;
        }
    }
}
