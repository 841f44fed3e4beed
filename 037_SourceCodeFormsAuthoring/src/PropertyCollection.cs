/*
 * Stores named string properties for a BaseObject parent, one entry per name, with names compared
 * ordinally and without regard to case. Typed Add, Set and Get methods convert bool, Guid and int
 * values to and from the stored strings, and a name value and a display value are kept alongside
 * each value. The string indexer is the core: Set goes through it, and assigning null removes the
 * entry. ReadXml merges Property elements into the current list. WriteXml emits non-empty values
 * as Property elements or as attributes, filtered by optional supported and ignored name lists.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
  [Serializable()]
  public sealed class PropertyCollection : BaseCollection<BaseObject, Property>
  {
    public PropertyCollection(BaseObject parent)
      : base(parent)
    {
    }

    #region Public Indexers

    /// <summary>
    /// A missing name reads as null. Setting a value updates an existing entry or appends a new
    /// one, and setting null removes it; for example, this["width"] = null removes a stored
    /// "Width".
    /// </summary>
    public string this[string name]
    {
      get
      {
        if (GetItemIndexByName(name) != -1)
          return base[name].Value;
        else
          return null;
      }
      set
      {
        int index = GetItemIndexByName(name);

        if (value != null)
        {
          if (index != -1)
            base[name].Value = value;
          else
            Add(new Property(name, value));
        }
        else
        {
          if (index != -1)
            RemoveAt(index);
        }
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// bool.ToString stores "True" or "False"; GetBoolean lower-cases the text before parsing.
    /// </summary>
    public void Add(string name, bool value)
    {
      Property item = new Property(name, value.ToString(), null, null);
      Add(item);
    }

    public void Add(string name, bool value, string nameValue, string displayValue)
    {
      Property item = new Property(name, value.ToString(), nameValue, displayValue);
      Add(item);
    }

    public void Add(string name, Guid value)
    {
      Property item = new Property(name, value.ToString(), null, null);
      Add(item);
    }

    public void Add(string name, Guid value, string nameValue, string displayValue)
    {
      Property item = new Property(name, value.ToString(), nameValue, displayValue);
      Add(item);
    }

    /// <summary>
    /// Ints are written with the invariant culture.
    /// </summary>
    public void Add(string name, int value)
    {
      Property item = new Property(name, value.ToString(CultureInfo.InvariantCulture), null, null);
      Add(item);
    }

    public void Add(string name, int value, string nameValue, string displayValue)
    {
      Property item = new Property(name, value.ToString(CultureInfo.InvariantCulture), nameValue, displayValue);
      Add(item);
    }

    public void Add(string name, string value)
    {
      Property item = new Property(name, value, null, null);
      Add(item);
    }

    public void Add(string name, string value, string nameValue, string displayValue)
    {
      Property item = new Property(name, value, nameValue, displayValue);
      Add(item);
    }

    public bool GetBoolean(string name, bool defaultValue)
    {
      // XmlConvert.ToBoolean accepts only lower-case true/false or 1/0, hence ToLowerInvariant:
      // "True" becomes "true". Text that is not boolean throws FormatException instead of
      // returning the default.
      if (!String.IsNullOrEmpty(this[name]))
        return XmlConvert.ToBoolean(this[name].ToLowerInvariant());

      return defaultValue;
    }

    public int GetInt32(string name, int defaultValue)
    {
      int value;

      // A missing property (null), non-numeric text or a number outside the Int32 range all make
      // TryParse fail and yield defaultValue.
      if (Int32.TryParse(this[name], out value))
        return value;

      return defaultValue;
    }

    public Guid GetGuid(string name, Guid defaultValue)
    {
      Guid value;

      if (GuidHelper.TryParse(this[name], out value))
        return value;

      return defaultValue;
    }

    public string GetString(string name)
    {
      return GetString(name, null);
    }

    public string GetString(string name, string defaultValue)
    {
      // Falls back only when the entry is missing; a stored empty string is returned as it is.
      return this[name] ?? defaultValue;
    }

    public string GetDisplayValue(string name)
    {
      if (GetItemIndexByName(name) != -1)
        return base[name].DisplayValue;

      return null;
    }

    public string GetNameValue(string name)
    {
      if (GetItemIndexByName(name) != -1)
        return base[name].NameValue;

      return null;
    }

    /// <summary>
    /// Retreives the Property object
    /// </summary>
    /// <param name="name">Name of the property</param>
    /// <returns>a Property object</returns>
    public Property Get(string name)
    {
      // Uses the same case-insensitive match as GetItemIndexByName and returns the Property
      // itself, or null.
      foreach (var property in this)
      {
        if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
        {
          return property;
        }
      }
      return null;
    }

    public void Set(string name, bool value)
    {
      this[name] = value.ToString();
    }

    public void Set(string name, bool value, string nameValue, string displayValue)
    {
      // The value is set first, creating the entry if needed, and then the display and name values
      // are applied; empty ones leave the existing ones as they were.
      this[name] = value.ToString();

      SetDisplayValue(name, displayValue);

      SetNameValue(name, nameValue);
    }

    public void Set(string name, Guid value)
    {
      this[name] = value.ToString();
    }

    public void Set(string name, Guid value, string nameValue, string displayValue)
    {
      this[name] = value.ToString();

      SetDisplayValue(name, displayValue);

      SetNameValue(name, nameValue);
    }

    public void Set(string name, int value)
    {
      this[name] = value.ToString(CultureInfo.InvariantCulture);
    }

    public void Set(string name, int value, string nameValue, string displayValue)
    {
      this[name] = value.ToString(CultureInfo.InvariantCulture);

      SetDisplayValue(name, displayValue);

      SetNameValue(name, nameValue);
    }

    public void Set(string name, string value)
    {
      this[name] = value;
    }

    public void Set(string name, string value, string nameValue, string displayValue)
    {
      // With a null value the entry is first removed, and a non-empty display or name value then
      // recreates it with an empty value, for example Set("X", null, "n", "d") leaves X with value
      // "".
      this[name] = value;

      SetDisplayValue(name, displayValue);

      SetNameValue(name, nameValue);
    }

    public void SetDisplayValue(string name, string displayValue)
    {
      // A null or empty displayValue is ignored, so this cannot clear a display value; for a
      // missing name a new Property with empty value and name value is added.
      if (!String.IsNullOrEmpty(displayValue))
      {
        if (GetItemIndexByName(name) != -1)
          base[name].DisplayValue = displayValue;
        else
          Add(new Property(name, String.Empty, String.Empty, displayValue));
      }
    }

    public void SetNameValue(string name, string nameValue)
    {
      // Same rules as SetDisplayValue, applied to the name value.
      if (!String.IsNullOrEmpty(nameValue))
      {
        if (GetItemIndexByName(name) != -1)
          base[name].NameValue = nameValue;
        else
          Add(new Property(name, String.Empty, nameValue, String.Empty));
      }
    }

    public override int Add(Property item)
    {
      // A null item raises ArgumentException, and a name already present according to Contains
      // also throws, which keeps names unique.
      if (item == null)
        throw new ArgumentException(SR.GetString("ErrorArgumentNull", "item"));

      if (Contains(item.Name))
        throw new ArgumentException(SR.GetString("ErrorKeyAlreadyExists", "Property", item.Name));

      return base.Add(item);
    }

    public void Remove(string name)
    {
      int index = GetItemIndexByName(name);
      if (index != -1)
        RemoveAt(index);
    }

    #endregion

    #region Internal Methods

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Nothing is cleared first, so the properties read are merged into the existing ones.
      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals("Property"))
        {
          Property item = new Property();
          item.ReadXml(reader);

          // A same-named entry is removed and the one just read is appended, so the last
          // occurrence wins and moves to the end.
          if (Contains(item.Name))
            Remove(item.Name);

          Add(item);
        }
        else
        {
          reader.Skip();
        }
      }
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      WriteXml(writer, false, null, null);
    }

    internal void WriteXml(XmlWriter writer, bool asAttributes, IEnumerable<string> supportedProperties, IEnumerable<string> ignoredProperties)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      foreach (Property property in this)
      {
        // Properties with a null or empty value are never written.
        if (!String.IsNullOrEmpty(property.Value))
        {
          bool ignore;

          // supportedProperties is an allow list, where null means every name, and
          // ignoredProperties is then a deny list, both case-insensitive. For example, supported
          // {Width, Height} with ignored {height} writes only Width.
          if (supportedProperties == null)
          {
            ignore = false;
          }
          else
          {
            ignore = true;
            foreach (string name in supportedProperties)
            {
              if (name.Equals(property.Name, StringComparison.OrdinalIgnoreCase))
              {
                ignore = false;
                break;
              }
            }
          }

          if (!ignore && ignoredProperties != null)
          {
            foreach (string name in ignoredProperties)
            {
              if (name.Equals(property.Name, StringComparison.OrdinalIgnoreCase))
              {
                ignore = true;
                break;
              }
            }
          }

          if (!ignore)
          {
            if (asAttributes)
            {
              // Attribute mode writes name="value" on the current element and leaves out the name
              // and display values.
              writer.WriteAttributeString(property.Name, property.Value);
            }
            else
            {
              writer.WriteStartElement("Property");
              property.WriteXml(writer);
              writer.WriteEndElement();
            }
          }
        }
      }
    } 

    #endregion

    /// <summary>
    /// Ordinal and case-insensitive; this[i] is the base integer indexer, which returns a Property.
    /// </summary>
    protected override int GetItemIndexByName(string name)
    {
      for (int i = 0; i < Count; i++)
      {
        if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
        {
          return i;
        }
      }
      // Not found.
      return -1;
    }


  }
}
