/*
 * An event item whose extender is a code extender in server-context mode and which owns an interop
 * property template. The template is created on first read and filled from the first registered
 * event-code template whenever its type or assembly path is empty. It is saved and loaded under
 * the name PropertyTemplate, deep-cloned with the item, and disposed with it.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.Interop
{
  public class InteropEventItem : Authoring.EventItem
  {
    private InteropPropertyTemplate _propertyTemplate;

    public InteropEventItem()
    {
      Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);

      SetModified(false);
    }

    public InteropPropertyTemplate PropertyTemplate
    {
      get
      {
        if (_propertyTemplate == null)
        {
          _propertyTemplate = new InteropPropertyTemplate(this);
          _propertyTemplate.Category = InteropPropertyTemplateCategory.EventItem;
        }

        if (_propertyTemplate != null)
        {
          // Either part being empty is enough to overwrite both. A template with a type but no
          // assembly path gets the registered type and path, while its name stays as it was.
          if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type))
          {
            RegisteredPropertyTemplate regPT = ConfigurationManager.PropertyTemplates.EventCodeItem[0];
            if (regPT != null)
            {
              _propertyTemplate.Type = regPT.Type;
              _propertyTemplate.AssemblyPath = regPT.AssemblyPath;
            }
          }
        }
        return _propertyTemplate;
      }
      internal set { _propertyTemplate = value; }
    }

    public new CodeExtender Extender
    {
      // The as cast yields null when the base extender is not a code extender.
      get { return base.Extender as CodeExtender; }
      set { base.Extender = value; }
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (_propertyTemplate != null)
        content.SetProperty("PropertyTemplate", _propertyTemplate);
    }

    public override T Clone<T>()
    {
      InteropEventItem result = base.Clone<InteropEventItem>();

      if (_propertyTemplate != null)
        result.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

      return result as T;
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("PropertyTemplate"))
        PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
    }

    protected override void Dispose(bool disposing)
    {
      // A second call returns here, before touching the template or calling the base dispose
      // again.
      if (IsDisposed) return;
      if (_propertyTemplate != null) _propertyTemplate.Dispose();
      _propertyTemplate = null;
      base.Dispose(disposing);
    }
  }
}
