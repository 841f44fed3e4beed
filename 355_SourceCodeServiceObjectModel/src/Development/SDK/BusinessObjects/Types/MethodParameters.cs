/*
 * Models one METHODPARAMS record as twenty-two flat, mapped properties, twenty strings and two
 * uint, and a typed collection holding such records. Each property's mapped name equals its C#
 * name, while the object name is the shortened METHODPARAMS rather than the class name. Accessors
 * only read or write their backing fields. The collection stores items in its inherited InnerList
 * and casts them to MethodParameters on read.
 */
namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
    using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
    using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

    /// <summary>
    /// The mapped object name differs from the class name, so anything matching by name needs
    /// METHODPARAMS; collectionMethodParameters repeats this literal.
    /// </summary>
    [ServiceObjectModelObject("METHODPARAMS")]
    public class MethodParameters
    {
        /// <summary>
        /// Apart from KEYFIELD and OFFSET, every KeyFields member also appears here with the same
        /// name and type. The two classes are unrelated types, though, so neither can be passed
        /// where the other is expected.
        /// </summary>
        [ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string OBJTYPE
        {
            get { return _OBJTYPE; }
            set { _OBJTYPE = value; }
        }
        [ServiceObjectModelProperty("METHOD", ServiceObjectModelTypes.Flat)]
        public virtual string METHOD
        {
            get { return _METHOD; }
            set { _METHOD = value; }
        }
        [ServiceObjectModelProperty("PARAMETER", ServiceObjectModelTypes.Flat)]
        public virtual string PARAMETER
        {
            get { return _PARAMETER; }
            set { _PARAMETER = value; }
        }
        [ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string OWNERTYPE
        {
            get { return _OWNERTYPE; }
            set { _OWNERTYPE = value; }
        }
        [ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
        public virtual string LANGUAGE
        {
            get { return _LANGUAGE; }
            set { _LANGUAGE = value; }
        }
        [ServiceObjectModelProperty("DESCRIPT", ServiceObjectModelTypes.Flat)]
        public virtual string DESCRIPT
        {
            get { return _DESCRIPT; }
            set { _DESCRIPT = value; }
        }
        [ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string SHORTTEXT
        {
            get { return _SHORTTEXT; }
            set { _SHORTTEXT = value; }
        }
        [ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
        public virtual string FSTREL
        {
            get { return _FSTREL; }
            set { _FSTREL = value; }
        }
        [ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
        public virtual string EDITELEM
        {
            get { return _EDITELEM; }
            set { _EDITELEM = value; }
        }
        /// <summary>
        /// EDITORDER is one of the two uint members; if it is never set it reads 0 rather than
        /// null, and it cannot hold a negative value.
        /// </summary>
        [ServiceObjectModelProperty("EDITORDER", ServiceObjectModelTypes.Flat)]
        public virtual uint EDITORDER
        {
            get { return _EDITORDER; }
            set { _EDITORDER = value; }
        }
        [ServiceObjectModelProperty("TABELEM", ServiceObjectModelTypes.Flat)]
        public virtual string TABELEM
        {
            get { return _TABELEM; }
            set { _TABELEM = value; }
        }
        /// <summary>
        /// REFTYPE and REFOBJTYPE are distinct string members, each with its own mapped name.
        /// </summary>
        [ServiceObjectModelProperty("REFTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string REFTYPE
        {
            get { return _REFTYPE; }
            set { _REFTYPE = value; }
        }
        [ServiceObjectModelProperty("REFSTRUCT", ServiceObjectModelTypes.Flat)]
        public virtual string REFSTRUCT
        {
            get { return _REFSTRUCT; }
            set { _REFSTRUCT = value; }
        }
        [ServiceObjectModelProperty("REFFIELD", ServiceObjectModelTypes.Flat)]
        public virtual string REFFIELD
        {
            get { return _REFFIELD; }
            set { _REFFIELD = value; }
        }
        [ServiceObjectModelProperty("MCODE", ServiceObjectModelTypes.Flat)]
        public virtual string MCODE
        {
            get { return _MCODE; }
            set { _MCODE = value; }
        }
        [ServiceObjectModelProperty("INTATYPE", ServiceObjectModelTypes.Flat)]
        public virtual string INTATYPE
        {
            get { return _INTATYPE; }
            set { _INTATYPE = value; }
        }
        /// <summary>
        /// As in KeyFields, LOWERCASE is a string, so any text is accepted as is.
        /// </summary>
        [ServiceObjectModelProperty("LOWERCASE", ServiceObjectModelTypes.Flat)]
        public virtual string LOWERCASE
        {
            get { return _LOWERCASE; }
            set { _LOWERCASE = value; }
        }
        /// <summary>
        /// INTLENGTH is the other uint member, defaulting to 0.
        /// </summary>
        [ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
        public virtual uint INTLENGTH
        {
            get { return _INTLENGTH; }
            set { _INTLENGTH = value; }
        }
        [ServiceObjectModelProperty("REFOBJTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string REFOBJTYPE
        {
            get { return _REFOBJTYPE; }
            set { _REFOBJTYPE = value; }
        }
        [ServiceObjectModelProperty("ELEMTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string ELEMTYPE
        {
            get { return _ELEMTYPE; }
            set { _ELEMTYPE = value; }
        }
        /// <summary>
        /// OBLIGIMP is kept as a string with no restriction on its content.
        /// </summary>
        [ServiceObjectModelProperty("OBLIGIMP", ServiceObjectModelTypes.Flat)]
        public virtual string OBLIGIMP
        {
            get { return _OBLIGIMP; }
            set { _OBLIGIMP = value; }
        }
        [ServiceObjectModelProperty("FUNCPNAME", ServiceObjectModelTypes.Flat)]
        public virtual string FUNCPNAME
        {
            get { return _FUNCPNAME; }
            set { _FUNCPNAME = value; }
        }

        /// <summary>
        /// The field order differs from nothing the accessors rely on; each property reads only its
        /// own field. The string fields start as null and the two uint fields as 0.
        /// </summary>
        private string _OBJTYPE;
        private string _METHOD;
        private string _PARAMETER;
        private string _OWNERTYPE;
        private string _LANGUAGE;
        private string _DESCRIPT;
        private string _SHORTTEXT;
        private string _FSTREL;
        private string _EDITELEM;
        private uint _EDITORDER;
        private string _TABELEM;
        private string _REFTYPE;
        private string _REFSTRUCT;
        private string _REFFIELD;
        private string _MCODE;
        private string _INTATYPE;
        private string _LOWERCASE;
        private uint _INTLENGTH;
        private string _REFOBJTYPE;
        private string _ELEMTYPE;
        private string _OBLIGIMP;
        private string _FUNCPNAME;
    }

    /// <summary>
    /// Typed collection of MethodParameters registered under the same METHODPARAMS name as the
    /// element class.
    /// </summary>
    [ServiceObjectModelObject("METHODPARAMS")]
    public class collectionMethodParameters : ServiceObjectModelCollection
    {
        public virtual MethodParameters this[int index]
        {
            get
            {
                // The cast returns null for a null entry and throws InvalidCastException for a
                // non-null item of another type. An out-of-range index fails in InnerList.
                return (MethodParameters)(this.InnerList[index]);
            }

            set
            {
                // Because the parameter is typed, only a MethodParameters or null can be written
                // through the indexer.
                this.InnerList[index] = value;
            }
        }

        /// <summary>
        /// Returns MethodParameters, matching what the indexer casts to.
        /// </summary>
        public override System.Type GetElementType()
        {
            return typeof(MethodParameters);
        }
    }

}
