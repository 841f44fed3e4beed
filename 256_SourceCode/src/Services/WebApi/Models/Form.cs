/*
 * Defines serializable form summaries and a form collection, plus plain types that carry a form's
 * definition with its views, parameters, states, sub-forms and sub-views. Form has both
 * XmlSerializer and data contract attributes; FormDefinition, ViewDefinition, FormState and
 * Parameter carry none, so they fall back on each serializer's defaults. FormState and Parameter
 * mostly have internal setters, so only this assembly fills them in, while Parameter's Guid and
 * Name stay publicly settable.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Forms.Management;
using System.Runtime.Serialization;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "Form", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
    [DataContract(Name = "Form", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Form
    {
        #region Properties

        /// <summary>
        /// A Guid id, unlike the int ids on categories and attachments; an unset form serializes
        /// Guid.Empty.
        /// </summary>
        [XmlElement(ElementName = "Id", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "Name", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "Name")]
        public String Name { get; set; }

        [XmlElement(ElementName = "DisplayName", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "DisplayName")]
        public String DisplayName { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "Description")]
        public String Description { get; set; }

        [XmlElement(ElementName = "CategoryPath", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "CategoryPath")]
        public String CategoryPath { get; set; }

        [XmlElement(ElementName = "Url", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "Url")]
        public String Url { get; set; }

        [XmlElement(ElementName = "IsApplication", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "IsApplication")]
        public bool IsApplication { get; set; }

        [XmlElement(ElementName = "IsOffline", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "IsOffline")]
        public bool IsOffline { get; set; }

        [XmlElement(ElementName = "HasProcesses", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "HasProcesses")]
        public bool HasProcesses { get; set; }

        /// <summary>
        /// SubForms is an interface type, which XmlSerializer cannot serialize, so XML leaves it
        /// out.
        /// </summary>
        [XmlIgnore]
        [XmlElement(ElementName = "SubForms", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "SubForms")]
        public IEnumerable<string> SubForms { get; set; }

        /// <summary>
        /// Non-nullable, so an unset modified date serializes as DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "ModifiedDate", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "ModifiedDate")]
        public DateTime ModifiedDate { get; set; }

        [XmlElement(ElementName = "ModifiedBy", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
        [DataMember(Name = "ModifiedBy")]
        public String ModifiedBy { get; set; }

        #endregion
    }

    /// <summary>
    /// Groups a form definition string with lists of its views, parameters and states and the names
    /// of its sub-forms and sub-views; each list stays null until a caller assigns it.
    /// </summary>
    public class FormDefinition
    {
        #region Properties

        public string FormDef { get; set; }

        public List<ViewDefinition> Views { get; set; }

        public List<Parameter> Params { get; set; }

        public List<FormState> States { get; set; }

        public List<string> SubForms { get; set; }

        public List<string> SubViews { get; set; }
        #endregion
    }

    /// <summary>
    /// One view's definition string and its parameters, the per-view counterpart of FormDefinition.
    /// </summary>
    public class ViewDefinition
    {
        #region Properties

        public string Def { get; set; }

        public List<Parameter> Params { get; set; }
        #endregion
    }

    /// <summary>
    /// Element type of Category.Forms; each Form serializes as a Form element inside
    /// FormCollection.
    /// </summary>
    [XmlRoot(ElementName = "FormCollection", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
    [CollectionDataContract(Name = "FormCollection", ItemName = "Form", Namespace = "http://schemas.k2.com/2013/web/rest/form.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class FormCollection : Collection<Form>
    {
    }

    /// <summary>
    /// Describes one form state by name, display name, description and Guid, with separate flags
    /// for base, default and attached states.
    /// </summary>
    public class FormState
    {
        #region Properties

        public string Description { get; internal set; }

        public string DisplayName { get; internal set; }

        public Guid Guid { get; internal set; }

        public bool IsAttached { get; internal set; }

        public bool IsBase { get; internal set; }

        public bool IsDefault { get; internal set; }

        public string Name { get; internal set; }
        #endregion
    }

    public class Parameter
    {
        #region Properties

        /// <summary>
        /// Typed by ParameterDataType from the forms management library.
        /// </summary>
        public ParameterDataType DataType { get; internal set; }

        public string DefaultValue { get; internal set; }

        public string DisplayName { get; internal set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }
        #endregion
    }
}
