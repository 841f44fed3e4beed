/*
 * Holds one named setting with its value and three optional flags, read from an XML element whose
 * attributes give the name and flags and whose content gives the value. The flags are nullable, so
 * an absent attribute stays distinct from false in Equals and the checksum. The explicit
 * ISettingKey members report a missing flag as false.
 */
using System;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SettingKey : IBaseXmlSerializable, ISettingKey, IEquatable<SettingKey>, ICheckSum
    {
        public bool? IsProtectedField { get; internal set; }

        public bool? HasProtectedValue { get; internal set; }

        public bool? IsRequired { get; internal set; }

        public string Name { get; internal set; }

        public string Value { get; internal set; }

        #region Explicit ISettingKey Implementation

        bool ISettingKey.IsProtectedField => IsProtectedField ?? false;

        bool ISettingKey.HasProtectedValue => HasProtectedValue ?? false;

        bool ISettingKey.IsRequired => IsRequired ?? false;

        #endregion

        #region Equatable

        /// <summary>
        /// Nullable flags compare by presence as well as value, so a key with IsRequired null does
        /// not equal one with IsRequired false.
        /// </summary>
        public bool Equals(SettingKey other)
        {
            if (other == null)
                return false;

            return Name == other.Name
                && Value == other.Value
                && IsRequired == other.IsRequired
                && IsProtectedField == other.IsProtectedField
                && HasProtectedValue == other.HasProtectedValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as SettingKey);
        }

        #endregion

        #region ICheckSum Implementation

        public int GetCheckSum()
        {
            // Chains HashCode.Hash from seed 17 through Name, Value and the three nullable flags.
            var result = HashCode.Hash(17, Name);
            result = HashCode.Hash(result, Value);
            result = HashCode.Hash(result, IsRequired);
            result = HashCode.Hash(result, IsProtectedField);
            return HashCode.Hash(result, HasProtectedValue);
        }

        /// <summary>
        /// Hashes the same fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return GetCheckSum();
        }

        #endregion

        #region IBaseXmlSerializable Implementation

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

                        case "isrequired":
                            // XmlConvert.ToBoolean, used here and for the two flags below, accepts
                            // true, false, 1 or 0 and throws a FormatException otherwise. A
                            // missing attribute leaves its flag null.
                            IsRequired = XmlConvert.ToBoolean(reader.Value);
                            break;

                        case "isprotectedfield":
                            IsProtectedField = XmlConvert.ToBoolean(reader.Value);
                            break;

                        case "hasprotectedvalue":
                            HasProtectedValue = XmlConvert.ToBoolean(reader.Value);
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
                // Each pass reads one content item into Value, so when several are present the
                // last one wins. Text or CDATA gives its string, and a child element gives its
                // full markup through ReadOuterXml. For example, content abc gives Value abc,
                // while a nested element gives that element's XML.
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    // Skips whitespace, comments and processing instructions so the type checks
                    // below see real content or the closing tag.
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    {
                        Value = reader.ReadContentAsString();
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        Value = reader.ReadOuterXml();
                    }
                }
                reader.ReadEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Copies all five fields, null flags included, into a new key.
        /// </summary>
        internal SettingKey Clone()
        {
            return new SettingKey { Name = Name, Value = Value, IsRequired = IsRequired, IsProtectedField = IsProtectedField, HasProtectedValue = HasProtectedValue };
        }
    }
}
