/*
 * Maps a reference-event parameter or property to a small WPF Image whose icon shows its kind and
 * direction, for use as a one-way binding converter. The bitmaps are loaded once in the static
 * constructor and shared. Convert dispatches on the bound object's type to ConvertParameter or
 * ConvertProperty, which pick one shared bitmap and wrap it in a fresh Image.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using SourceCode.Workflow.ReferenceEvent.Properties;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
  public class InformativeIconConverter : IValueConverter
  {
    /// <summary>
    /// Absolute pack URI prefix; each icon file name is appended to it, so the images resolve from
    /// the Resources folder of the assembly named here.
    /// </summary>
    public const string ResourcesUri = "pack://application:,,,/SourceCode.Workflow.Wizards.ReferenceEvent2;component/Resources/";
    private static readonly BitmapImage _returnValueImage;
    private static readonly BitmapImage _refParameterImage;
    private static readonly BitmapImage _outParameterImage;
    private static readonly BitmapImage _inParameterImage;
    private static readonly BitmapImage _property;
    private static readonly BitmapImage _readProperty;
    private static readonly BitmapImage _writeProperty;
    private static readonly BitmapImage _field;
    private static readonly BitmapImage _readField;
    private static readonly BitmapImage _writeField;

    /// <summary>
    /// Runs once per type before first use, so every converter instance and every bound row reuses
    /// the same BitmapImage objects.
    /// </summary>
    static InformativeIconConverter()
    {
      _returnValueImage = new BitmapImage(new Uri(ResourcesUri + "ReturnValue.png", UriKind.Absolute));
      _refParameterImage = new BitmapImage(new Uri(ResourcesUri + "RefParameter.png", UriKind.Absolute));
      _outParameterImage = new BitmapImage(new Uri(ResourcesUri + "OutputParameter.png", UriKind.Absolute));
      _returnValueImage = new BitmapImage(new Uri(ResourcesUri + "ReturnValue.png", UriKind.Absolute));
      _inParameterImage = new BitmapImage(new Uri(ResourcesUri + "InputParameter.png", UriKind.Absolute));
      _property = new BitmapImage(new Uri(ResourcesUri + "Property.png", UriKind.Absolute));
      _readProperty = new BitmapImage(new Uri(ResourcesUri + "ReadProperty.png", UriKind.Absolute));
      _writeProperty = new BitmapImage(new Uri(ResourcesUri + "WriteProperty.png", UriKind.Absolute));
      _field = new BitmapImage(new Uri(ResourcesUri + "Field.png", UriKind.Absolute));
      _readField = new BitmapImage(new Uri(ResourcesUri + "ReadField.png", UriKind.Absolute));
      _writeField = new BitmapImage(new Uri(ResourcesUri + "WriteField.png", UriKind.Absolute));
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Parameters are tested first; an object that is neither a parameter nor a property yields
      // null, which leaves the bound slot empty.
      var param = value as ReferenceEventParameter;

      if (param == null)
      {
        var prop = value as ReferenceEventProperty;

        if (prop == null)
        {
          return null;
        }

        return ConvertProperty(prop);
      }

      return ConvertParameter(param);
    }

    /// <summary>
    /// Chooses the field or property family from IsField, then the icon by access. Read and write
    /// gives the plain icon and read only gives the read icon; anything else, including neither
    /// readable nor writable, falls to the write icon.
    /// </summary>
    object ConvertProperty(ReferenceEventProperty prop)
    {
      BitmapImage img;
      if (prop.IsField)
      {
        if (prop.CanRead && prop.CanWrite)
        {
          img = _field;
        }
        else if (prop.CanRead)
        {
          img = _readField;
        }
        else
        {
          img = _writeField;
        }
      }
      else
      {
        if (prop.CanRead && prop.CanWrite)
        {
          img = _property;
        }
        else if (prop.CanRead)
        {
          img = _readProperty;
        }
        else
        {
          img = _writeProperty;
        }
      }
      return new Image() { Source = img };
    }

    static object ConvertParameter(ReferenceEventParameter param)
    {
      BitmapImage img;

      // The return-parameter type is tested before the direction flags, so a return value gets its
      // own icon whatever IsIn and IsOut say. After that, IsIn plus IsOut means ref and IsOut
      // alone means out; every other case, including no flags set, shows as input.
      if (param is ReferenceEventReturnParameter)
      {
        img = _returnValueImage;
      }
      else if (param.IsIn && param.IsOut)
      {
        img = _refParameterImage;
      }
      else if (param.IsOut)
      {
        img = _outParameterImage;
      }
      else
      {
        img = _inParameterImage;
      }
      // A new Image is built per call because a WPF element can have only one visual parent, while
      // the bitmap source itself can be shared.
      return new Image() { Source = img };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
