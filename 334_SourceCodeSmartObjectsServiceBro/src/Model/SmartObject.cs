/*
 * Models a SmartObject definition that is filled from XML by ReadXml or from a database row by
 * Parse, then compared and checksummed by value. ReadXml reads scalar attributes, then child
 * sections for metadata, types, properties, methods, nested default method names, lookup and
 * associations. Parse reads plain columns plus embedded lookup and types XML, and starts
 * properties, methods and associations as empty lists. Description, display name and service keys
 * live in an internal Metadata that each setter creates on first use. Equality compares values,
 * while hashing uses only Guid.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore.Model;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

using IEquatableExtensions = SourceCode.SmartObjects.ServiceBrokerStore.Extensions.IEquatableExtensions;

public class SmartObject : IBaseXmlSerializable, IEquatable<SmartObject>, ICheckSum
{
    /// <summary>
    /// Null until ReadXml finds an associations element, Parse runs or AddAssociation is called.
    /// Equals and GetCheckSum do not look at it.
    /// </summary>
    public ICollection<SmartObjectAssociation> Associations { get; internal set; }

    public bool CreatedFromLocal { get; internal set; }

    /// <summary>
    /// The getter returns null while there is no Metadata. The setter creates an empty Metadata
    /// first, and from then on that Metadata takes part in Equals and GetCheckSum.
    /// </summary>
    public string Description
    {
        get => this.Metadata?.Description;
        set
        {
            if (this.Metadata == null) this.Metadata = new Metadata();
            this.Metadata.Description = value;
        }
    }

    /// <summary>
    /// These stay empty until ReadDefaultMethods or Parse sets them. Equals compares them as plain
    /// strings, so an empty string and null count as different.
    /// </summary>
    public string DefaultMethodList { get; internal set; } = string.Empty;

    public string DefaultMethodRead { get; internal set; } = string.Empty;

    public string DefaultMethodReport { get; internal set; } = string.Empty;

    public string DisplayName
    {
        get => this.Metadata?.DisplayName;
        set
        {
            if (this.Metadata == null) this.Metadata = new Metadata();
            this.Metadata.DisplayName = value;
        }
    }

    /// <summary>
    /// Setting replaces the whole key set held in Metadata. AddServiceKey adds a single key
    /// instead.
    /// </summary>
    public IEnumerable<ServiceKey> ServiceKeys
    {
        get => this.Metadata?.ServiceKeyCollection;
        internal set
        {
            if (this.Metadata == null) this.Metadata = new Metadata();
            this.Metadata.ReplaceServiceKeys(value);
        }
    }

    public Guid Guid { get; internal set; }

    /// <summary>
    /// The row id that the property and method rows of the same read point back to.
    /// </summary>
    public int ID { get; internal set; }

    public bool IsExtendible { get; internal set; }

    public Lookup Lookup { get; internal set; }

    public SmartObjectMode Mode { get; internal set; }

    public string Name { get; internal set; }

    /// <summary>
    /// Unlike Properties, this starts as an empty list, so it is non-null on a new object until
    /// ReadXml assigns whatever ReadCollection returns.
    /// </summary>
    public IList<SmartObjectMethod> Methods { get; internal set; } = new List<SmartObjectMethod>();

    public IList<SmartObjectProperty> Properties { get; internal set; }

    public IEnumerable<SmartObjectType> Types { get; internal set; }

    /// <summary>
    /// Parse reads this column as a 32-bit integer and widens it to long, while ReadXml accepts any
    /// 64-bit value.
    /// </summary>
    public long Version { get; internal set; }

    public string CreatedBy { get; internal set; }

    /// <summary>
    /// Holds the ticks of the stored DateTime, or null when the column is null. 10,000,000 ticks
    /// make one second.
    /// </summary>
    public long? CreateDate { get; internal set; }

    public string ModifiedBy { get; internal set; }

    public long? ModifiedDate { get; internal set; }

    public string CategoryPath { get; internal set; }

    internal Metadata Metadata { get; set; }

    /// <summary>
    /// Compares identity, flags, lookup, metadata, types, properties, methods and the three default
    /// method names. ID, Associations, the created and modified fields and CategoryPath take no
    /// part.
    /// </summary>
    public bool Equals(SmartObject other)
    {
        if (other == null) return false;

        return
            Name == other.Name &&
            Guid == other.Guid &&
            Version == other.Version &&
            IsExtendible == other.IsExtendible &&
            Mode == other.Mode &&
            CreatedFromLocal == other.CreatedFromLocal &&
            IEquatableExtensions.EqualsWithNullCheck(Lookup, other.Lookup) &&
            IEquatableExtensions.EqualsWithNullCheck(Metadata, other.Metadata) &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Types, other.Types) &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Properties, other.Properties) &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Methods, other.Methods) &&
            DefaultMethodRead == other.DefaultMethodRead &&
            DefaultMethodList == other.DefaultMethodList &&
            DefaultMethodReport == other.DefaultMethodReport;
    }

    public override bool Equals(object other) => Equals(other as SmartObject);

    /// <summary>
    /// Read it inside out: the seed 17 takes Name first, and each outer call folds in one more
    /// field. Types, which are enum values, go through HashEnumerable rather than
    /// CheckSumEnumerable. Version is compared by Equals but is not folded in here, so two objects
    /// that differ only in Version share a checksum.
    /// </summary>
    public int GetCheckSum() => HashCode.Hash(HashCode.Hash(HashCode.Hash(CheckSumCode.CheckSumEnumerable(CheckSumCode.CheckSumEnumerable(HashCode.HashEnumerable(CheckSumCode.CheckSum(CheckSumCode.CheckSum(HashCode.Hash(HashCode.Hash(HashCode.Hash(HashCode.Hash(HashCode.Hash(17, Name), Guid), IsExtendible), Mode), CreatedFromLocal), Lookup), Metadata), Types), Properties), Methods), DefaultMethodRead), DefaultMethodList), DefaultMethodReport);

    /// <summary>
    /// Only Guid is hashed. Objects that Equals calls equal always share a Guid, so they share a
    /// hash code, and editing any other field leaves the hash unchanged.
    /// </summary>
    public override int GetHashCode() => HashCode.Hash(17, Guid);

    public void ReadXml(XmlReader reader)
    {
        reader.ThrowIfNull(nameof(reader));
        // Skips a declaration, comments and whitespace, so the reader sits on the element before
        // its attributes are read.
        reader.MoveToContent();

        if (reader.HasAttributes)
        {
            reader.MoveToFirstAttribute();
            do
            {
                switch (reader.Name)
                {
                    case "name":
                        this.Name = reader.Value;
                        break;
                    case "guid":
                        // XmlConvert.ToGuid and ToInt64 throw FormatException on malformed text.
                        // That ends the read, and fields already assigned keep their new values.
                        this.Guid = XmlConvert.ToGuid(reader.Value);
                        break;
                    case "version":
                        this.Version = XmlConvert.ToInt64(reader.Value);
                        break;
                    case "isextendible":
                        this.IsExtendible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "mode":
                        this.Mode = EnumLookupCache<SmartObjectMode>.Parse(reader.Value);
                        break;
                    case "createdfromlocal":
                        this.CreatedFromLocal = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            } while (reader.MoveToNextAttribute());
            reader.MoveToElement();
        }

        var elementName = reader.Name;

        if (reader.IsEmptyElement)
        {
            reader.ReadStartElement();
            return;
        }

        reader.ReadStartElement();

        // The loop stops at this element's own end tag. Each branch must leave the reader past its
        // child, and unknown children are skipped whole.
        while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
        {
            switch (reader.Name)
            {
                case "metadata":
                    this.Metadata = reader.ReadObject<Metadata>();
                    break;
                case "types":
                    // Each type name is parsed to SmartObjectType and collected into an array,
                    // which cannot grow. ReplaceTypes swaps in a List instead.
                    this.Types = reader.ReadNameCollection("type").Select(i => EnumLookupCache<SmartObjectType>.Parse(i)).ToArray();
                    break;
                case "properties":
                    this.Properties = reader.ReadCollection<SmartObjectProperty>("property");
                    break;
                case "methods":
                    this.Methods = reader.ReadCollection<SmartObjectMethod>("method");
                    break;
                // Default method names sit two levels down: defaults, then methods, then read,
                // list or report.
                case "defaults":
                    this.ReadDefaults(reader);
                    break;
                case "lookup":
                    this.Lookup = reader.ReadObject<Lookup>();
                    break;
                case "associations":
                    this.Associations = reader.ReadCollection<SmartObjectAssociation>("association");
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        reader.ReadEndElement();
    }

    internal void AddServiceKey(ServiceKey serviceKey)
    {
        if (this.Metadata == null) this.Metadata = new Metadata();
        this.Metadata.AddServiceKey(serviceKey);
    }

    /// <summary>
    /// Copies the values into a new list, enumerating them once, so later changes to the source
    /// sequence do not show here. A null argument makes AddRange throw ArgumentNullException.
    /// </summary>
    internal void ReplaceTypes(IEnumerable<SmartObjectType> values)
    {
        var types = new List<SmartObjectType>();
        types.AddRange(values);
        this.Types = types;
    }

    /// <summary>
    /// Reads the methods element inside defaults. A read, list or report child replaces the
    /// matching default name, and any other child is skipped.
    /// </summary>
    private void ReadDefaultMethods(XmlReader reader)
    {
        reader.ThrowIfNull(nameof(reader));
        var elementName = reader.Name;

        if (reader.IsEmptyElement)
        {
            reader.ReadStartElement();
            return;
        }

        reader.ReadStartElement();

        while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
        {
            switch (reader.Name)
            {
                case "read":
                    this.DefaultMethodRead = reader.ReadNameValue();
                    break;
                case "list":
                    this.DefaultMethodList = reader.ReadNameValue();
                    break;
                case "report":
                    this.DefaultMethodReport = reader.ReadNameValue();
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        reader.ReadEndElement();
    }

    /// <summary>
    /// Only a methods child is read, and everything else under defaults is skipped whole.
    /// </summary>
    private void ReadDefaults(XmlReader reader)
    {
        var elementName = reader.Name;

        if (reader.IsEmptyElement)
        {
            reader.ReadStartElement();
            return;
        }

        reader.ReadStartElement();

        while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
        {
            switch (reader.Name)
            {
                case "methods":
                    this.ReadDefaultMethods(reader);
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        reader.ReadEndElement();
    }

    internal void Parse(System.Data.IDataReader dataReader)
    {
        // nameof ties the column name to the property name, so renaming ID also changes the column
        // that is looked up. Null columns here become 0, Guid.Empty or false.
        this.ID = dataReader.GetInt32(nameof(this.ID)).GetValueOrDefault();
        this.Guid = dataReader.GetGuid("Guid").GetValueOrDefault();
        this.Name = dataReader.GetString("Name");
        this.Version = dataReader.GetInt32("Version").GetValueOrDefault();
        this.Metadata = new Metadata();
        this.Metadata.Parse(dataReader);
        this.IsExtendible = dataReader.GetBoolean("IsExtendible").GetValueOrDefault();

        // A mode that is null or not recognised leaves Mode unchanged, which on a new object is
        // the enum value zero.
        if (EnumLookupCache<SmartObjectMode>.TryParse(dataReader.GetString("Mode"), out var mode))
            this.Mode = mode;

        this.CreatedFromLocal = dataReader.GetBoolean("CreatedFromLocal").GetValueOrDefault();

        // Lookup is built only when the column holds text. A null or empty column leaves Lookup as
        // it was, null on a new object.
        var lookupXML = dataReader.GetString("LookupXML");
        if (!string.IsNullOrEmpty(lookupXML))
        {
            this.Lookup = new Lookup();
            XmlHelper.FromXml(this.Lookup.ReadXml, lookupXML);
        }

        // The types XML goes through the same name-collection reader and enum parsing as ReadXml,
        // so both paths yield an array of SmartObjectType.
        XmlHelper.FromXml(reader => this.Types = reader.ReadNameCollection("type").Select(i => EnumLookupCache<SmartObjectType>.Parse(i)).ToArray(), dataReader.GetString("TypesXML"));

        this.DefaultMethodList = dataReader.GetString("DefaultMethodList");
        this.DefaultMethodRead = dataReader.GetString("DefaultMethodRead");
        this.DefaultMethodReport = dataReader.GetString("DefaultMethodReport");

        this.CreatedBy = dataReader.GetString("CreatedBy");
        // Stored as ticks rather than as a DateTime, and a null column gives null.
        this.CreateDate = dataReader.GetDateTime("CreateDate")?.Ticks;
        this.ModifiedBy = dataReader.GetString("ModifiedBy");
        this.ModifiedDate = dataReader.GetDateTime("ModifiedDate")?.Ticks;

        this.CategoryPath = dataReader.GetString("CategoryPath");

        this.Associations = new List<SmartObjectAssociation>();

        this.Properties = new List<SmartObjectProperty>();

        this.Methods = new List<SmartObjectMethod>();
    }

    /// <summary>
    /// Creates the collection on first use and then adds the association without checking for
    /// duplicates.
    /// </summary>
    internal void AddAssociation(SmartObjectAssociation smartObjectAssociation)
    {
        if (this.Associations == null)
            this.Associations = new List<SmartObjectAssociation>();
        this.Associations.Add(smartObjectAssociation);
    }
}
