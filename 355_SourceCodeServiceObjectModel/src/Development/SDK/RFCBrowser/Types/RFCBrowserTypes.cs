/*
 * Defines the row types the RFC browser returns, Function, Parameter and Fields, along with a
 * typed collection for each. Every row type derives from ServiceObjectModelStructure and tags each
 * property with the external name it maps to. Each collection's object name matches an
 * out-parameter tag in RFCBrowser. Each collection hides the base indexer with one that casts
 * InnerList entries to its row type, and reports that row type through GetElementType. Parameter
 * carries the same seven table-field properties as Fields, under the same tags, plus its own
 * parameter-specific ones.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;


namespace SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types
{
    #region Function
    /// <summary>
    /// Row type of the list that getRFCFunctions returns; the object name FUNCTIONS matches that
    /// method's out-parameter tag.
    /// </summary>
    [ServiceObjectModelObject("FUNCTIONS")]
    public class Function : ServiceObjectModelStructure
    {
        #region Init
        public Function()
        {
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Backing fields for the tagged properties below; they stay null until set.
        /// </summary>
        private string _name;
        private string _functionGroup;
        private string _application;
        private string _host;
        private string _description;
        #endregion
 
        #region Properties
        /// <summary>
        /// FUNCNAME and GROUPNAME are the same tags that getRFCFunctions uses for its name and
        /// group inputs.
        /// </summary>
        [ServiceObjectModelProperty("FUNCNAME", ServiceObjectModelTypes.Flat)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [ServiceObjectModelProperty("GROUPNAME", ServiceObjectModelTypes.Flat)]
        public string functionGroup
        {
            get { return _functionGroup; }
            set { _functionGroup = value; }
        }

        [ServiceObjectModelProperty("APPL", ServiceObjectModelTypes.Flat)]
        public string application
        {
            get { return _application; }
            set { _application = value; }
        }

        [ServiceObjectModelProperty("HOST", ServiceObjectModelTypes.Flat)]
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }

        [ServiceObjectModelProperty("STEXT", ServiceObjectModelTypes.Flat)]
        public string description
        {
            get { return _description; }
            set { _description = value; }
        }
        #endregion

    }

    /// <summary>
    /// The new indexer hides the base one and casts each InnerList entry to Function, so reading an
    /// entry of another type throws InvalidCastException.
    /// </summary>
    public class collectionFunc : ServiceObjectModelCollection
    {
        public new Function this[int index]
        {
            get { return (Function)InnerList[index]; }
            set { InnerList[index] = value; }
        }
        /// <summary>
        /// Reports Function as the element type to the base collection.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(Function);
        }
    }
    #endregion

    #region Parameter
    /// <summary>
    /// Row type of getFunctionInterface's PARAMS reply. After mergeParameter runs, each name
    /// appears at most once.
    /// </summary>
    [ServiceObjectModelObject("PARAMS")]
    public class Parameter : ServiceObjectModelStructure
    {
        #region Init
        public Parameter()
        {
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Backing fields; the string ones start as null and the int ones start as 0 until set.
        /// </summary>
        private string _parameterType;
        private string _name;
        private string _tableName;
        private string _fieldName;
        private string _AbapDataType;
        private int _position;
        private int _offset;
        private int _fieldLength;
        private int _decimals;
        private string _defaultValue;
        private string _description;
        private string _IsOptional;
        #endregion

        #region Properties
        /// <summary>
        /// mergeParameter overwrites this value with "C" when a name appears more than once.
        /// </summary>
        [ServiceObjectModelProperty("PARAMCLASS", ServiceObjectModelTypes.Flat)]
        public string parameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        /// <summary>
        /// mergeParameter matches duplicates on this value using case-sensitive string equality.
        /// </summary>
        [ServiceObjectModelProperty("PARAMETER", ServiceObjectModelTypes.Flat)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [ServiceObjectModelProperty("TABNAME", ServiceObjectModelTypes.Flat)]
        public string tableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        [ServiceObjectModelProperty("FIELDNAME", ServiceObjectModelTypes.Flat)]
        public string fieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// The EXID value is held as a raw string, with no conversion.
        /// </summary>
        [ServiceObjectModelProperty("EXID", ServiceObjectModelTypes.Flat)]
        public string AbapDataType
        {
            get { return _AbapDataType; }
            set { _AbapDataType = value; }
        }

        /// <summary>
        /// POSITION, OFFSET, INTLENGTH and DECIMALS are ints and read 0 when the reply does not set
        /// them.
        /// </summary>
        [ServiceObjectModelProperty("POSITION", ServiceObjectModelTypes.Flat)]
        public int position
        {
            get { return _position; }
            set { _position = value; }
        }

        [ServiceObjectModelProperty("OFFSET", ServiceObjectModelTypes.Flat)]
        public int offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        [ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
        public int fieldLength
        {
            get { return _fieldLength; }
            set { _fieldLength = value; }
        }

        [ServiceObjectModelProperty("DECIMALS", ServiceObjectModelTypes.Flat)]
        public int decimals
        {
            get { return _decimals; }
            set { _decimals = value; }
        }

        [ServiceObjectModelProperty("DEFAULT", ServiceObjectModelTypes.Flat)]
        public string defaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        [ServiceObjectModelProperty("PARAMTEXT", ServiceObjectModelTypes.Flat)]
        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Kept as a string rather than a bool, so callers must interpret whatever value the server
        /// sends.
        /// </summary>
        [ServiceObjectModelProperty("OPTIONAL", ServiceObjectModelTypes.Flat)]
        public string IsOptional
        {
            get { return _IsOptional; }
            set { _IsOptional = value; }
        }
 
        #endregion

    }

    /// <summary>
    /// Typed view over InnerList for Parameter rows; a non-Parameter entry throws
    /// InvalidCastException on read.
    /// </summary>
    public class collectionParameter : ServiceObjectModelCollection
    {
        public new Parameter this[int index]
        {
            get { return (Parameter)InnerList[index]; }
            set { InnerList[index] = value; }
        }
        /// <summary>
        /// Reports Parameter as the element type to the base collection.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(Parameter);
        }
    }
    #endregion

      #region Field
    /// <summary>
    /// Row type of getStructureDefinition's FIELDS reply. Its seven properties use the same tags as
    /// the matching Parameter properties.
    /// </summary>
    [ServiceObjectModelObject("FIELDS")]
    public class Fields : ServiceObjectModelStructure
    {
        #region Init
        public Fields()
        {
          
        }
        #endregion

        #region Member Variables
        
        /// <summary>
        /// Backing fields; the strings start as null and the ints start as 0.
        /// </summary>
        private string _tableName;
        private string _fieldName;
        private string _AbapDataType;
        private int _position;
        private int _offset;
        private int _fieldLength;
        private int _decimals;
        #endregion

        #region Properties
 
        [ServiceObjectModelProperty("TABNAME", ServiceObjectModelTypes.Flat)]
        public string tableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        [ServiceObjectModelProperty("FIELDNAME", ServiceObjectModelTypes.Flat)]
        public string fieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        [ServiceObjectModelProperty("EXID", ServiceObjectModelTypes.Flat)]
        public string AbapDataType
        {
            get { return _AbapDataType; }
            set { _AbapDataType = value; }
        }

        [ServiceObjectModelProperty("POSITION", ServiceObjectModelTypes.Flat)]
        public int position
        {
            get { return _position; }
            set { _position = value; }
        }

        [ServiceObjectModelProperty("OFFSET", ServiceObjectModelTypes.Flat)]
        public int offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// INTLENGTH is also the tag of Parameter.fieldLength, so both types read a row's length
        /// under one name.
        /// </summary>
        [ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
        public int fieldLength
        {
            get { return _fieldLength; }
            set { _fieldLength = value; }
        }

        [ServiceObjectModelProperty("DECIMALS", ServiceObjectModelTypes.Flat)]
        public int decimals
        {
            get { return _decimals; }
            set { _decimals = value; }
        }

        #endregion

    }

    /// <summary>
    /// Typed view over InnerList for Fields rows; a non-Fields entry throws InvalidCastException on
    /// read.
    /// </summary>
    public class collectionFields : ServiceObjectModelCollection
    {
        public new Fields this[int index]
        {
            get { return (Fields)InnerList[index]; }
            set { InnerList[index] = value; }
        }
        /// <summary>
        /// Reports Fields as the element type to the base collection.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(Fields);
        }
    }
    #endregion

    internal class NamespaceDoc
    {
        public NamespaceDoc() { }
    }
}
