/*
 * A persistable reference to a property template: a name, a type, an assembly path, free-form
 * data, and a category naming which slot it fills. Both constructors start every string empty and
 * the category at None, and one of them also sets the container. The setters notify, but OnLoad
 * writes the fields directly. OnSave and Clone skip empty strings and a None category.
 */
using System;
using System.Collections;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design.Interop
{
  public sealed class InteropPropertyTemplate : PersistableObject
  {
    private string _name;
    private string _type;
    private string _data;
    private string _assemblyPath;
    private InteropPropertyTemplateCategory _category;

    public InteropPropertyTemplate()
    {
      InitializeProperties();
    }

    public InteropPropertyTemplate(PersistableContainerObject parent)
    {
      Container = parent;
      InitializeProperties();
    }

    private void InitializeProperties()
    {
      // Every string starts empty and the category starts at None. These are the same values that
      // OnSave and Clone treat as absent.
      _name = string.Empty;
      _type = string.Empty;
      _data = string.Empty;
      _assemblyPath = string.Empty;
      _category = InteropPropertyTemplateCategory.None;
    }

    public string Name
    {
      get { return _name; }
      set { base.OnNotifyPropertyChanged<string>("Name", ref _name, value); }
    }

    public string Type
    {
      get { return _type; }
      set { base.OnNotifyPropertyChanged<string>("Type", ref _type, value); }
    }

    public string Data
    {
      get { return _data; }
      set { base.OnNotifyPropertyChanged<string>("Data", ref _data, value); }
    }

    public string AssemblyPath
    {
      get { return _assemblyPath; }
      set { base.OnNotifyPropertyChanged<string>("AssemblyPath", ref _assemblyPath, value); }
    }

    public InteropPropertyTemplateCategory Category
    {
      get { return _category; }
      set { base.OnNotifyPropertyChanged<InteropPropertyTemplateCategory>("Category", ref _category, value); }
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (!string.IsNullOrEmpty(_name))
        content.SetProperty("Name", _name);

      if (!string.IsNullOrEmpty(_data))
        content.SetProperty("Data", _data);

      if (!string.IsNullOrEmpty(_type))
        content.SetProperty("Type", _type);

      if (!string.IsNullOrEmpty(_assemblyPath))
        content.SetProperty("AssemblyPath", _assemblyPath);

      // A None category counts as unset and is not written, like the empty strings above.
      if (_category != InteropPropertyTemplateCategory.None)
        content.SetProperty("Category", _category);
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Fields are assigned directly, bypassing OnNotifyPropertyChanged. A missing entry keeps the
      // field's current value, which is empty or None on a new instance.
      if (content.HasProperty("Name"))
        _name = content.GetPropertyAsString("Name");

      if (content.HasProperty("Data"))
        _data = content.GetPropertyAsString("Data");

      if (content.HasProperty("Type"))
        _type = content.GetPropertyAsString("Type");

      if (content.HasProperty("AssemblyPath"))
        _assemblyPath = content.GetPropertyAsString("AssemblyPath");

      if (content.HasProperty("Category"))
        _category = (InteropPropertyTemplateCategory)content.GetPropertyAsEnum("Category", typeof(InteropPropertyTemplateCategory));
    }

    public override T Clone<T>()
    {
      InteropPropertyTemplate result = base.Clone<InteropPropertyTemplate>();

      // Only set values are copied through the setters. Empty ones stay as base.Clone left them.
      if (!string.IsNullOrEmpty(_name))
        result.Name = _name;
      if (!string.IsNullOrEmpty(_data))
        result.Data = _data;
      if (!string.IsNullOrEmpty(_type))
        result.Type = _type;
      if (!string.IsNullOrEmpty(_assemblyPath))
        result.AssemblyPath = _assemblyPath;
      if (_category != InteropPropertyTemplateCategory.None)
        result.Category = _category;

      return result as T;
    }

    protected override IEnumerable ContainedList
    {
      // Returns null because a property template holds no child items.
      get { return null; }
    }
  }
}
