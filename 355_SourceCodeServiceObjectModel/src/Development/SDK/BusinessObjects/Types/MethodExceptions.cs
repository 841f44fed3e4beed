/*
 * Models one METHODEXCEPTIONS record as eleven flat, mapped properties and wraps such records in a
 * typed collection under the same object name. EXCEPTION, ERRORTYPE and MSGNR are uint and the
 * other eight are strings. Every accessor just reads or writes its backing field with no checks.
 * The collection's indexer casts whatever its inherited InnerList holds to MethodExceptions.
 */
namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
    using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
    using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

    /// <summary>
    /// The collection class below carries this same object name, so keep the two literals
    /// identical.
    /// </summary>
    [ServiceObjectModelObject("METHODEXCEPTIONS")]
    public class MethodExceptions
    {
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
        /// <summary>
        /// EXCEPTION is numeric while FUNCEXCEPT further down is a string. They are separate
        /// members with separate mapped names.
        /// </summary>
        [ServiceObjectModelProperty("EXCEPTION", ServiceObjectModelTypes.Flat)]
        public virtual uint EXCEPTION
        {
            get { return _EXCEPTION; }
            set { _EXCEPTION = value; }
        }
        [ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string OWNERTYPE
        {
            get { return _OWNERTYPE; }
            set { _OWNERTYPE = value; }
        }
        [ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
        public virtual string FSTREL
        {
            get { return _FSTREL; }
            set { _FSTREL = value; }
        }
        [ServiceObjectModelProperty("ERRORTYPE", ServiceObjectModelTypes.Flat)]
        public virtual uint ERRORTYPE
        {
            get { return _ERRORTYPE; }
            set { _ERRORTYPE = value; }
        }
        [ServiceObjectModelProperty("ARBGB", ServiceObjectModelTypes.Flat)]
        public virtual string ARBGB
        {
            get { return _ARBGB; }
            set { _ARBGB = value; }
        }
        /// <summary>
        /// MSGNR is unsigned, so a record whose setter never ran reads 0, the same as one that was
        /// explicitly set to 0.
        /// </summary>
        [ServiceObjectModelProperty("MSGNR", ServiceObjectModelTypes.Flat)]
        public virtual uint MSGNR
        {
            get { return _MSGNR; }
            set { _MSGNR = value; }
        }
        [ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
        public virtual string LANGUAGE
        {
            get { return _LANGUAGE; }
            set { _LANGUAGE = value; }
        }
        [ServiceObjectModelProperty("TEXT", ServiceObjectModelTypes.Flat)]
        public virtual string TEXT
        {
            get { return _TEXT; }
            set { _TEXT = value; }
        }
        [ServiceObjectModelProperty("FUNCEXCEPT", ServiceObjectModelTypes.Flat)]
        public virtual string FUNCEXCEPT
        {
            get { return _FUNCEXCEPT; }
            set { _FUNCEXCEPT = value; }
        }

        /// <summary>
        /// The string fields default to null and the three uint fields to 0.
        /// </summary>
        private string _OBJTYPE;
        private string _METHOD;
        private uint _EXCEPTION;
        private string _OWNERTYPE;
        private string _FSTREL;
        private uint _ERRORTYPE;
        private string _ARBGB;
        private uint _MSGNR;
        private string _LANGUAGE;
        private string _TEXT;
        private string _FUNCEXCEPT;
    }

    [ServiceObjectModelObject("METHODEXCEPTIONS")]
    public class collectionMethodExceptions : ServiceObjectModelCollection
    {
        public virtual MethodExceptions this[int index]
        {
            get
            {
                // Casts the stored item. A non-null item of another type throws
                // InvalidCastException, and an index outside InnerList fails inside InnerList.
                return (MethodExceptions)(this.InnerList[index]);
            }

            set
            {
                // Stores the reference as given, and a null value is accepted.
                this.InnerList[index] = value;
            }
        }

        /// <summary>
        /// Names MethodExceptions as the element type, consistent with the indexer's cast.
        /// </summary>
        public override System.Type GetElementType()
        {
            return typeof(MethodExceptions);
        }
    }

}
