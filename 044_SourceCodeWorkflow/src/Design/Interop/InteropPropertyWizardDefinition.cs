/*
 * A property wizard definition that owns an interop property template and picks its image by the
 * registered item's name. The template is created on first read with this definition as its
 * container. As a result, saving always writes a template and a clone always gets its own copy.
 */
using System.Text;

using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Interop
{
  public class InteropPropertyWizardDefinition : PropertyWizardDefinition
  {
    private InteropPropertyTemplate _propertyTemplate;
    /// <summary>
    /// Fixed identifiers that CreateImage compares with the registered item's name.
    /// </summary>
    private string propertyWizardName = "FD304E5B-4814-4803-A31D-43681865A3E5";
    private string escalationPropertyWizardName = "DFA464B7-7033-455f-BD92-339268EE16A8";

    public InteropPropertyWizardDefinition()
    {
      InitializeProperties();
    }

    public InteropPropertyWizardDefinition(Configuration.PropertyWizardElement registeredPropertyWizard)
      : base(registeredPropertyWizard)
    {
      InitializeProperties();
    }

    private void InitializeProperties()
    {
      SetModified(false);
    }

    public InteropPropertyTemplate PropertyTemplate
    {
      get
      {
        if (_propertyTemplate == null)
        {
          // Created through the setter, so the new template is assigned via
          // OnNotifyPropertyChanged. Its category stays None.
          PropertyTemplate = new InteropPropertyTemplate(this);
        }

        return _propertyTemplate;
      }
      set { base.OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref _propertyTemplate, value); }
    }

    protected override K2Image CreateImage()
    {
      if (this.RegisteredItem != null)
      {
        // A matching name selects one of two built-in images. Any other name, or no registered
        // item at all, falls through to the base image.
        if (this.RegisteredItem.Name == propertyWizardName)
        {
          return new K2Image(Resources.K2net2003PropertyTemplates48);
        }
        else if (this.RegisteredItem.Name == escalationPropertyWizardName)
        {
          return new K2Image(Resources.K2net2003EscalationPropertyTemplate48);
        }
      }

      return base.CreateImage();
    }

    protected override void OnSave(Framework.ISerializationInfo content)
    {
      base.OnSave(content);
      // Reads through the getter, which creates an empty template if none exists yet.
      content.SetProperty("PropertyTemplate", PropertyTemplate);
    }

    public override T Clone<T>()
    {
      InteropPropertyWizardDefinition result = base.Clone<InteropPropertyWizardDefinition>();

      if (PropertyTemplate != null)
        result.PropertyTemplate = PropertyTemplate.Clone<InteropPropertyTemplate>();

      return result as T;
    }

    protected override void OnLoad(Framework.ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("PropertyTemplate"))
        PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
    }
  }
}
