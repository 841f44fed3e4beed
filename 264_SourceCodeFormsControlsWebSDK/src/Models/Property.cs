/*
 * Describes one control property for XML serialization as a Prop element, with most fields as
 * attributes and with Value and InitialValue as child elements. The nullable flags
 * AttributeBehavior, ReadOnly, RefreshDisplay and Mappable are hidden from the serializer and are
 * written through string wrapper properties. As a result, an unset flag produces no attribute, and
 * an unparsable attribute reads back as unset. FromControlTypeProperty builds a minimal instance
 * from a ControlTypeProperty.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
    [XmlType(TypeName = "Prop")]
    public class Property
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("friendlyname")]
        public string FriendlyName { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("category")]
        public string Category { get; set; }

        [XmlAttribute("attributeName")]
        public string AttributeName { get; set; }

        [XmlIgnore]
        public BehaviorTypeFlags? AttributeBehavior { get; set; }

        /// <summary>
        /// Returns null when AttributeBehavior is unset, which makes XmlSerializer omit the
        /// attribute; otherwise it returns the enum's ToString form.
        /// </summary>
        [XmlAttribute("attributeBehavior")]
        public string AttributeBehaviorString
        {
            get
            {
                if (AttributeBehavior == null)
                {
                    return null;
                }

                return AttributeBehavior.ToString();
            }

            set
            {
                BehaviorTypeFlags behaviorTypeFlags = BehaviorTypeFlags.Empty;
                // Enum.TryParse here is case-sensitive and also accepts numeric strings and
                // comma-separated member names. A null or unmatched value clears AttributeBehavior
                // instead of throwing.
                bool flag = Enum.TryParse(value, out behaviorTypeFlags);
                if (flag)
                {
                    AttributeBehavior = new BehaviorTypeFlags?(behaviorTypeFlags);
                    return;
                }
                AttributeBehavior = null;
            }
        }

        [XmlIgnore]
        public bool? ReadOnly { get; set; }

        [XmlAttribute("refreshdisplay")]
        public string RefreshDisplayString
        {
            get
            {
                if (RefreshDisplay == null)
                {
                    return null;
                }
                // Written in lowercase, so true becomes "true" rather than the "True" that
                // bool.ToString gives.
                return RefreshDisplay.Value.ToString().ToLower();
            }
            set
            {
                bool flag = false;
                // bool.TryParse accepts "true" or "false" in any letter case. Any other value,
                // including null, "1" or "yes", clears RefreshDisplay.
                bool flag2 = bool.TryParse(value, out flag);
                if (flag2)
                {
                    RefreshDisplay = new bool?(flag);
                    return;
                }
                RefreshDisplay = null;
            }
        }

        [XmlIgnore]
        public bool? Mappable { get; set; }

        [XmlIgnore]
        public bool? RefreshDisplay { get; set; }

        [XmlAttribute("propertyName")]
        public string PropertyName { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }

        [XmlAttribute("designerValidate")]
        public string DesignerValidate { get; set; }

        [XmlAttribute("ValidationPattern")]
        public string ValidationPattern { get; set; }

        [XmlAttribute("ValidationMessage")]
        public string ValidationMessage { get; set; }

        /// <summary>
        /// This is a plain bool rather than a nullable one, so unlike the flags it is always
        /// written, as false when it is not set.
        /// </summary>
        [XmlAttribute("ValidationMessageIsLiteral")]
        public bool ValidationMessageIsLiteral { get; set; }

        [XmlAttribute("inputlength")]
        public string InputLength { get; set; }

        [XmlAttribute("setFunction")]
        public string SetFunction { get; set; }

        [XmlAttribute("DesignerSet")]
        public string DesignerSet { get; set; }

        [XmlAttribute("getDropItemsFunction")]
        public string GetDropItemsFunction { get; set; }

        [XmlAttribute("SelectionValue")]
        public string SelectionValue { get; set; }

        [XmlAttribute("SelectionText")]
        public string SelectionText { get; set; }

        [XmlElement("InitialValue")]
        public string InitialValue { get; set; }

        [XmlAttribute("mappable")]
        public string MappableString
        {
            get
            {
                if (Mappable == null)
                {
                    return null;
                }

                return Mappable.Value.ToString().ToLower();
            }

            set
            {
                bool flag = false;
                // Parsed the same way as RefreshDisplayString, so an unparsable value such as "1"
                // leaves Mappable null.
                bool flag2 = bool.TryParse(value, out flag);
                if (flag2)
                {
                    Mappable = new bool?(flag);
                    return;
                }
                Mappable = null;
            }
        }

        [XmlAttribute("InitializeServerControl")]
        public string InitializeServerControl { get; set; }

        [XmlAttribute("ClearServerControl")]
        public string ClearServerControl { get; set; }

        [XmlAttribute("ServerControl")]
        public string ServerControl { get; set; }

        [XmlAttribute("ReadOnly")]
        public string ReadOnlyString
        {
            get
            {
                if (ReadOnly == null)
                {
                    return null;
                }
                return ReadOnly.Value.ToString().ToLower();
            }
            set
            {
                bool flag = false;
                // Uses the same lowercase round trip as the other flags: an attribute value of
                // "False" reads as false and is written back as "false".
                bool flag2 = bool.TryParse(value, out flag);
                if (flag2)
                {
                    ReadOnly = new bool?(flag);
                    return;
                }
                ReadOnly = null;
            }
        }

        [XmlAttribute("GetDisplay")]
        public string GetDisplay { get; set; }

        [XmlAttribute("serverControlType")]
        public string ServerControlType { get; set; }

        [XmlAttribute("GetSpinOptionsFunction")]
        public string GetSpinOptionsFunction { get; set; }

        [XmlAttribute("Visibility")]
        public string Visibility { get; set; }

        [XmlAttribute("ForProperty")]
        public string ForProperty { get; set; }

        /// <summary>
        /// Copies only three fields. The source ID goes to PropertyName rather than to ID, and
        /// every other member keeps its default.
        /// </summary>
        internal static Property FromControlTypeProperty(ControlTypeProperty prop)
        {
            return new Property
            {
                PropertyName = prop.ID,
                FriendlyName = prop.DisplayName,
                InitialValue = prop.InitialValue
            };
        }
    }
}
