/*
 * Models a service type and fills it either from a database row through Parse or from XML through
 * ReadXml. ReadXml's private helpers walk the config subtree (assembly, serviceintegration,
 * defaults) and set the same properties that Parse reads from columns. In the database path the
 * default service authentications arrive as an XML string column, which ReadDefaults passes to
 * XmlHelper.FromXml. Equals and GetCheckSum cover the identity and configuration fields but not
 * ServiceInstances. Clone copies either identity alone or identity plus configuration, depending
 * on the option flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceType : IBaseXmlSerializable, IServiceType, IEquatable<ServiceType>, ICheckSum
    {
        public string AssemblyLocation { get; internal set; }

        public string ConfigData { get; internal set; }

        public string ConfigForm { get; internal set; }

        public IEnumerable<ServiceAuthentication> DefaultServiceAuthentications { get; internal set; }

        public string Description { get; internal set; }

        public string DisplayName { get; internal set; }

        public Guid Guid { get; internal set; }

        public bool IsFeature { get; internal set; }

        public string Name { get; internal set; }

        public IEnumerable<ServiceInstance> ServiceInstances { get; internal set; }

        public string TypeFullName { get; internal set; }

        #region Equatable

        /// <summary>
        /// Compares every identity and configuration field, with the authentication lists going
        /// through SequenceEqualWithNullCheck. ServiceInstances is left out, so two types with
        /// different instance lists still compare equal.
        /// </summary>
        public bool Equals(ServiceType other)
        {
            if (other == null)
                return false;

            return Guid == other.Guid
                && Name == other.Name
                && DisplayName == other.DisplayName
                && Description == other.Description
                && AssemblyLocation == other.AssemblyLocation
                && TypeFullName == other.TypeFullName
                && ConfigForm == other.ConfigForm
                && ConfigData == other.ConfigData
                && DefaultServiceAuthentications.SequenceEqualWithNullCheck(other.DefaultServiceAuthentications)
                && IsFeature == other.IsFeature;
        }

        /// <summary>
        /// A null or non-ServiceType argument becomes null through the as cast, so the result is
        /// false.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as ServiceType);
        }

        #endregion

        #region ICheckSum Implementation

        /// <summary>
        /// Folds the same fields that Equals compares into one value. It starts from seed 17 and
        /// feeds each intermediate result into the next HashCode.Hash call. The authentication list
        /// is first reduced to a single value by CheckSumCode.CheckSumEnumerable, starting from
        /// CheckSumCode.Start.
        /// </summary>
        public int GetCheckSum()
        {
            var result = HashCode.Hash(17, Guid);
            result = HashCode.Hash(result, Name);
            result = HashCode.Hash(result, DisplayName);
            result = HashCode.Hash(result, Description);
            result = HashCode.Hash(result, AssemblyLocation);
            result = HashCode.Hash(result, TypeFullName);
            result = HashCode.Hash(result, ConfigForm);
            result = HashCode.Hash(result, ConfigData);
            result = HashCode.Hash(result, CheckSumCode.CheckSumEnumerable(CheckSumCode.Start, DefaultServiceAuthentications));
            return HashCode.Hash(result, IsFeature);
        }

        /// <summary>
        /// Hashes Guid, which Equals also compares, so equal instances share a hash code. The
        /// checksum is not used, as its default authentications count HasPassword, which Equals
        /// leaves out.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Hash(17, Guid);
        }

        #endregion

        #region IBaseXmlSerializable Implementation

        /// <summary>
        /// Reads the name and guid attributes, then the child elements up to this element's own end
        /// tag. Unknown children are skipped whole, and each case consumes its element, which is
        /// what lets the loop advance.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            Name = reader.Value;
                            break;

                        case "guid":
                            // XmlConvert.ToGuid throws a FormatException on text that is not a
                            // valid guid, which aborts the whole read.
                            Guid = XmlConvert.ToGuid(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Returns from the last attribute to the element node, since IsEmptyElement and
                // ReadStartElement below must be called on the element itself.
                reader.MoveToElement();
            }

            // Captures the element name so the loop stops only at this element's end tag.
            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                // A self-closing element has no separate end tag, so ReadStartElement alone
                // consumes it and ReadEndElement must not run.
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "metadata":
                            // Because of the null-conditional reads, a null Metadata result sets
                            // both DisplayName and Description to null rather than keeping their
                            // old values.
                            var metadata = reader.ReadObject<Metadata>();
                            DisplayName = metadata?.DisplayName;
                            Description = metadata?.Description;
                            break;

                        case "config":
                            ReadConfig(reader);
                            break;

                        case "serviceinstances":
                            // A later serviceinstances element replaces the collection read from
                            // an earlier one.
                            ServiceInstances = reader.ReadCollection<ServiceInstance>("serviceinstance");
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Always copies Guid, Name, DisplayName and Description. AssemblyLocation, TypeFullName,
        /// ConfigForm, ConfigData, the authentications and IsFeature are copied only when the
        /// Config flag is set; otherwise they keep their defaults, null and false. ServiceInstances
        /// is never copied. Each authentication goes through its own Clone into a new array, and a
        /// null list stays null.
        /// </summary>
        internal ServiceType Clone(ServiceTypeCloneOption option)
        {
            var clone = new ServiceType
            {
                Guid = Guid,
                Name = Name,
                DisplayName = DisplayName,
                Description = Description
            };
            if (option.HasFlag(ServiceTypeCloneOption.Config))
            {
                clone.AssemblyLocation = AssemblyLocation;
                clone.TypeFullName = TypeFullName;
                clone.ConfigForm = ConfigForm;
                clone.ConfigData = ConfigData;
                clone.DefaultServiceAuthentications = DefaultServiceAuthentications?.Select(i => i.Clone()).ToArray();
                clone.IsFeature = IsFeature;
            }
            return clone;
        }

        /// <summary>
        /// Maps one data reader row onto the properties. Null Guid and IsFeature columns fall back
        /// to Guid.Empty and false, and the authentications column holds XML that ReadDefaults
        /// parses.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            Guid = dataReader.GetGuid("Guid") ?? default;
            Name = dataReader.GetString("Name");
            DisplayName = dataReader.GetString("DisplayName");
            Description = dataReader.GetString("Description");

            AssemblyLocation = dataReader.GetString("AssemblyLocation");
            TypeFullName = dataReader.GetString("TypeFullName");
            ConfigForm = dataReader.GetString("ConfigForm");
            ConfigData = dataReader.GetString("ConfigData");
            ReadDefaults(dataReader.GetString("DefaultServiceAuthenticationsXML"));
            IsFeature = dataReader.GetBoolean("IsFeature") ?? default;
        }

        internal void ReadDefaults(string xml)
        {
            // Null or empty text returns early, leaving DefaultServiceAuthentications at its
            // current value instead of clearing it.
            if (string.IsNullOrEmpty(xml))
                return;

            Tools.XmlHelper.FromXml(ReadDefaults, xml);
        }

        /// <summary>
        /// Takes AssemblyLocation from the path attribute and TypeFullName from the class
        /// attribute. Skip then consumes the whole element, ignoring any children.
        /// </summary>
        private void ReadAssembly(XmlReader reader)
        {
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "path":
                            AssemblyLocation = reader.Value;
                            break;

                        case "class":
                            TypeFullName = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            reader.Skip();
        }

        /// <summary>
        /// Dispatches the config element's children to the assembly, serviceintegration and
        /// defaults readers. Each reader consumes its own element, so the loop resumes at the next
        /// sibling.
        /// </summary>
        private void ReadConfig(XmlReader reader)
        {
            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "assembly":
                            ReadAssembly(reader);
                            break;

                        case "serviceintegration":
                            ReadServiceIntegration(reader);
                            break;

                        case "defaults":
                            ReadDefaults(reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads a defaults element. A serviceauthentications child replaces
        /// DefaultServiceAuthentications with the collection read from it, and a later such child
        /// overwrites an earlier one.
        /// </summary>
        private void ReadDefaults(XmlReader reader)
        {
            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "serviceauthentications":
                            DefaultServiceAuthentications = reader.ReadCollection<ServiceAuthentication>("serviceauthentication");
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Sets ConfigForm and IsFeature from attributes, then ConfigData from a configdata child.
        /// XmlConvert.ToBoolean accepts only true, false, 1 and 0, so an isfeature value such as
        /// yes throws a FormatException.
        /// </summary>
        private void ReadServiceIntegration(XmlReader reader)
        {
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "configform":
                            ConfigForm = reader.Value;
                            break;

                        case "isfeature":
                            IsFeature = XmlConvert.ToBoolean(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "configdata":
                            // ReadElementString returns the text of a text-only element and moves
                            // past it. A configdata element that contains child elements makes it
                            // throw an XmlException.
                            ConfigData = reader.ReadElementString();
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }
    }
}
