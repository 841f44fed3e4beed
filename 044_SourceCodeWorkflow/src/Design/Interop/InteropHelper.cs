/*
 * Static helpers for the interop designer. They build default wizard and property wizard
 * definitions from configuration, or point at the interop assembly beside the configuration folder
 * when none is registered. They also read a template's icon inside a separate application domain,
 * copy a registered property template into an existing one, and wrap code content in the C# code
 * template.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SourceCode.Workflow.Design.Interop
{
  internal class InteropHelper
  {
    private static string INTEROP_ASSEMBLY = "SourceCode.Workflow.Interop.dll";

    internal static InteropWizardDefinition GetDefaultWizardDefinition()
    {
      Configuration.WizardElement element = Configuration.ConfigurationManager.Wizards[Resources.InteropWizardDefinitionConfigurationName];
      if (element == null)
      {
        // GetDirectoryName gives the parent of the configuration folder. For a folder
        // C:\App\Config, the assembly path becomes C:\App joined with the assembly name.
        var sourcePath = Path.GetDirectoryName(Configuration.ConfigurationManager.ConfigurationFolder);
        sourcePath = Path.Combine(sourcePath, INTEROP_ASSEMBLY);

        element = new Configuration.WizardElement(Resources.InteropWizardDefinitionConfigurationName, "SourceCode.Workflow.Wizards.Interop.InteropWizard", sourcePath);
      }
      if (element == null) return null;
      return new InteropWizardDefinition(element);
    }

    internal static InteropPropertyWizardDefinition GetDefaultPropertyWizardDefinition()
    {
      Configuration.PropertyWizardElement element = Configuration.ConfigurationManager.PropertyWizards[Resources.InteropPropertyWizardDefinitionConfigurationName];

      if (element == null)
      {
        var sourcePath = Path.GetDirectoryName(Configuration.ConfigurationManager.ConfigurationFolder);
        sourcePath = Path.Combine(sourcePath, INTEROP_ASSEMBLY);

        element = new Configuration.PropertyWizardElement(Resources.InteropPropertyWizardDefinitionConfigurationName, "SourceCode.Workflow.Wizards.Interop.InteropPropertyWizard", sourcePath);
      }
      if (element == null) return null;
      return new InteropPropertyWizardDefinition(element);
    }

    internal static Icon GetInteropIcon(string assemblyPath, string type)
    {
      string templatePath = Path.GetDirectoryName(Configuration.ConfigurationManager.TemplatesConfigFile);
      // The domain's application base, probing paths and cache path all point at the folder
      // holding the templates configuration file.
      AppDomainSetup setup = new AppDomainSetup();
      setup.CachePath = templatePath;
      setup.PrivateBinPath = templatePath;
      setup.PrivateBinPathProbe = templatePath;
      setup.ApplicationBase = templatePath;
      setup.DisallowBindingRedirects = false;
      setup.ConfigurationFile = Path.Combine(templatePath, "BP.config");
      Icon tempIcon = null;

      AppDomain appDomain = AppDomain.CreateDomain("Icon", null, setup);
      try
      {
        InteropItemSerializer serializer = (InteropItemSerializer)appDomain.Load(typeof(InteropItemSerializer).Assembly.FullName).
          CreateInstance(typeof(InteropItemSerializer).FullName);
        serializer.TemplateAssemblyPath = assemblyPath;
        serializer.Type = type;

        tempIcon = serializer.GetImage();

        // A template that yields no image gets the default template icon. Exceptions are not
        // caught here; they reach the caller after the finally block unloads the domain.
        if (tempIcon == null)
          tempIcon = Resources.DefaultTemplateIcon;
      }
      finally
      {
        AppDomain.Unload(appDomain);
      }

      return tempIcon;
    }

    internal static void ChangePropertyTemplate(Configuration.RegisteredPropertyTemplate from, InteropPropertyTemplate to)
    {
      // Only the assembly path, name and type are copied. The target keeps its Data and Category,
      // so it stays in the same slot.
      to.AssemblyPath = from.AssemblyPath;
      to.Name = from.Name;
      to.Type = from.Type;
    }

    internal static string GetCodeTemplate(string content)
    {
      string result = Resources.InteropCodeTemplateCS;
      // The content is indented by two tabs before it replaces every $content$ marker in the code
      // template.
      string contentIndented = InteropHelper.IndentLines(content, 2);
      return result.Replace("$content$", contentIndented);
    }

    internal static string IndentLines(string content, int indentCount)
    {
      // Each line is written back with the indent in front and Environment.NewLine after it.
      // Content a, newline, b with a count of 2 becomes two lines, each starting with two tabs and
      // ending in a newline. A trailing newline in the input adds no empty line, and empty input
      // gives an empty string.
      StringReader sr = new StringReader(content);
      StringBuilder sb = new StringBuilder();
      string indent = new string('\t', indentCount);
      while (sr.Peek() > -1)
      {
        string currentLine = sr.ReadLine();
        sb.AppendLine(indent + currentLine);
      }

      return sb.ToString();
    }
  }
}
