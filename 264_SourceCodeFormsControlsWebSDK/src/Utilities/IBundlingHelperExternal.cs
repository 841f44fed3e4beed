/*
 * Declares the operations a page-level bundling helper supplies: resolving application and web
 * resource URLs, registering style sheets and scripts on a Page, and choosing the type for a named
 * resource.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	internal interface IBundlingHelperExternal
	{
		string GetApplicationPath(Page page);

		string GetWebResourceUrl(Page page, Type type, string resourceName);

		void RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null);

		void RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null);

		/// <summary>
		/// This overload adds convertToRootedUrl, and assemblyType has no default here, so callers
		/// must pass it explicitly, even as null.
		/// </summary>
		void RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl, Type assemblyType);

		Type GetResourceType(Type controlType, string resourceName);
	}
}
