/*
 * A wizard definition built either empty or from a configured wizard element, with
 * SetModified(false) called after both kinds of construction. Its private icon reader loads the
 * serializer into a temporary application domain rooted at the templates folder. It asks the
 * serializer for the image of the given assembly and type, then unloads the domain.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;

using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Interop
{
  public class InteropWizardDefinition : WizardDefinition
  {
    public InteropWizardDefinition()
    {
      InitializeProperties();
    }

    public InteropWizardDefinition(Configuration.WizardElement registeredWizard)
      : base(registeredWizard)
    {
      InitializeProperties();
    }

    private void InitializeProperties()
    {
      SetModified(false);
    }

    private Icon GetInteropIcon(string assemblyPath, string type)
    {
      string templatePath = Path.GetDirectoryName(ConfigurationManager.TemplatesConfigFile);
      AppDomainSetup setup = new AppDomainSetup();
      setup.CachePath = templatePath;
      setup.PrivateBinPath = templatePath;
      setup.PrivateBinPathProbe = templatePath;
      setup.ApplicationBase = templatePath;
      setup.ConfigurationFile = Path.Combine(templatePath, "BP.config");
      Icon tempIcon = null;
      AppDomain appDomain = AppDomain.CreateDomain("Icon", null, setup);
      try
      {
        // Any failure inside the domain is caught by the empty catch, so the method returns null
        // instead of throwing. Unlike InteropHelper.GetInteropIcon, there is no default icon here.
        InteropItemSerializer serializer = (InteropItemSerializer)appDomain.CreateInstance(typeof(InteropItemSerializer).Assembly.FullName,
          typeof(InteropItemSerializer).FullName).Unwrap();
        serializer.TemplateAssemblyPath = assemblyPath;
        serializer.Type = type;
        tempIcon = serializer.GetImage();
      }
      catch { }
      finally
      {
        AppDomain.Unload(appDomain);
      }

      return tempIcon;
    }
  }
}
