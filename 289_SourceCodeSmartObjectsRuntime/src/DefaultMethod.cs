namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// Pairs a default method type with the smart method that fulfils it.
    /// </summary>
    public class DefaultMethod
    {
        private DefaultMethodType _type;
        private SmartMethodDefinition _method;
        private string _methodName = string.Empty;

	    internal DefaultMethod() { }

        public string Name { get; set; }

        /// <summary>
        /// Gets type of the method.
        /// </summary>
        public DefaultMethodType Type
        {
            get { return this._type; }
            internal set { this._type = value; }
        }

        /// <summary>
        /// Gets the smart method which defines the smart method details.
        /// </summary>
        public SmartMethodDefinition Method
        {
            get { return this._method; }
            internal set { this._method = value; }
        }

        /// <summary>
        /// Gets the default methods name.
        /// </summary>
        internal string MethodName
        {
            get
            {
                // The linked method's name wins over the stored name; _methodName is returned only
                // while Method is null.
                if (this.Method != null) { return this.Method.Name; }
                return this._methodName;
            }
        }
    }
}
