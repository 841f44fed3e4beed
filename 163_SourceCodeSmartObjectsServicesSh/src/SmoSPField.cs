/*
 * Wraps one SharePoint client field, or a field the service derives from it, as a plain set of
 * properties, and turns it into either a SmartObject service Property or a Field element in an XML
 * schema. The third constructor copies the values from the client Field and keeps that field in
 * SourceField. CreateServiceDefinedDefinition then reuses SourceField to derive a service-defined
 * variant, so it needs an instance built by that constructor. GetProperty calls the virtual
 * CreateProperty, which subclasses may override, and then applies the type mapping to its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using SourceCode.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    public class SmoSPField : ISmoSPField
    {
        private Context _context = null;
        private Microsoft.SharePoint.Client.Field _sourceField = null;
        /// <summary>
        /// When true, Title is set from the field's InternalName instead of its display title.
        /// InternalName and the Property name are the same either way.
        /// </summary>
        private bool _useInternalFieldNames = false;

        public Context Context { get { return _context; } }
        public Microsoft.SharePoint.Client.Field SourceField { get { return _sourceField; } }
        public bool UseInternalFieldNames { get { return _useInternalFieldNames; } }

        public Guid Id { get; set; }
        public string Title { get; set; }
        public string InternalName { get; set; }
        public string StaticName { get; set; }
        public string Description { get; set; }
        public bool Sealed { get; set; }
        public bool Hidden { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public string TypeAsString { get; set; }
        public bool ServiceDefined { get; set; }

        public SmoSPField() { }

        /// <summary>
        /// Leaves SourceField null. A field built this way reports hassourcefield as false and must
        /// not go through CreateServiceDefinedDefinition, which reads the source field.
        /// </summary>
        public SmoSPField(Context context, bool useInternalFieldNames)
        {
            _context = context;
            _useInternalFieldNames = useInternalFieldNames;
        }

        public SmoSPField(Microsoft.SharePoint.Client.Field field, Context context, bool useInternalFieldNames)
            : this(context, useInternalFieldNames)
        {
            _sourceField = field;

            this.Id = field.Id;
            // The display title is either the internal name or, through getFieldTitle, the field
            // title plus any AuthoringInfo suffix.
            this.Title = useInternalFieldNames ? field.InternalName : this.getFieldTitle(field);
            this.InternalName = field.InternalName;
            this.StaticName = field.StaticName;
            this.Description = field.Description;
            this.Sealed = field.Sealed;
            this.Hidden = field.Hidden;
            this.Required = field.Required;
            this.ReadOnly = field.ReadOnlyField;
            this.TypeAsString = field.TypeAsString;
            this.ServiceDefined = false;
        }

        /// <summary>
        /// Turns a copy of a source field into a derived field by adding suffixes to its names. For
        /// example, InternalName Author with internalNamePostfix _Id becomes Author_Id, and
        /// StaticName is overwritten with that same value. Title is rebuilt from the source field
        /// on each call, but InternalName grows with every call, so call this once per instance.
        /// </summary>
        public virtual void CreateServiceDefinedDefinition(string titlePostfix, string internalNamePostfix, string typeAsString)
        {
            this.Title = UseInternalFieldNames ? this._sourceField.InternalName + internalNamePostfix : getFieldTitle(this._sourceField) + titlePostfix;
            this.StaticName = this.InternalName = this.InternalName + internalNamePostfix;            
            this.TypeAsString = typeAsString;
            this.ServiceDefined = true;
        }

        public Property GetProperty()
        {
            Property property = this.CreateProperty();
            ServiceObjectHelper.AssignTypeMapping(property);
            return property;
        }

        #region Internal Methods
        internal virtual Property CreateProperty()
        {
            Property property = new Property()
            {
                Name = this.InternalName,
                Type = this.TypeAsString,
                MetaData =
                {
                    DisplayName = this.Title,
                    Description = this.Description
                }
            };

            // These keys carry the field flags along with the property. hassourcefield is true
            // only for instances built from a client Field.
            property.MetaData.ServiceProperties.Add("hidden", this.Hidden);
            property.MetaData.ServiceProperties.Add("readonly", this.ReadOnly);
            property.MetaData.ServiceProperties.Add("required", this.Required);
            property.MetaData.ServiceProperties.Add("sealed", this.Sealed);
            property.MetaData.ServiceProperties.Add("servicedefined", this.ServiceDefined);
            property.MetaData.ServiceProperties.Add("SPField.Type", this.TypeAsString);
            property.MetaData.ServiceProperties.Add("hassourcefield", (SourceField != null));

            return property;
        }

        /// <summary>
        /// Looks through every Field element in the field's SchemaXml, including the root, and
        /// appends the first AuthoringInfo attribute it finds to the title with a space. For
        /// example, title Created with AuthoringInfo (x) gives Created (x). Without such an
        /// attribute the plain title is returned, and malformed SchemaXml makes XDocument.Parse
        /// throw.
        /// </summary>
        internal string getFieldTitle(Microsoft.SharePoint.Client.Field field)
        {
            IEnumerable<XAttribute> attributes = XDocument.Parse(field.SchemaXml)
                .Descendants("Field")
                .Where(fieldValue => fieldValue.Attributes("AuthoringInfo").Count() > 0)                
                .Select(fieldValue => fieldValue.Attributes("AuthoringInfo").First());

            string result = field.Title;
            if (attributes.Count() > 0)
            {
                result = result + " " + attributes.First().Value;
            }

            return result;
        }

        /// <summary>
        /// Writes this field as one Field element under xFields. schema must be the document that
        /// owns xFields, because XmlNode.AppendChild rejects nodes created by another document.
        /// Booleans are written as True or False, and Id uses the default Guid format.
        /// </summary>
        public virtual void DiscoverSchema(System.Xml.XmlDocument schema, System.Xml.XmlElement xFields)
        {
            System.Xml.XmlElement fieldElement = schema.CreateElement("Field");
            fieldElement.SetAttribute("staticname", this.StaticName);
            fieldElement.SetAttribute("internalname", this.InternalName);
            fieldElement.SetAttribute("type", this.TypeAsString);
            fieldElement.SetAttribute("description", this.Description);
            fieldElement.SetAttribute("hidden", this.Hidden.ToString());
            fieldElement.SetAttribute("id", this.Id.ToString());
            fieldElement.SetAttribute("readonly", this.ReadOnly.ToString());
            fieldElement.SetAttribute("required", this.Required.ToString());
            fieldElement.SetAttribute("sealed", this.Sealed.ToString());
            fieldElement.SetAttribute("title", this.Title);

            xFields.AppendChild(fieldElement);
        }
        #endregion
    }
}
