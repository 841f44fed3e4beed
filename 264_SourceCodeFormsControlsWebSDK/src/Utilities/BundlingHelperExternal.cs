/*
 * Thin adapter that sends BundlingHelper's page-level calls on to the page's ClientScript,
 * ControlHelper or ControlUtils.Instance. BundlingHelper reaches it only through its
 * IBundlingHelperExternal field.
 */
using System;
using SourceCode.Forms.Controls.Web.Extensions;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
  internal class BundlingHelperExternal : IBundlingHelperExternal
  {
    public string GetApplicationPath(System.Web.UI.Page page)
    {
      return page.Request.ApplicationPath;
    }

    public string GetWebResourceUrl(System.Web.UI.Page page, Type type, string resourceName)
    {
      return page.ClientScript.GetWebResourceUrl(type, resourceName);
    }

    public void RegisterStyleSheet(System.Web.UI.Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
    {
      ControlHelper.RegisterStyleSheet(page, path, addFileVersion, validateExists, assemblyType);
    }

    public void RegisterJavaScript(System.Web.UI.Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
    {
      ControlHelper.RegisterJavaScript(page, path, addFileVersion, validateExists, assemblyType);
    }

    /// <summary>
    /// This overload, with convertToRootedUrl, goes to ControlUtils.Instance, while the overload
    /// above goes to ControlHelper.
    /// </summary>
    public void RegisterJavaScript(System.Web.UI.Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl = true, Type assemblyType = null)
    {
      ControlUtils.Instance.RegisterJavaScript(page, path, addFileVersion, validateExists, convertToRootedUrl, assemblyType);
    }

    public Type GetResourceType(Type controlType, string resourceName)
    {
      // Uses ControlUtils.Instance directly, so an instance injected through
      // BundlingHelper.ControlUtilsInstance does not apply here.
      return ControlUtils.Instance.GetResourceType(controlType, resourceName);
    }
  }
}
