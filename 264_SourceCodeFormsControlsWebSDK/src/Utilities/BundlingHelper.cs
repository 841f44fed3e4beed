/*
 * Registers the script, stylesheet and JSON resources that the form designer page needs for every
 * control type. EnsureControlResourcesForDesigner drives the work in steps. First it adds the
 * general design stylesheet, then the per-control files for custom controls, and it merges the
 * bundle lists of bundle-aware controls. Next it registers the JSON resources, then the merged
 * bundles sorted by BundleComparer, then the files of legacy controls. Last it adds the server
 * property configuration controls for each type. The lists of files already registered pass from
 * step to step so that the same file is not added twice. Page calls go through the replaceable
 * _external, _httpContext and ControlUtilsInstance members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Forms.Controls.Web.Extensions;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.CustomControls;
using SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
  /// <summary>
  /// Used to help control the loading in bundles for web controls
  /// </summary>
  public class BundlingHelper
  {
    internal const string DESIGNER_SDK_CSS_BUNDLE_NAME = "SourceCode.Forms.Controls.Web.SDK";
    /// <summary>
    /// Page-level calls go through this field, so the field can be swapped for another
    /// IBundlingHelperExternal implementation.
    /// </summary>
    internal static IBundlingHelperExternal _external = new BundlingHelperExternal();
    private static IControlUtils _controlUtilInstance;
    internal static IHttpContextItems _httpContext = new HttpContextItems();
    /// <summary>
    /// A replaceable delegate, so EnsureControlResourcesForDesigner can run with a different
    /// general-stylesheet step.
    /// </summary>
    internal static Action<System.Web.UI.Page> EnsureGeneralDesignStylesheet = DefaultEnsureGeneralDesignStylesheet;


    private static void DefaultEnsureGeneralDesignStylesheet(System.Web.UI.Page page)
    {
      Type type = Assembly.Load("SourceCode.Forms.Controls.Web").GetType("SourceCode.Forms.Controls.Web.Properties.Resources");
      // Uses the prebuilt general-design CSS bundle when bundling is on and the bundle is known.
      // Otherwise it falls back to the embedded stylesheet's web resource URL.
      if (ControlUtilsInstance.UseBundledFiles && ControlUtilsInstance.ControlCssBundles.ContainsKey("~/Bundles/Css/SourceCode.Forms.Controls.Web.general-design"))
      {
        ControlUtilsInstance.RegisterStyleSheet(page, ControlUtilsInstance.ControlCssBundles["~/Bundles/Css/SourceCode.Forms.Controls.Web.general-design"], true, false, false, false);
      }
      else
      {
        ControlUtilsInstance.RegisterStyleSheet(page, page.ClientScript.GetWebResourceUrl(type, "SourceCode.Forms.Controls.Web.general-design.css"), true, false, true, true);
      }
    }

    /// <summary>
    /// Clears control types
    /// </summary>
    public static void ClearSDKEnsuredControlTypes()
    {
      // Sets the per-request entry to null instead of removing it. The designer entry point calls
      // this as its last step.
      _httpContext.Items["SDKEnsuredControlTypes"] = null;
    }

    /// <summary>
    /// Property for the utilities instance
    /// </summary>
    public static IControlUtils ControlUtilsInstance
    {
      get
      {
        // Falls back to the shared ControlUtils instance on first use; setting null makes the next
        // get return to that default.
        if (_controlUtilInstance == null)
        {
          _controlUtilInstance = ControlUtils.Instance;
        }

        return _controlUtilInstance;
      }
      set { _controlUtilInstance = value; }
    }

    #region designer resource loader

    /// <summary>
    /// Ensures that the server control for the control type is included on the page.
    /// </summary>
    /// <param name="page">The page reference.</param>
    /// <param name="controlTypeExplorer">The control type explorer.</param>
    public static void EnsureControlResourcesForDesigner(System.Web.UI.Page page, ControlTypeExplorer controlTypeExplorer)
    {
      var controlServerPropertyControl = new List<string>();
      var registeredJsFiles = new List<string>();
      var registeredCssFiles = new List<string>();
      // Collects the bundle lists of every IBundleControl so they can be sorted and registered
      // together after the loop.
      var fields = new BundleInfoCollection();

      EnsureGeneralDesignStylesheet(page);

      var controls = new List<IControl>();

      foreach (ControlTypeInfo type in controlTypeExplorer.ControlTypes)
      {
        // Custom control types pass their type info as well; other types pass null.
        IControl control = ControlUtilsInstance.RetrieveControl(type.FullName, controlTypeExplorer, type.IsCustomControl ? type : null);
        if (control != null)
        {
          controls.Add(control);

          // setup the IControl for custom controls according to the order the attributes were defined in.
          if (control is CustomControlBase)
          {
            var customControl = control as CustomControlBase;

            // Reads the ClientScript attributes declared on CustomControlBase itself, not on the
            // concrete control. It keeps those with no Both scope bits or with the DesignTime bit,
            // ordered by their Order value.
            foreach (var codePath in typeof(CustomControlBase).GetCustomAttributes(typeof(ClientScriptAttribute), true)
                                                              .OfType<ClientScriptAttribute>()
                                                              .Where(a => (a.Scope & ClientScriptAttribute.Scopes.Both) == 0 || (a.Scope & ClientScriptAttribute.Scopes.DesignTime) == ClientScriptAttribute.Scopes.DesignTime)
                                                              .OrderBy(a => a.Order)
                                                              .ToList())
            {
              ControlUtilsInstance.RegisterJavaScript(page, _external.GetWebResourceUrl(page, typeof(CustomControlBase), codePath.FullResourceName), false, false, true);
            }

            foreach (string formattingPath in customControl.FormattingPaths.Values)
            {
              ControlUtilsInstance.RegisterStyleSheet(page, page.ClientScript.GetWebResourceUrl(typeof(CustomControlBase), formattingPath), true, false);
            }

            // Keeps scripts whose scope has the Designer or Preview bit, so preview-only scripts
            // are loaded in the designer as well.
            var scripts = customControl.GetAllScripts().Where(s => (s.Scope & (BundleType.Designer | BundleType.Preview)) != 0).ToList();
            if (scripts != null && scripts.Count() > 0)
            {
              foreach (var script in scripts)
              {
                ControlUtilsInstance.RegisterJavaScript(page, script.VirtualPath, true, true, true);
              }
            }

            var styles = customControl.GetAllStyles().Where(s => (s.Scope & (BundleType.Designer | BundleType.Preview)) != 0).ToList();
            if (styles != null && styles.Any())
            {
              foreach (var style in styles)
              {
                ControlUtilsInstance.RegisterStyleSheet(page, style.VirtualPath, true, true);
              }
            }
          }
        }

        // Runs for every retrieved control, custom or not; a null control fails the type test and
        // is skipped.
        if (control is IBundleControl)
        {
          fields.MergeList((control as IBundleControl).GetBundleList());
        }
      }

      foreach (IControl control in controls)
      {
        if (control is IBundleControl)
        {
          // Passes isRuntime as true, so only bundles whose type is exactly Runtime|JSON are
          // registered here.
          EnsureControlJsonResources((control as IBundleControl).GetBundleList(), page, true);
        }
      }


      // Sorting must come before registration, so that a bundle loads after the bundles its
      // BundleOrder attributes name.
      fields.Sort(BundleComparer);
      // Design-time scope; the two lookup lists fill up here and are handed on to the legacy and
      // property-control steps.
      EnsureControlResources(fields, page, false, registeredJsFiles, registeredCssFiles, null, null);

      foreach (IControl control in controls)
      {
        if (!(control is IBundleControl))
        {
          // Controls without bundle lists go through the legacy path, which gets the lists filled
          // above.
          ControlUtilsInstance.EnsureLegacyControlResourcesForDesigner(page, registeredJsFiles, registeredCssFiles, control);
        }
      }

      foreach (ControlTypeInfo type in controlTypeExplorer.ControlTypes)
      {
        // registeredJsFiles is passed as the design-time code list, so code-path keys and file
        // names share one lookup.
        EnsureControlServerPropertyControls(page, type, controlServerPropertyControl, registeredJsFiles);
      }

      ClearSDKEnsuredControlTypes();
    }

    /// <summary>
    /// Ensures the control server property controls and their client code is loaded onto the page.
    /// </summary>
    /// <param name="page">The page.</param>
    /// <param name="controlType">Type of the control.</param>
    /// <param name="loadedConfigurationControls">The list of already loaded configuration controls.</param>
    /// <param name="loadedDesignTimeCode">The list of already loaded design time code.</param>
    private static void EnsureControlServerPropertyControls(System.Web.UI.Page page, ControlTypeInfo controlType, List<string> loadedConfigurationControls, List<string> loadedDesignTimeCode)
    {
      // Bundle keys for property configuration controls always use the design-time prefix, for
      // example "~/Bundles/Js/DT.<assembly>".
      string bundleCategoryPrefix = "DT.";
      if (!string.IsNullOrEmpty(controlType.Properties))
      {
        var propertiesDoc = XmlHelper.CreateXmlDocument(controlType.Properties);
        // Expects XML shaped like <Properties><Prop ServerControl="..."/></Properties>; Prop
        // elements without ServerControl are ignored.
        foreach (var propertyElement in propertiesDoc.SelectNodes("Properties/Prop"))
        {
          if (!string.IsNullOrEmpty(((System.Xml.XmlElement)propertyElement).GetAttribute("ServerControl")))
          {
            string serverControlName = ((System.Xml.XmlElement)propertyElement).GetAttribute("ServerControl");
            // Each server control name is handled once per designer call, even when several
            // control types use it.
            if (!loadedConfigurationControls.Contains(serverControlName))
            {
              loadedConfigurationControls.Add(serverControlName);

              IPropertyConfiguration propertyConfiguration = ControlUtilsInstance.RetrievePropertyConfigurationControl(serverControlName);
              if (propertyConfiguration != null)
              {
                Type type = propertyConfiguration.GetType();
                string assemblyName = type.Assembly.GetName().Name;

                foreach (KeyValuePair<string, string> formatting in propertyConfiguration.FormattingPaths)
                {
                  string cssPath;
                  string bundleName = "~/Bundles/Css/" + bundleCategoryPrefix + assemblyName;
                  // When the assembly's DT CSS bundle exists, that bundle URL is registered once
                  // for each formatting entry instead of the individual file.
                  if (ControlUtilsInstance.UseBundledFiles && ControlUtilsInstance.ControlCssBundles.ContainsKey(bundleName))
                  {
                    cssPath = ControlUtilsInstance.ControlCssBundles[bundleName];
                  }
                  else
                  {
                    cssPath = page.ClientScript.GetWebResourceUrl(ControlUtilsInstance.GetResourceType(type, formatting.Value), formatting.Value);
                  }
                  ControlUtilsInstance.RegisterStyleSheet(page, cssPath, true, false, true, true);
                }

                foreach (KeyValuePair<string, string> codePath in propertyConfiguration.CodePaths)
                {
                  // Deduplicates by the code path key, not by its value.
                  if (!loadedDesignTimeCode.Contains(codePath.Key))
                  {
                    loadedDesignTimeCode.Add(codePath.Key);

                    // A value with no '~' or '/' is treated as an embedded resource name (for
                    // example "Scripts.Designer.js"), and a value such as "~/Scripts/Designer.js"
                    // is treated as a URL path.
                    if (codePath.Value.IndexOfAny(new[] { '~', '/' }) == -1)
                    {
                      string bundleName = "~/Bundles/Js/" + bundleCategoryPrefix + assemblyName;
                      if (ControlUtilsInstance.UseBundledFiles && ControlUtilsInstance.ControlJsBundles.ContainsKey(bundleName))
                      {
                        ControlUtilsInstance.RegisterJavaScript(page, ControlUtilsInstance.ControlJsBundles[bundleName], true, false, true);
                      }
                      else
                      {
                        page.ClientScript.RegisterClientScriptResource(ControlUtilsInstance.GetResourceType(type, codePath.Value), codePath.Value);
                      }
                    }
                    else
                    {
                      ControlUtilsInstance.RegisterJavaScript(page, codePath.Value, true, false, true);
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
    /// Compares the specified bundles based on their Order value.
    /// </summary>
    /// <param name="x">The control with the order value.</param>
    /// <param name="y">The control with the order value.</param>
    /// <returns></returns>
    public static int BundleComparer(BundleInfo x, BundleInfo y)
    {
      // Creating a BundleOrdering here resets its static utilities on every comparison, but the
      // ordering list itself is built only once. A negative result puts x before y.
      var bundleOrdering = new BundleOrdering(ControlUtilsInstance);
      var xOrder = bundleOrdering.GetOrder(x.BundleName);
      var yOrder = bundleOrdering.GetOrder(y.BundleName);
      return xOrder.CompareTo(yOrder);
    }

    public static void EnsureControlJsonResources(BundleInfoCollection bundles, System.Web.UI.Page page, bool isRuntime)
    {
      EnsureControlJsonResources(bundles.GetBundleList(), page, isRuntime);
    }

    public static void EnsureControlJsonResources(IEnumerable<BundleInfo> bundles, System.Web.UI.Page page, bool isRuntime)
    {
      BundleType scope = isRuntime ? BundleType.Runtime : BundleType.Designer;
      foreach (var bundle in bundles)
      {
        // Tests for equality, so a bundle must have exactly the scope flag plus JSON; any extra
        // flag makes it skip.
        if (bundle.BundleType == (scope | BundleType.JSON))
        {
          foreach (BundleItem item in bundle.BundleItems())
          {
            // Example: culture "en-US", assembly "Acme.Controls" and file "Strings" give
            // "~/JsonResources.axd?scope=control&culture=en-US&assembly=Acme.Controls&resources=Strings".
            // With bundling on, the resources part is left off.
            var resource = String.Format((ControlUtilsInstance.UseBundledFiles ? "{0}/JsonResources.axd?scope=control&culture={1}&assembly={2}" : "{0}/JsonResources.axd?scope=control&culture={1}&assembly={2}&resources={3}"), "~", System.Threading.Thread.CurrentThread.CurrentUICulture.Name, item.Type.Assembly.GetName().Name, item.File);

            _external.RegisterJavaScript(page, resource, true, false, true, item.Type);
          }
        }
      }
    }

    internal static void EnsureControlResources(IBundleInfoCollection bundles, System.Web.UI.Page page, bool isRuntime, List<string> jsFileLookup, List<string> cssFileLookup, string theme, List<string> themeResources)
    {
      // Bundle keys take the form "~/Bundles/Css/DT.Name" or "~/Bundles/Js/RT.Name", depending on
      // isRuntime.
      string bundlePrefix = isRuntime ? "RT" : "DT";
      bundlePrefix = bundlePrefix + ".";
      BundleType scope = isRuntime ? BundleType.Runtime : BundleType.Designer;

      foreach (BundleInfo bundle in bundles.GetBundleList(scope | BundleType.CSS))
      {
        string cssPath = "~/Bundles/Css/" + bundlePrefix + bundle.BundleName;
        // With a known bundle, the single bundle URL replaces the bundle's individual CSS items,
        // but the item loop below still runs for theme sheets.
        if (ControlUtilsInstance.UseBundledFiles && ControlUtilsInstance.ControlCssBundles.ContainsKey(cssPath))
        {
          _external.RegisterStyleSheet(page, (ControlUtilsInstance.ControlCssBundles[cssPath]), true, false);
        }
        foreach (BundleItem item in bundle.BundleItems())
        {
          if (!ControlUtilsInstance.UseBundledFiles || !ControlUtilsInstance.ControlCssBundles.ContainsKey(cssPath))
          {
            // Items already in cssFileLookup are skipped, and each new file is added to it, so a
            // file shared by two bundles loads once.
            if (!cssFileLookup.Contains(item.File))
            {
              if (item.Type != null)
              {
                _external.RegisterStyleSheet(page, (_external.GetWebResourceUrl(page, _external.GetResourceType(item.Type, item.File), item.File)), true, false);
              }
              else
              {
                _external.RegisterStyleSheet(page, (item.File), true, false);
              }
              cssFileLookup.Add(item.File);
            }
          }

          // Alternate theme sheets:
          if (!string.IsNullOrEmpty(theme))
          {
            // An application path of "/" becomes empty to avoid a double slash. For example, path
            // "/Forms", theme "Dark" and file "a.css" give "/Forms/Styles/Themes/Dark/a.css".
            string appPath = (_external.GetApplicationPath(page) == "/") ? "" : _external.GetApplicationPath(page);
            string themePath = string.Format("{0}/Styles/Themes/{1}/{2}", appPath, theme, item.File);
            _external.RegisterStyleSheet(page, themePath, true, true, item.Type);
          }
        }
      }

      // Extra theme resources are checked against cssFileLookup but not added to it.
      if (!string.IsNullOrEmpty(theme) && themeResources != null)
      {
        foreach (string resource in themeResources)
        {
          if (!cssFileLookup.Contains(resource))
          {
            _external.RegisterStyleSheet(page, resource, true, false);
          }
        }
      }

      // Scripts are registered after all stylesheets. Each script bundle either adds its bundle
      // URL or adds its items as web resources, deduplicated through jsFileLookup.
      foreach (BundleInfo info in bundles.GetBundleList(scope | BundleType.JS))
      {
        string jsPath = "~/Bundles/Js/" + bundlePrefix + info.BundleName;
        if (ControlUtilsInstance.UseBundledFiles && ControlUtilsInstance.ControlJsBundles.ContainsKey(jsPath))
        {
          _external.RegisterJavaScript(page, ControlUtilsInstance.ControlJsBundles[jsPath], true, false);
        }
        else
        {
          foreach (BundleItem item in info.BundleItems())
          {
            if (!jsFileLookup.Contains(item.File))
            {
              _external.RegisterJavaScript(page, _external.GetWebResourceUrl(page, _external.GetResourceType(item.Type, item.File), item.File), true, false);
              jsFileLookup.Add(item.File);
            }
          }
        }
      }
    }
    #endregion
  }
}
