/*
 * A persistable pair of strings: a template and its content. Both setters go through the base
 * OnNotifyPropertyChanged, and OnLoad uses those setters, while Clone copies the fields straight
 * across. The object lists no contained children.
 */
using System.Collections;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
  public class CodeFileTemplate : PersistableObject
  {
    private string _template;
    private string _templateContent;

    public CodeFileTemplate()
    {
    }

    public CodeFileTemplate(string template, string content)
    {
      this._template = template;
      this._templateContent = content;
    }

    protected override void Dispose(bool disposing)
    {
      _template = null;
      _templateContent = null;

      base.Dispose(disposing);
    }

    public string TemplateContent
    {
      get { return _templateContent; }
      set { base.OnNotifyPropertyChanged<string>("TemplateContent", ref _templateContent, value); }
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Template"))
        this.Template = content.GetPropertyAsString("Template");

      if (content.HasProperty("TemplateContent"))
        this.TemplateContent = content.GetPropertyAsString("TemplateContent");
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      // Null and empty strings are not written. OnLoad then finds no property for them and leaves
      // the field at its current value, which is null on a new instance.
      if (!string.IsNullOrEmpty(_template))
        content.SetProperty("Template", _template, true);

      if (!string.IsNullOrEmpty(_templateContent))
        content.SetProperty("TemplateContent", _templateContent, true);
    }

    public override T Clone<T>()
    {
      // Fields are assigned directly on the clone, so no change notification runs for them.
      CodeFileTemplate result = base.Clone<CodeFileTemplate>();

      result._template = _template;
      result._templateContent = _templateContent;

      return result as T;
    }

    public string Template
    {
      get { return _template; }
      set { base.OnNotifyPropertyChanged<string>("Template", ref _template, value); }
    }

    protected override IEnumerable ContainedList
    {
      // Returns null because this object holds no contained items.
      get { return null; }
    }
  }
}
