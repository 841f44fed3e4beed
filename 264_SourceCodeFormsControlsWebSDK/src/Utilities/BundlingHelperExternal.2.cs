/*
 * Default IBundlingHelperExternal that forwards each call to the page's request or ClientScript,
 * or to ControlHelper or ControlUtils.Instance. BundlingHelper reaches these through an interface
 * field that can hold another implementation.
 */
using System;
using System.Web;
using System.Web.UI;

using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
#pragma warning disable CS1591
    /// <summary>
    /// Holds no state, and each method is a single forwarding call.
    /// </summary>
    internal class BundlingHelperExternal : IBundlingHelperExternal
    {
        public string GetApplicationPath(Page page)
        {
            return page.Request.ApplicationPath;
        }

        public string GetWebResourceUrl(Page page, Type type, string resourceName)
        {
            return page.ClientScript.GetWebResourceUrl(type, resourceName);
        }

        public void RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            ControlHelper.RegisterStyleSheet(page, path, addFileVersion, validateExists, assemblyType);
        }

        public void RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            ControlHelper.RegisterJavaScript(page, path, addFileVersion, validateExists, assemblyType);
        }

        /// <summary>
        /// This overload also takes convertToRootedUrl and goes to ControlUtils instead of
        /// ControlHelper, unlike the overload above it.
        /// </summary>
        public void RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl = true, Type assemblyType = null)
        {
            ControlUtils.Instance.RegisterJavaScript(page, path, addFileVersion, validateExists, convertToRootedUrl, assemblyType);
        }

        public Type GetResourceType(Type controlType, string resourceName)
        {
            return ControlUtils.Instance.GetResourceType(controlType, resourceName);
        }
    }
#pragma warning restore CS1591
}
