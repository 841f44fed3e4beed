/*
 * Registers script and stylesheet resource paths on controls and property configurations, and
 * reads embedded text resources. Extra paths arrive as "key:path" strings, split at the first
 * colon into the collection key and the resource path. The IControl overload adds the general
 * stylesheets and five design-time helper scripts on every call, besides any extras. The
 * IPropertyConfiguration extension adds only the extras.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.Utilities
{
    internal static class ControlHelper
    {
        /// <summary>
        /// This is a helper method for controls to use since the paths are always added this way.
        /// Pass an IEnumerable as null to not add them.
        /// </summary>
        internal static void HandleExtraPaths(IControl target, IEnumerable<string> extraCodePaths = null, IEnumerable<string> behaviorExtraPaths = null, IEnumerable<string> extraFormattingPaths = null, IEnumerable<string> extraDesignFormattingPaths = null)
        {
            // These defaults are added on every call, whatever optional arguments are passed.
            target.FormattingPaths.Add("General", "SourceCode.Forms.Controls.Web.general.css");
            target.DesignFormattingPaths.Add("GeneralDesign", "SourceCode.Forms.Controls.Web.general-design.css");

            if (extraFormattingPaths != null)
            {
                foreach (var path in extraFormattingPaths)
                {
                    // Split at the first colon: "Grid:SourceCode.Forms.Controls.Web.Grid.css"
                    // gives key "Grid" and value "SourceCode.Forms.Controls.Web.Grid.css". An
                    // entry with no colon makes IndexOf return -1, and Substring then throws.
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.FormattingPaths.Add(key, value);
                }
            }
            if (extraDesignFormattingPaths != null)
            {
                foreach (var path in extraDesignFormattingPaths)
                {
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.DesignFormattingPaths.Add(key, value);
                }
            }

            target.DesignCodePaths.Add("RenderHelper", "SourceCode.Forms.Controls.Web.ControlUtil.js");
            target.DesignCodePaths.Add("EventHelper", "SourceCode.Forms.Controls.Web.EventUtil.js");
            target.DesignCodePaths.Add("UtilitiesBehaviour", "SourceCode.Forms.Controls.Web.UtilitiesBehaviour.js");
            target.DesignCodePaths.Add("TextStyleHelper", "SourceCode.Forms.Controls.Web.Utilities.TextStyleHelper.js");
            target.DesignCodePaths.Add("PropertyConfigAnnotationBase", "SourceCode.Forms.Controls.Web.PropertyConfigAnnotationBase.js");

            if (extraCodePaths != null)
            {
                foreach (var path in extraCodePaths)
                {
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.CodePaths.Add(key, value);
                }
            }
            if (behaviorExtraPaths != null)
            {
                // Behaviour extras go to DesignCodePaths alongside the helper scripts, not to
                // CodePaths.
                foreach (var path in behaviorExtraPaths)
                {
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.DesignCodePaths.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Adds only the caller's extras, with none of the defaults above; either list may be null.
        /// </summary>
        internal static void HandleExtraPaths(this IPropertyConfiguration target, IEnumerable<string> extraCodePaths, IEnumerable<string> extraFormattingPaths)
        {
            if (extraFormattingPaths != null)
            {
                foreach (var path in extraFormattingPaths)
                {
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.FormattingPaths.Add(key, value);
                }
            }
            if (extraCodePaths != null)
            {
                foreach (var path in extraCodePaths)
                {
                    var key = path.Substring(0, path.IndexOf(":"));
                    var value = path.Substring(path.IndexOf(":") + 1);
                    target.CodePaths.Add(key, value);
                }
            }
        }

        internal static string ReadResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceName = name;
            // Names with the assembly's resource prefix are used as given. Other names are matched
            // by suffix, and Single throws unless exactly one resource name ends with the given
            // name.
            if (!name.StartsWith("SourceCode.Forms.Controls.Web."))
            {
                resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
            }

            // GetManifestResourceStream returns null for an unknown full name, and the
            // StreamReader constructor then throws.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
