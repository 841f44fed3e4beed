/*
 * A persistable note holding position, size, rich and plain text, and a visibility flag,
 * serialized under the name Notes. Its constructor is internal and sets IsPublicCreatable to
 * false. OnSave and Clone both skip values at their defaults of zero, empty or false. Those values
 * are neither written nor copied, so the loaded or cloned object keeps its own value for them.
 */
using System.Collections;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design.Interop
{
  public class InteropNotes : PersistableContainerObject
  {
    int _height;
    int _left;
    string _rtf;
    string _text;
    int _top;
    bool _visible;
    int _width;

    internal InteropNotes()
      :
      base()
    {
      IsPublicCreatable = false;
    }

    public int Height
    {
      get { return _height; }
      set { base.OnNotifyPropertyChanged<int>("Height", ref _height, value); }
    }

    public int Left
    {
      get { return _left; }
      set { base.OnNotifyPropertyChanged<int>("Left", ref _left, value); }
    }

    public string RTF
    {
      get { return _rtf; }
      set { base.OnNotifyPropertyChanged<string>("RTF", ref _rtf, value); }
    }

    public string Text
    {
      get { return _text; }
      set { base.OnNotifyPropertyChanged<string>("Text", ref _text, value); }
    }

    public int Top
    {
      get { return _top; }
      set { base.OnNotifyPropertyChanged<int>("Top", ref _top, value); }
    }

    public bool Visible
    {
      get { return _visible; }
      set { base.OnNotifyPropertyChanged<bool>("Visible", ref _visible, value); }
    }

    public int Width
    {
      get { return _width; }
      set { base.OnNotifyPropertyChanged<int>("Width", ref _width, value); }
    }

    protected override string SerializationName
    {
      get { return "Notes"; }
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Each value is read only when present. A note saved with Left 0 has no Left entry, so
      // loading leaves Left as it was.
      if (content.HasProperty("Height"))
        Height = content.GetPropertyAsInteger("Height");

      if (content.HasProperty("Left"))
        Left = content.GetPropertyAsInteger("Left");

      if (content.HasProperty("RTF"))
        RTF = content.GetPropertyAsString("RTF");

      if (content.HasProperty("Text"))
        Text = content.GetPropertyAsString("Text");

      if (content.HasProperty("Top"))
        Top = content.GetPropertyAsInteger("Top");

      if (content.HasProperty("Visible"))
        Visible = content.GetPropertyAsBoolean("Visible");

      if (content.HasProperty("Width"))
        Width = content.GetPropertyAsInteger("Width");
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      // Zero, empty and false values are left out. A hidden note writes no Visible entry, and on
      // load Visible keeps its current value.
      if (_height != 0)
        content.SetProperty("Height", _height);

      if (_left != 0)
        content.SetProperty("Left", _left);

      if (!string.IsNullOrEmpty(_rtf))
        content.SetProperty("RTF", _rtf);

      if (!string.IsNullOrEmpty(_text))
        content.SetProperty("Text", _text);

      if (_top != 0)
        content.SetProperty("Top", _top);

      if (_visible)
        content.SetProperty("Visible", _visible);

      if (_width != 0)
        content.SetProperty("Width", _width);
    }

    public override T Clone<T>()
    {
      // Values are copied through the notifying setters, and only when not at their defaults. A
      // default value keeps whatever base.Clone produced.
      InteropNotes result = base.Clone<InteropNotes>();

      if (_height != 0)
        result.Height = _height;

      if (_left != 0)
        result.Left = _left;

      if (!string.IsNullOrEmpty(_rtf))
        result.RTF = _rtf;

      if (!string.IsNullOrEmpty(_text))
        result.Text = _text;

      if (_top != 0)
        result.Top = _top;

      if (_visible)
        result.Visible = _visible;

      if (_width != 0)
        result.Width = _width;

      return result as T;
    }

    protected override IEnumerable ContainedList
    {
      // Returns null because the note contains no child items.
      get { return null; }
    }
  }
}
