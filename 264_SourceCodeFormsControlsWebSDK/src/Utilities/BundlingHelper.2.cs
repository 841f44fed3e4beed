using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml;

using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// Internal helper class used to ensure css/js bundles are correctly loaded.
    /// </summary>
    public class BundlingHelper
    {
        internal const string DESIGNER_SDK_CSS_BUNDLE_NAME = "SourceCode.Forms.Controls.Web.SDK";

        /// <summary>
        /// Static and replaceable, so every BundlingHelper call shares whatever instance is
        /// assigned here.
        /// </summary>
        internal static IBundlingHelperExternal _external = new BundlingHelperExternal();
        internal static IHttpContextItems _httpContext = new HttpContextItems();

        internal static Action<Page> EnsureGeneralDesignStylesheet = DefaultEnsureGeneralDesignStylesheet;

        /// <summary>
        /// Uses the bundled general-design stylesheet when bundling is on and the bundle exists.
        /// Otherwise it uses the assembly's embedded resource. The assembly is loaded either way,
        /// so it must be loadable.
        /// </summary>
        private static void DefaultEnsureGeneralDesignStylesheet(Page page)
        {
            var resourceType = System.Reflection.Assembly.Load("SourceCode.Forms.Controls.Web").GetType("SourceCode.Forms.Controls.Web.Properties.Resources");
            if (ControlUtils.Instance.UseBundledFiles && ControlUtils.Instance.ControlCssBundles.ContainsKey("~/Bundles/Css/SourceCode.Forms.Controls.Web.general-design"))
            {
                ControlUtils.Instance.RegisterStyleSheet(page, ControlUtils.Instance.ControlCssBundles["~/Bundles/Css/SourceCode.Forms.Controls.Web.general-design"], true, false);
            }
            else
            {
                var url = page.ClientScript.GetWebResourceUrl(resourceType, "SourceCode.Forms.Controls.Web.general-design.css");
                ControlUtils.Instance.RegisterStyleSheet(page, url, true, false, true, true);
            }
        }

        /// <summary>
        /// This method is used to clear the last known SDK instance that has been saved in the current request.
        /// This can become handy when having having multiple SDK instances in one application extending how the SDK allows using different OOB controls that are installed on SmartForms.
        /// Example: Having a Grid control having 2 SDK instances should be implemented as such:
        ///     1- Open SDK connection for Grid control
        ///         *this sets the current SDK instance for Grid control*
        ///     2- Open SDK connection for Grid control again
        ///         *this creates a new SDK instance for Grid control (3rd instance)*
        ///     3- Create HTML for the Grid control (all good)
        ///     4- Clear the last known SDK instance using this method
        ///         *this reverts back to the 1st instance created*
        ///     5- Close 1st connection to SmartForms
        ///     6- Close 2nd connection to SmartForms
        ///     7- Creating another Grid control should be implemented using steps 1 through 6 if used in the same item.
        /// </summary>
        public static void ClearSDKEnsuredControlTypes()
        {
            _httpContext.Items["SDKEnsuredControlTypes"] = null;
        }

        /// <summary>
        /// Helper method used to ensure css and js bundles are correctly loaded for a control in design mode.
        /// </summary>
        /// <param name="page">The page to use when finding web resources.</param>
        /// <param name="controlTypeExplorer">The section that contains the collection of control type info.</param>
        public static void EnsureControlResourcesForDesigner(Page page, ControlTypeExplorer controlTypeExplorer)
        {
            // These lists are shared by the steps below, so a file or property control registered
            // in one step is not registered again in a later one.
            var serverControls = new List<string>();
            var loadedDesignTimeCode = new List<string>();
            var loadedStyleSheets = new List<string>();

            BundleInfoCollection bundles = new BundleInfoCollection();
            // Registered before any control stylesheet.
            EnsureGeneralDesignStylesheet(page);

            var controls = new List<IControl>();

            // Build of collection of configuration controls and register them with the page. Plus for each control type
            // defined in the supplied section, register the related client script and css used by the control.
            foreach (ControlTypeInfo ctrlType in controlTypeExplorer.ControlTypes)
            {
                // A null result adds nothing here, but the type still gets its property controls
                // handled in the last loop.
                var ctrl = ControlUtils.Instance.RetrieveControl(ctrlType.FullName, controlTypeExplorer);
                if (ctrl != null)
                {
                    controls.Add(ctrl);
                }
                if (ctrl is BaseControl controlBase)
                {
                    bundles.MergeList(controlBase.GetBundleList());
                }
            }

            foreach (var ctrl in controls)
            {
                if (ctrl is BaseControl controlBase)
                {
                    EnsureControlJsonResources(controlBase.GetBundleList(), page, true);
                }
            }

            // Sorts by BundleOrdering position so bundles register after those they load after.
            // The first sort builds that ordering. List.Sort is not stable, so bundles with equal
            // rank, including all unknown ones, may come in any order.
            bundles.Sort(BundleComparer);

            // Design-time pass with no theme, so no theme stylesheets are registered here.
            EnsureControlResources(bundles, page, false, loadedDesignTimeCode, loadedStyleSheets, null, null);

            // This is for backward compatibility. Controls inheriting from Server.Controls.XmlControl
            // need XSL trasnfors incud in the designer. Added in 4.0. 
            foreach (var ctrl in controls)
            {
                // Controls that do not derive from BaseControl take the legacy path, sharing the
                // same lookups.
                if (!(ctrl is BaseControl))
                {
                    ControlUtils.Instance.EnsureLegacyControlResourcesForDesigner(page, loadedDesignTimeCode, loadedStyleSheets, ctrl);
                }
            }

            // Iterate thru each control type to see if the control type has configuration controls and register
            // the related css and js.
            foreach (ControlTypeInfo ctrlType in controlTypeExplorer.ControlTypes)
            {
                EnsureControlServerPropertyControls(page, ctrlType, serverControls, loadedDesignTimeCode);
            }

            // Cleared when done so the next call in the same request does not start from this
            // call's entry.
            ClearSDKEnsuredControlTypes();
        }

        /// <summary>
        /// Ensure property control resources are loaded
        /// </summary>
        /// <param name="page">The web page instance</param>
        /// <param name="controlType">The ControlTypeInfo class for the control</param>
        /// <param name="loadedConfigurationControls">Array of control types to test against</param>
        /// <param name="loadedDesignTimeCode">Array of code to test against</param>
        private static void EnsureControlServerPropertyControls(Page page, ControlTypeInfo controlType, List<string> loadedConfigurationControls, List<string> loadedDesignTimeCode)
        {
            // Same design-time prefix EnsureControlResources uses, so keys look like
            // "~/Bundles/Css/DT.AssemblyName".
            var bundleNameRuntime = "DT.";
            if (!String.IsNullOrEmpty(controlType.Properties))
            {
                var propertyDocument = XmlHelper.CreateXmlDocument(controlType.Properties);
                // Only Prop elements with a ServerControl attribute are acted on.
                var configurationProps = propertyDocument.SelectNodes("Properties/Prop");

                foreach (XmlElement configurationProp in configurationProps)
                {
                    if (!string.IsNullOrEmpty(configurationProp.GetAttribute("ServerControl")))
                    {
                        var configurationControlType = configurationProp.GetAttribute("ServerControl");
                        // Each server control type is handled once per call, even when several
                        // control types name it.
                        if (!loadedConfigurationControls.Contains(configurationControlType))
                        {
                            loadedConfigurationControls.Add(configurationControlType);

                            var configurationControl = ControlUtils.Instance.RetrievePropertyConfigurationControl(configurationControlType);

                            if (configurationControl != null)
                            {
                                var controlTypeObj = configurationControl.GetType();
                                var assemblyName = controlTypeObj.Assembly.GetName().Name;

                                foreach (var formattingPath in configurationControl.FormattingPaths)
                                {
                                    string url;
                                    // The bundle key is per assembly of the configuration control,
                                    // not per formatting file.
                                    var bundlePath = "~/Bundles/Css/" + bundleNameRuntime + assemblyName;
                                    if (ControlUtils.Instance.UseBundledFiles && ControlUtils.Instance.ControlCssBundles.ContainsKey(bundlePath))
                                    {
                                        url = ControlUtils.Instance.ControlCssBundles[bundlePath];
                                    }
                                    else
                                    {
                                        url = page.ClientScript.GetWebResourceUrl(ControlUtils.Instance.GetResourceType(controlTypeObj, formattingPath.Value), formattingPath.Value);
                                    }
                                    ControlUtils.Instance.RegisterStyleSheet(page, url, true, false, true, true);
                                }

                                foreach (var codePath in configurationControl.CodePaths)
                                {
                                    // Deduplicated by the code path's Key, not its Value.
                                    if (!loadedDesignTimeCode.Contains(codePath.Key))
                                    {
                                        loadedDesignTimeCode.Add(codePath.Key);

                                        // A value with no '~' or '/' is treated as an embedded
                                        // resource name; otherwise it is a path registered as is.
                                        // "x.js" is a resource, while "Scripts/x.js" and "~/x.js"
                                        // are paths.
                                        if (codePath.Value.IndexOfAny(new char[] {'~', '/'}) == -1)
                                        {
                                            var bundlePath = "~/Bundles/Js/" + bundleNameRuntime + assemblyName;
                                            if (ControlUtils.Instance.UseBundledFiles && ControlUtils.Instance.ControlJsBundles.ContainsKey(bundlePath))
                                            {
                                                ControlUtils.Instance.RegisterJavaScript(page, ControlUtils.Instance.ControlJsBundles[bundlePath], true, false);
                                            }
                                            else
                                            {
                                                page.ClientScript.RegisterClientScriptResource(ControlUtils.Instance.GetResourceType(controlTypeObj, codePath.Value), codePath.Value);
                                            }
                                        }
                                        else
                                        {
                                            ControlUtils.Instance.RegisterJavaScript(page, codePath.Value, true, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used to order bundle
        /// </summary>
        /// <param name="x">BundleInfo </param>
        /// <param name="y">BundleInfo </param>
        /// <returns></returns>
        public static int BundleComparer(BundleInfo x, BundleInfo y)
        {
            // Comparison for List.Sort. Each call looks up both names in the ordered list.
            return BundleOrdering.GetOrder(x.BundleName).CompareTo(BundleOrdering.GetOrder(y.BundleName));
        }

        /// <summary>
        /// Helper method used to ensure json resources are correctly loaded for a control in runtime or designer.
        /// </summary>
        /// <param name="bundles">A list of bundles being used</param>
        /// <param name="page">The web page instance</param>
        /// <param name="isRuntime">The boolean value indicating whether this is runtime or not</param>
        public static void EnsureControlJsonResources(BundleInfoCollection bundles, Page page, bool isRuntime)
        {
            EnsureControlJsonResources(bundles.GetBundleList(), page, isRuntime);
        }

        /// <summary>
        /// Helper method used to ensure json resources are correctly loaded for a control in runtime or designer.
        /// </summary>
        /// <param name="bundles">A list of bundles being used</param>
        /// <param name="page">The web page instance</param>
        /// <param name="isRuntime">The boolean value indicating whether this is runtime or not</param>
        public static void EnsureControlJsonResources(IEnumerable<BundleInfo> bundles, Page page, bool isRuntime)
        {
            // Compared with ==, so a bundle matches only if its type is exactly RT|JSON or
            // DT|JSON. A bundle with any extra flag is skipped.
            var bundleTypeComparison = isRuntime ? BundleType.Runtime | BundleType.JSON : BundleType.Designer | BundleType.JSON;
            foreach (var bundle in bundles)
            {
                if (bundle.BundleType == (bundleTypeComparison))
                {
                    foreach (var bundleItem in bundle.BundleItems())
                    {
                        // With bundled files the URL names only culture and assembly, and
                        // string.Format ignores the unused fourth argument. Otherwise the file is
                        // appended as resources. The culture comes from CurrentUICulture, so the
                        // URL differs per UI culture.
                        var jsSrc = string.Format(ControlUtils.Instance.UseBundledFiles ? "{0}/JsonResources.axd?scope=control&culture={1}&assembly={2}" : "{0}/JsonResources.axd?scope=control&culture={1}&assembly={2}&resources={3}",
                            "~",
                            CultureInfo.CurrentUICulture.Name,
                            bundleItem.Type.Assembly.GetName().Name,
                            bundleItem.File);
                        // The "~" prefix is left in the URL, and the registration call is asked to
                        // convert it to a rooted URL.
                        _external.RegisterJavaScript(page, jsSrc, true, false, true, bundleItem.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Helper method used to ensure css and js bundles are correctly loaded for a control in runtime or designer.
        /// </summary>
        /// <param name="bundles">A list of bundles being used</param>
        /// <param name="page">The web page instance</param>
        /// <param name="isRuntime">The boolean value indicating whether this is runtime or not</param>
        /// <param name="jsFileLookup">A list of .js files that have already been added</param>
        /// <param name="cssFileLookup">A list of .css files that have already been added</param>
        /// <param name="theme">The current theme</param>
        /// <param name="themeResources">A list of themeResouces</param>
        internal static void EnsureControlResources(IBundleInfoCollection bundles, Page page, bool isRuntime, List<string> jsFileLookup, List<string> cssFileLookup, string theme, List<string> themeResources)
        {
            // The prefix matches the bundle keys, e.g. "~/Bundles/Css/RT.Name" or
            // "~/Bundles/Js/DT.Name".
            var bundleNamePrefix = isRuntime ? "RT." : "DT.";
            var bundleTypeComparison = isRuntime ? BundleType.Runtime : BundleType.Designer;

            foreach (BundleInfo bundle in bundles.GetBundleList(bundleTypeComparison | BundleType.CSS))
            {
                var bundlePath = "~/Bundles/Css/" + bundleNamePrefix + bundle.BundleName;
                if (ControlUtils.Instance.UseBundledFiles && ControlUtils.Instance.ControlCssBundles.ContainsKey(bundlePath))
                {
                    // When a bundled stylesheet exists it replaces the individual files below. The
                    // per-file theme stylesheets are still registered.
                    _external.RegisterStyleSheet(page, ControlUtils.Instance.ControlCssBundles[bundlePath], true, false);
                }

                foreach (var file in bundle.BundleItems())
                {
                    if (!ControlUtils.Instance.UseBundledFiles || !ControlUtils.Instance.ControlCssBundles.ContainsKey(bundlePath))
                    {
                        // Keyed by file name, so a file shared by two bundles is registered once
                        // per call chain.
                        if (!cssFileLookup.Contains(file.File))
                        {
                            // A null Type means File is already a URL or path and is registered
                            // directly.
                            if (file.Type != null)
                            {
                                _external.RegisterStyleSheet(page, _external.GetWebResourceUrl(page, _external.GetResourceType(file.Type, file.File), file.File), true, false);
                            }
                            else
                            {
                                _external.RegisterStyleSheet(page, file.File, true, false);
                            }
                            cssFileLookup.Add(file.File);
                        }
                    }
                    if (!string.IsNullOrEmpty(theme))
                    {
                        // An application path of "/" becomes "" to avoid a double slash. "/Forms"
                        // with theme "Blue" gives "/Forms/Styles/Themes/Blue/a.css". At the root
                        // it gives "/Styles/Themes/Blue/a.css".
                        var contextPath = _external.GetApplicationPath(page) == "/" ? "" : _external.GetApplicationPath(page);
                        // Always use a rooted URL for the stylesheet, to ensure css background-images are loaded correctly.
                        var url = $"{contextPath}/Styles/Themes/{theme}/{file.File}";
                        // Theme stylesheets are asked to be validated for existence and are not
                        // added to cssFileLookup.
                        _external.RegisterStyleSheet(page, url, true, true, file.Type);
                    }
                }
            }
            // Extra theme resources are used only with a theme. They are skipped if already in
            // cssFileLookup but are not added to it.
            if (!string.IsNullOrEmpty(theme) && themeResources != null)
            {
                foreach (var resource in themeResources)
                {
                    if (!cssFileLookup.Contains(resource))
                    {
                        _external.RegisterStyleSheet(page, resource, true, false);
                    }
                }
            }
            // All scripts register after all stylesheets. A bundled script replaces the individual
            // files, which are then not added to jsFileLookup.
            foreach (BundleInfo bundle in bundles.GetBundleList(bundleTypeComparison | BundleType.JS))
            {
                var bundlePath = "~/Bundles/Js/" + bundleNamePrefix + bundle.BundleName;
                if (ControlUtils.Instance.UseBundledFiles && ControlUtils.Instance.ControlJsBundles.ContainsKey(bundlePath))
                {
                    _external.RegisterJavaScript(page, ControlUtils.Instance.ControlJsBundles[bundlePath], true, false);
                }
                else
                {
                    foreach (var file in bundle.BundleItems())
                    {
                        if (!jsFileLookup.Contains(file.File))
                        {
                            _external.RegisterJavaScript(page, _external.GetWebResourceUrl(page, _external.GetResourceType(file.Type, file.File), file.File), true, false);
                            jsFileLookup.Add(file.File);
                        }
                    }
                }
            }
        }
    }
}
