/*
 * Describes one control property for XML serialization as a "Prop" element, where most settings
 * are attributes and Value and InitialValue are child elements. Tri-state settings are stored as
 * nullable bool or BehaviorTypeFlags properties that XmlSerializer ignores, and are exposed
 * through string wrapper attributes. A null wrapper makes XmlSerializer leave that attribute out,
 * so an unset setting is omitted rather than written as a default.
 */
using System;
using System.Xml.Serialization;
 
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

        /// <summary>
        /// The getter writes the bool in lowercase, so true becomes "true". The setter uses
        /// Boolean.TryParse, which ignores case, so "True" and "true" both parse. Null, empty or
        /// any other text such as "yes" sets RefreshDisplay back to null instead of throwing.
        /// </summary>
        [XmlAttribute("refreshdisplay")]
        public string RefreshDisplayString { 
            get
            {
                if (RefreshDisplay == null)
                {
                    return null;
                }
                return RefreshDisplay.Value.ToString().ToLower();
            }
            set
            {
                if (Boolean.TryParse(value, out bool _refreshdisplay))
                {
                    RefreshDisplay = _refreshdisplay;
                }
                else
                {
                    RefreshDisplay = null;
                }
            }
        }

        [XmlAttribute("propertyName")]
        public string PropertyName { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Enum.TryParse is case-sensitive here. It accepts a comma-separated list of flag names or
        /// a numeric string, and ToString turns a flag combination back into names joined by
        /// commas. Text that does not parse clears AttributeBehavior to null.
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
                if (Enum.TryParse(value,out BehaviorTypeFlags _attributeBehavior))
                {
                    AttributeBehavior = _attributeBehavior;
                }
                else
                {
                    AttributeBehavior = null;
                }

            }
        }

        [XmlAttribute("designerValidate")]
        public string DesignerValidate { get; set; }

        [XmlAttribute("ValidationPattern")]
        public string ValidationPattern { get; set; }

        [XmlAttribute("ValidationMessage")]
        public string ValidationMessage { get; set; }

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


        /// <summary>
        /// Uses the same lowercase round-trip as RefreshDisplayString. Unparseable text makes
        /// Mappable null, which leaves the attribute out when the object is written again.
        /// </summary>
        [XmlAttribute("mappable")]
        public string MappableString { 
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
                if (Boolean.TryParse(value, out bool _mappable))
                {
                    Mappable = _mappable;
                }
                else
                {
                    Mappable = null;
                }
            }
        }

        [XmlAttribute("InitializeServerControl")]
        public string InitializeServerControl { get; set; }

        [XmlAttribute("ClearServerControl")]
        public string ClearServerControl { get; set; }

        [XmlAttribute("ServerControl")]
        public string ServerControl { get; set; }

        /// <summary>
        /// Follows the same pattern for ReadOnly: "False" reads in as false and is written back as
        /// "false".
        /// </summary>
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
                if (Boolean.TryParse(value, out bool _readOnly))
                {
                    ReadOnly = _readOnly;
                }
                else
                {
                    ReadOnly = null;
                }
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
        /// This typed form is never serialized directly. Its only XML form is
        /// AttributeBehaviorString.
        /// </summary>
        [XmlIgnore]
        public BehaviorTypeFlags? AttributeBehavior { get; set; }

        [XmlIgnore]
        public bool? ReadOnly { get; set; }

        [XmlIgnore]
        public bool? Mappable { get; set; }

        [XmlIgnore]
        public bool? RefreshDisplay { get; set; }

        /// <summary>
        /// Unlike the nullable flags, this is a plain bool, so it defaults to false when the
        /// attribute is missing.
        /// </summary>
        [XmlAttribute("ValidationMessageIsLiteral")]
        public bool ValidationMessageIsLiteral { get; set; }

        /// <summary>
        /// The source ID goes into PropertyName, not ID. ID and all other attributes stay null, so
        /// they are left out of the serialized element.
        /// </summary>
        internal static Property FromControlTypeProperty(Management.ControlTypeProperty prop)
        {
            return new Property()
            {
                PropertyName = prop.ID,
                FriendlyName = prop.DisplayName,
                InitialValue = prop.InitialValue
            };
        }
    }
}
