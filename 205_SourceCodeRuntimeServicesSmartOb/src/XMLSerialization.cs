/*
 * Provides the XML text serialization base for objects and their collections. Items derive from
 * ContainerXmlTextSerializable, and collections derive from CollectionBaseXmlTextSerializable. A
 * collection stamps every inserted item with its own parent as the item's Container. XMLHelper
 * holds the shared plumbing. FromXml wraps a string in an XmlTextReader and calls the object's
 * ReadXml. ToXml calls WriteXml into a string. ReadCollectionXml walks a wrapper element, creating
 * one item of the collection's item type per child and letting that item read itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

#region IXMLTextSerialization

#region ContainerXMLTextSerializable

/// <summary>
/// Base for serializable items. It carries the Guid and Name that the collection indexers search on
/// and the owning object set by the collection.
/// </summary>
public abstract class ContainerXmlTextSerializable : IXmlTextSerialization
{
    #region Variables

    // Contains the guid of the object
    private Guid _guid = Guid.Empty;

    // Contains the container/parent object
    private ContainerXmlTextSerializable _container;

    // Contains the name of the instance
    private string _name = string.Empty;

    #endregion

    #region Properties

    /// <summary>
    /// Set by CollectionBaseXmlTextSerializable.InsertItem to the collection's Parent. It therefore
    /// points at the owning object, not at the collection that holds the item.
    /// </summary>
    public ContainerXmlTextSerializable Container { get => _container; set => _container = value; }

    public string DisplayName
    {
        get => ToString();
        // For IMetadata implementers the value goes to Metadata.DisplayName and Name stays
        // unchanged. Other objects store it in Name.
        set
        {
            if (this is IMetadata meta)
            {
                meta.Metadata.DisplayName = value;
            }
            else
            {
                Name = value;
            }
        }
    }

    public Guid Guid { get => _guid; set => _guid = value; }

    public string Name { get => _name; set => _name = value; }

    #endregion

    #region Public Methods

    public void FromXml(string strXml)
    {
        XMLHelper.FromXml(this, strXml);
    }

    /// <summary>
    /// This is also the DisplayName getter, so it returns the metadata display name for IMetadata
    /// objects and Name for the rest.
    /// </summary>
    public override string ToString()
    {
        if (this is IMetadata meta)
        {
            return meta.Metadata.DisplayName;
        }

        return Name;
    }

    public virtual string ToXml()
    {
        return XMLHelper.ToXml(this);
    }

    #endregion

    #region Abstract Methods

    public abstract void ReadXml(XmlTextReader reader);

    public abstract void WriteXml(XmlTextWriter writer);

    #endregion
}

#endregion

#region CollectionBaseXMLTextSerializable

/// <summary>
/// Base collection class for the ServiceBroker collection bases.
/// </summary>
/// <typeparam name="TItem"></typeparam>
/// <typeparam name="TParent"></typeparam>
public abstract class CollectionBaseXmlTextSerializable<TItem, TParent> : Collection<TItem>, IXmlTextSerialization where TItem : ContainerXmlTextSerializable where TParent : ContainerXmlTextSerializable
{
    #region Variables

    private TParent _parent;

    #endregion

    #region Abstract Methods

    public abstract void ReadXml(XmlTextReader reader);

    public abstract void WriteXml(XmlTextWriter writer);

    #endregion

    #region Conctructors

    /// <summary>
    /// A null parent throws a plain Exception that names the concrete collection type.
    /// </summary>
    public CollectionBaseXmlTextSerializable(TParent parent)
    {
        if (parent == null)
            throw new Exception("Parent can not be null for collection.  Type: " + GetType().ToString());

        _parent = parent;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Assigning a new Parent does not update the Container of items that were added earlier.
    /// </summary>
    public TParent Parent { get => _parent; set => _parent = value; }

    /// <summary>
    /// Scans the items in order and returns the first with a matching Guid, or null when none
    /// match.
    /// </summary>
    public TItem this[Guid guid] => this.Where(a => a.Guid == guid).FirstOrDefault();

    /// <summary>
    /// Matches names case-insensitively, so "customer" finds an item named "Customer". The first
    /// match wins, and null is returned when there is none.
    /// </summary>
    public TItem this[string name] => this.Where(a => string.Compare(a.Name, name, true) == 0).FirstOrDefault();

    #endregion

    #region Public Methods

    public void AddRange(IEnumerable<TItem> items)
    {
        // Each item goes through Add, so InsertItem sets its Container just as for single adds.
        foreach (TItem item in items)
            Add(item);
    }

    public void FromXml(string strXml)
    {
        XMLHelper.FromXml(this, strXml);
    }

    /// <summary>
    /// Find the item type to put inside the collection.
    /// </summary>
    /// <returns></returns>
    public Type GetItemType()
    {
        // ReadCollectionXml creates instances of exactly this type. Subclasses such as XML-typed
        // properties therefore need their own reading code.
        return typeof(TItem);
    }

    public string ToXml()
    {
        return XMLHelper.ToXml(this);
    }

    #endregion

    #region Override Methods

    /// <summary>
    /// Add and Insert both pass through here. Replacing an item with the int indexer goes through
    /// Collection&lt;T&gt;.SetItem instead, so it does not set Container.
    /// </summary>
    protected override void InsertItem(int index, TItem item)
    {
        item.Container = Parent;
        base.InsertItem(index, item);
    }

    #endregion
}

#endregion

public static class XMLHelper
{

    #region Public Methods

    public static ContainerXmlTextSerializable createNewObject(Type typeofObject)
    {
        // Creates an instance of the given type through its parameterless constructor, even when
        // that constructor is not public.
        object newObj = new();

        try
        {
            //Internal and Public are important for enabling object creation
            newObj = Activator.CreateInstance(typeofObject, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, null, null);
        }
        catch (Exception ex)
        {
            newObj = null;
            throw ex;
        }

        // The cast throws if the created type does not derive from ContainerXmlTextSerializable.
        return (ContainerXmlTextSerializable)newObj;
    }

    public static void FromXml(IXmlTextSerialization obj, string strXml)
    {
        // Null or empty input throws before any reader is created.
        if (string.IsNullOrEmpty(strXml))
        {
            throw new Exception("Error object not found");
        }
        try
        {
            using StringReader strReader = new(strXml);
            using XmlTextReader reader = new(strReader);
            // With no resolver, external resources such as DTDs or entity files referenced by the
            // input are not fetched.
            reader.XmlResolver = null;
            obj.ReadXml(reader);
        }
        catch (Exception ex)
        {
            var baseObject = obj as ContainerXmlTextSerializable;
            StringBuilder sb = new(string.Format("Deserialize error '{0}' '{1}' '{2}'", obj.GetType().ToString(), baseObject?.Name, ex.Message));
            throw new Exception(sb.ToString());
        }
    }

    /// <summary>
    /// Reads items into the list by creating one object of itemType per itemName element and
    /// calling its ReadXml. Items are appended, so existing entries are kept. With an empty
    /// colName, items are read from the current position with no wrapper to open or close. For
    /// example, "&lt;methods&gt;&lt;method/&gt;&lt;method/&gt;&lt;/methods&gt;" adds two items and
    /// leaves the reader after "&lt;/methods&gt;".
    /// </summary>
    public static void ReadCollectionXml(string colName, string itemName, XmlTextReader reader, IList container, Type itemType)
    {
        //don't advance the reader until we know we are working with a ServiceInstanceCollection element. 
        //This behavior is not ideal, but necessary with how the xml serialization has been coded for this hierarchy.
        if (reader.IsStartElement(colName) || colName == string.Empty)
        {
            if (colName == string.Empty || !reader.IsEmptyElement)//empty collection sometimes are coming back with attributes, so we ignore checking for attributeCount
            {
                if (colName != string.Empty)
                    reader.ReadStartElement();

                // An empty element with no attributes at this position is skipped instead of being
                // read as an item.
                if (reader.IsEmptyElement && reader.AttributeCount <= 0)
                {
                    reader.Skip();
                }
                else
                {
                    while (reader.IsStartElement(itemName))
                    {
                        // The position is recorded so that an item whose ReadXml consumes nothing
                        // is caught below instead of looping forever.
                        int startPosition = reader.LinePosition;
                        int startNumber = reader.LineNumber;

                        ContainerXmlTextSerializable item = createNewObject(itemType);
                        // The item is added before it reads, so its Container is set first.
                        container.Add(item);

                        item.ReadXml(reader);

                        if (startPosition == reader.LinePosition && startNumber == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop: {0}", itemType.ToString()));
                        }
                    }
                }

                // The reader must now be on the wrapper's end tag, or ReadEndElement throws.
                if (colName != string.Empty)
                    reader.ReadEndElement();
            }
            else
            {
                // An empty wrapper such as "<methods/>" is skipped, even if it has attributes, and
                // nothing is added.
                reader.Skip();
            }
        }
    }

    /// <summary>
    /// Writes the object with a default XmlTextWriter, with no document declaration and no
    /// indentation, and returns the text that was produced.
    /// </summary>
    public static string ToXml(IXmlTextSerialization obj)
    {
        using StringWriter outStream = new();
        using XmlTextWriter writer = new(outStream);
        obj.WriteXml(writer);
        return outStream.ToString();
    }

    #endregion
}

#endregion
