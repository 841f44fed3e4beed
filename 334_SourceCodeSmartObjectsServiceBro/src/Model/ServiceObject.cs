/*
 * Models one service object of a service instance, filled either from an XML element by ReadXml or
 * from a database row by Parse, and compared by value. ReadXml takes name, type, version and
 * active from attributes, and metadata, properties, methods and associations from child elements.
 * Parse takes scalar columns and a Metadata from the same row, and starts Properties and Methods
 * as empty lists. Equals and GetCheckSum cover the same fields, and GetHashCode reuses the
 * checksum, so equal objects hash alike.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

using IEquatableExtensions = SourceCode.SmartObjects.ServiceBrokerStore.Extensions.IEquatableExtensions;

public class ServiceObject : IBaseXmlSerializable, IEquatable<ServiceObject>, ICheckSum
{
    /// <summary>
    /// Stays null when the XML element has no active attribute. Parse stores the column's nullable
    /// value as it is, without defaulting, and Equals treats null as different from false.
    /// </summary>
    public bool? Active { get; internal set; }

    public IList<ServiceObjectAssociation> Associations { get; internal set; }

    /// <summary>
    /// This and the other Metadata-backed views are read-only here and return null when no metadata
    /// element or row has been read.
    /// </summary>
    public string Description => this.Metadata?.Description;

    public string DisplayName => this.Metadata?.DisplayName;

    public IList<ServiceObjectMethod> Methods { get; internal set; }

    public string Name { get; internal set; }

    public IList<ServiceObjectProperty> Properties { get; internal set; }

    public Guid ServiceInstanceGuid { get; internal set; }

    public IEnumerable<ServiceKey> ServiceKeys => this.Metadata?.ServiceKeyCollection;

    public string Type { get; internal set; }

    public string Version { get; internal set; }

    internal Metadata Metadata { get; set; }

    public bool Equals(ServiceObject other)
    {
        if (other == null) return false;

        return
            ServiceInstanceGuid == other.ServiceInstanceGuid &&
            Name == other.Name &&
            Version == other.Version &&
            IEquatableExtensions.EqualsWithNullCheck(Metadata, other.Metadata) &&
            Active == other.Active &&
            Type == other.Type &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Properties, other.Properties) &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Methods, other.Methods) &&
            EnumerableExtensions.SequenceEqualWithNullCheck(Associations, other.Associations);
    }

    public override bool Equals(object other) => Equals(other as ServiceObject);

    /// <summary>
    /// Read it inside out: the innermost call hashes ServiceInstanceGuid into the seed 17, and each
    /// outer call folds in the next field in the same order that Equals compares them. Metadata
    /// goes through CheckSum and the three lists through CheckSumEnumerable.
    /// </summary>
    public int GetCheckSum() => CheckSumCode.CheckSumEnumerable(CheckSumCode.CheckSumEnumerable(CheckSumCode.CheckSumEnumerable(HashCode.Hash(HashCode.Hash(CheckSumCode.CheckSum(HashCode.Hash(HashCode.Hash(HashCode.Hash(17, ServiceInstanceGuid), Name), Version), Metadata), Active), Type), Properties), Methods), Associations);

    /// <summary>
    /// This uses the full checksum, so any field that Equals compares, including list contents,
    /// moves the hash. Objects that are equal therefore get equal hash codes.
    /// </summary>
    public override int GetHashCode() => GetCheckSum();

    public void ReadXml(XmlReader reader)
    {
        reader.ThrowIfNull(nameof(reader));

        // Attributes are read first, and the reader is then moved back to the element, because
        // IsEmptyElement and ReadStartElement need it positioned on the element node and not on an
        // attribute.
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
                    case "type":
                        this.Type = reader.Value;
                        break;
                    case "version":
                        this.Version = reader.Value;
                        break;
                    case "active":
                        // XmlConvert accepts true, false, 1 or 0 and throws FormatException for
                        // any other text.
                        this.Active = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            } while (reader.MoveToNextAttribute());
            reader.MoveToElement();
        }

        // A missing version attribute becomes an empty string, so under Equals this object matches
        // one read with version="" on that field.
        if (this.Version == null) this.Version = string.Empty;

        var elementName = reader.Name;

        // A self-closing element has no children and no end tag. ReadStartElement consumes it
        // whole, and entering the loop would read on into whatever follows it.
        if (reader.IsEmptyElement)
        {
            reader.ReadStartElement();
            return;
        }

        reader.ReadStartElement();

        // The loop runs until this element's own end tag. Every branch must move the reader past
        // the child it handles, and unknown children are skipped whole, so each pass advances.
        while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
        {
            switch (reader.Name)
            {
                case "metadata":
                    this.Metadata = reader.ReadObject<Metadata>();
                    break;
                case "properties":
                    this.Properties = reader.ReadCollection<ServiceObjectProperty>("property");
                    break;
                case "methods":
                    this.Methods = reader.ReadCollection<ServiceObjectMethod>("method");
                    break;
                case "associations":
                    this.Associations = reader.ReadCollection<ServiceObjectAssociation>("association");
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        reader.ReadEndElement();
    }

    /// <summary>
    /// Maps one row by column name. Associations is not set here, so it keeps its current value.
    /// </summary>
    internal void Parse(System.Data.IDataReader dataReader)
    {
        // A null column becomes Guid.Empty.
        this.ServiceInstanceGuid = dataReader.GetGuid("ServiceInstanceGUID").GetValueOrDefault();
        this.Name = dataReader.GetString("Name");
        this.Version = dataReader.GetString("Version");
        this.Metadata = new Metadata();
        this.Metadata.Parse(dataReader);
        this.Active = dataReader.GetBoolean("Active");
        this.Type = dataReader.GetString("Type");
        this.Properties = new List<ServiceObjectProperty>();
        this.Methods = new List<ServiceObjectMethod>();
    }
}
