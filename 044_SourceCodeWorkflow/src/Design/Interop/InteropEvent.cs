/*
 * A workflow event whose item, exception rule, templates and wizard definition are the interop
 * variants. The constructor builds them, and new properties expose them as typed casts of the base
 * values. EnsureActions keeps the action list in step with the event type: it runs when the event
 * gets a container and whenever Type changes. For client events it adds a finish action and an
 * update action; for other types it clears the list. The designer icon comes from the template's
 * assembly and type, with a fallback to the base image. Both templates are saved, loaded and
 * deep-cloned alongside the base state. A designer verb opens a dialog that copies a chosen
 * property template into one of three slots.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Design.Interop
{
  public sealed class InteropEvent : Authoring.Event
  {
    /// <summary>
    /// Created lazily by CodeItem from the event item's extender and property template, then
    /// cached.
    /// </summary>
    private InteropCodeItem _codeItem;
    private InteropTemplate _template;
    private InteropPropertyTemplate _propertyTemplate;

    public InteropEvent()
    {
      EventItem = new InteropEventItem();
      Exception = new InteropExceptionRule();

      PropertyTemplate = new InteropPropertyTemplate(this);
      PropertyTemplate.Category = InteropPropertyTemplateCategory.EventGeneral;

      Template = new InteropTemplate(this);
      Template.Category = InteropTemplateCategory.Event;

      SetModified(false);
    }

    /// <summary>
    /// Does nothing until a container is set. For a client event with an empty list, it adds two
    /// actions, each given the process default language when the activity has a process. A list
    /// that already holds any action is left alone, even if only one of the two is present. For any
    /// other type every action is removed, so switching the type away from client and back rebuilds
    /// the defaults.
    /// </summary>
    private void EnsureActions()
    {
      if (Container == null) return;

      if (Type == Authoring.EventTypes.Client)
      {
        if (Actions.Count == 0)
        {
          Authoring.EventAction action = new Authoring.EventAction();
          action.Name = Resources.InteropDefaultFinishAction;
          action.BatchProcessed = false; // IMPROTANT: set BatchProcessed false before calling SetModified(false)
          action.ActionItem = new InteropFinishActionItem();
          if (Activity.Process != null)
            action.ActionItem.Extender.Language = Activity.Process.DefaultLanguage;
          Actions.Add(action);

          action = new Authoring.EventAction();
          action.Name = Resources.InteropDefaultUpdateAction;
          action.BatchProcessed = false; // IMPROTANT: set BatchProcessed false before calling SetModified(false)
          action.ActionItem = new InteropUpdateActionItem();
          if (Activity.Process != null)
            action.ActionItem.Extender.Language = Activity.Process.DefaultLanguage;
          Actions.Add(action);
        }
      }
      else
      {
        if (Actions.Count > 0)
          Actions.Clear();
      }
    }

    protected override void OnContainerChanged()
    {
      base.OnContainerChanged();
      // ensure that the actions are set for the first time.
      this.EnsureActions();
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      // Only a change of Type can change which actions belong, so other property changes skip
      // EnsureActions.
      if (e.PropertyName == "Type")
      {
        this.EnsureActions();
      }
    }

    public InteropCodeItem CodeItem
    {
      get
      {
        // The cached item keeps the extender and property template it was built with. Assigning a
        // new EventItem later does not rebuild it.
        if (_codeItem == null)
          _codeItem = new InteropCodeItem(EventItem.Extender, EventItem.PropertyTemplate);
        return _codeItem;
      }
    }

    public new InteropEventItem EventItem
    {
      get { return base.EventItem as InteropEventItem; }
      set { base.EventItem = value; }
    }

    public new InteropExceptionRule Exception
    {
      get { return base.Exception as InteropExceptionRule; }
      set { base.Exception = value; }
    }

    public new InteropWizardDefinition WizardDefinition
    {
      get
      {
        // A null or non-interop definition is replaced with the default one, and the default
        // property wizard definition is added to it. Reading this property can therefore change
        // the event.
        if (!(base.WizardDefinition is InteropWizardDefinition))
        {
          base.WizardDefinition = InteropHelper.GetDefaultWizardDefinition();
          base.WizardDefinition.PropertyWizardDefinitions.Add(InteropHelper.GetDefaultPropertyWizardDefinition());
        }

        return base.WizardDefinition as InteropWizardDefinition;
      }
      set { base.WizardDefinition = value; }
    }

    public InteropTemplate Template
    {
      get { return _template; }
      set { base.OnNotifyPropertyChanged<InteropTemplate>("Template", ref _template, value); }
    }

    public InteropPropertyTemplate PropertyTemplate
    {
      get { return _propertyTemplate; }
      set { base.OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref _propertyTemplate, value); }
    }

    protected override K2Image CreateImage()
    {
      // Falls back to the base image when there is no template, when the template lacks an
      // assembly path or a type, or when no icon is returned.
      if (Template == null)
        return base.CreateImage();

      if (string.IsNullOrEmpty(Template.AssemblyPath) || string.IsNullOrEmpty(Template.Type))
        return base.CreateImage();

      string assemblyPath = Template.AssemblyPath;
      string typeName = Template.Type;

      Icon tempIcon = InteropHelper.GetInteropIcon(assemblyPath, typeName);

      if (tempIcon == null)
        return base.CreateImage();

      return new K2Image(tempIcon);
    }

    public override Authoring.Design.WorkflowDesignerVerbCollection Verbs
    {
      get
      {
        Authoring.Design.WorkflowDesignerVerbCollection verbs = base.Verbs;
        // The verb is added to whatever collection base.Verbs returns, each time this property is
        // read.
        verbs.Add(new Authoring.Design.WorkflowDesignerVerb("Property Templates...", new EventHandler(ShowPropertyTemplates)));

        return verbs;
      }
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (_propertyTemplate != null)
        content.SetProperty("PropertyTemplate", _propertyTemplate);

      if (_template != null)
        content.SetProperty("Template", _template);
    }

    public override T Clone<T>()
    {
      // Both templates are cloned rather than shared, so edits on the copy leave this event's
      // templates unchanged.
      InteropEvent result = base.Clone<InteropEvent>();

      if (_propertyTemplate != null)
        result.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

      if (_template != null)
        result.Template = _template.Clone<InteropTemplate>();

      return result as T;
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Template"))
        Template = (InteropTemplate)content.GetPropertyAsPersistableObject("Template");

      if (content.HasProperty("PropertyTemplate"))
        PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
    }


    private void ShowPropertyTemplates(object sender, EventArgs e)
    {
      TemplateSelection selForm = new TemplateSelection();
      selForm.ConfigurableObject = this;

      if (selForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Each category copies the selected template's assembly path, name and type into a
        // different target template. Any other category changes nothing.
        switch (selForm.SelectedPropertyTemplateCategory)
        {
          case InteropPropertyTemplateCategory.EventGeneral:
            InteropHelper.ChangePropertyTemplate(selForm.SelectedPropertyTemplate, PropertyTemplate);
            break;
          case InteropPropertyTemplateCategory.EventItem:
            InteropHelper.ChangePropertyTemplate(selForm.SelectedPropertyTemplate, EventItem.PropertyTemplate);
            break;
          case InteropPropertyTemplateCategory.Exceptions:
            InteropHelper.ChangePropertyTemplate(selForm.SelectedPropertyTemplate, Exception.PropertyTemplate);
            break;
        }
      }
    }
  }
}
