/*
 * Describes one KEYFIELDS record as a plain data class with fifteen flat properties, thirteen
 * strings and two uint, plus a typed collection of such records. Each property is tagged with a
 * ServiceObjectModelProperty name equal to its own property name. Each getter and setter reads or
 * writes its backing field as is, with no checks or conversion. The collection carries the same
 * KEYFIELDS object name, keeps its items in the InnerList it inherits, and casts them back to
 * KeyFields on read.
 */
namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
    using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
    using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

    /// <summary>
    /// The object name given here is repeated on collectionKeyFields below, so a rename has to
    /// change both attributes to keep them in step.
    /// </summary>
    [ServiceObjectModelObject("KEYFIELDS")]
    public class KeyFields
    {
        /// <summary>
        /// The mapped name is a separate string literal, so renaming the C# property alone leaves
        /// the mapped name unchanged.
        /// </summary>
        [ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string OBJTYPE
        {
            get { return _OBJTYPE; }
            set { _OBJTYPE = value; }
        }
        [ServiceObjectModelProperty("KEYFIELD", ServiceObjectModelTypes.Flat)]
        public virtual string KEYFIELD
        {
            get { return _KEYFIELD; }
            set { _KEYFIELD = value; }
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
        /// LOWERCASE is held as a string, not a bool, so any text a caller sets is stored and
        /// returned unchanged.
        /// </summary>
        [ServiceObjectModelProperty("LOWERCASE", ServiceObjectModelTypes.Flat)]
        public virtual string LOWERCASE
        {
            get { return _LOWERCASE; }
            set { _LOWERCASE = value; }
        }
        /// <summary>
        /// INTLENGTH and OFFSET are the only unsigned members; a negative value cannot be stored,
        /// and an unset one reads as 0 rather than null.
        /// </summary>
        [ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
        public virtual uint INTLENGTH
        {
            get { return _INTLENGTH; }
            set { _INTLENGTH = value; }
        }
        [ServiceObjectModelProperty("OFFSET", ServiceObjectModelTypes.Flat)]
        public virtual uint OFFSET
        {
            get { return _OFFSET; }
            set { _OFFSET = value; }
        }

        /// <summary>
        /// The thirteen string fields start as null and the two uint fields as 0 until a setter
        /// runs.
        /// </summary>
        private string _OBJTYPE;
        private string _KEYFIELD;
        private string _OWNERTYPE;
        private string _LANGUAGE;
        private string _DESCRIPT;
        private string _SHORTTEXT;
        private string _FSTREL;
        private string _EDITELEM;
        private string _REFSTRUCT;
        private string _REFFIELD;
        private string _MCODE;
        private string _INTATYPE;
        private string _LOWERCASE;
        private uint _INTLENGTH;
        private uint _OFFSET;
    }

    /// <summary>
    /// Typed wrapper over the inherited InnerList that exposes its items as KeyFields.
    /// </summary>
    [ServiceObjectModelObject("KEYFIELDS")]
    public class collectionKeyFields : ServiceObjectModelCollection
    {
        public virtual KeyFields this[int index]
        {
            get
            {
                // The index goes straight to InnerList, so an out-of-range index fails there. The
                // cast throws InvalidCastException for a non-null item of another type and returns
                // null for a null entry.
                return (KeyFields)(this.InnerList[index]);
            }

            set
            {
                // The value parameter is typed KeyFields, so only a KeyFields or null can be
                // stored through this setter.
                this.InnerList[index] = value;
            }
        }

        /// <summary>
        /// Reports KeyFields as the element type, which matches the cast in the indexer.
        /// </summary>
        public override System.Type GetElementType()
        {
            return typeof(KeyFields);
        }
    }

}
