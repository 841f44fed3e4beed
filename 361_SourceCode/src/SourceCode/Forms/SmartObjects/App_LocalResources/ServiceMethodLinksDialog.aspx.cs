namespace SourceCode.Forms.SmartObjects.App_LocalResources
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal class ServiceMethodLinksDialog_aspx
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal ServiceMethodLinksDialog_aspx()
    {
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (object.Equals(null, resourceMan))
        {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Forms.SmartObjects.App_LocalResources.ServiceMethodLinksDialog.aspx", typeof(ServiceMethodLinksDialog_aspx).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }

    internal static string ServicObjectLinkTypeHeading
    {
      get
      {
        return ResourceManager.GetString("ServicObjectLinkTypeHeading", resourceCulture);
      }
    }

    internal static string ServiceMethodClearAllMappingsToolbarButtonTooltip
    {
      get
      {
        return ResourceManager.GetString("ServiceMethodClearAllMappingsToolbarButtonTooltip", resourceCulture);
      }
    }

    internal static string ServiceMethodClearMappingToolbarButtonTooltip
    {
      get
      {
        return ResourceManager.GetString("ServiceMethodClearMappingToolbarButtonTooltip", resourceCulture);
      }
    }

    internal static string ServiceMethodMapPropertyToolbarButtonTooltip
    {
      get
      {
        return ResourceManager.GetString("ServiceMethodMapPropertyToolbarButtonTooltip", resourceCulture);
      }
    }

    internal static string ServiceObjectHeading
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectHeading", resourceCulture);
      }
    }

    internal static string ServiceObjectMethod1Heading
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectMethod1Heading", resourceCulture);
      }
    }

    internal static string ServiceObjectMethod2Heading
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectMethod2Heading", resourceCulture);
      }
    }

    internal static string ServiceObjectPropertyToBoundColumnName
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectPropertyToBoundColumnName", resourceCulture);
      }
    }

    internal static string ServiceObjectPropertyToBoundColumnType
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectPropertyToBoundColumnType", resourceCulture);
      }
    }

    internal static string ServiceObjectPropertyToName
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectPropertyToName", resourceCulture);
      }
    }

    internal static string ServiceObjectToName
    {
      get
      {
        return ResourceManager.GetString("ServiceObjectToName", resourceCulture);
      }
    }

    internal static string TypeColumnText
    {
      get
      {
        return ResourceManager.GetString("TypeColumnText", resourceCulture);
      }
    }
  }
}
