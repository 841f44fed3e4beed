namespace SourceCode.SmartObjects.Services.ServiceSDK
{
    /// <summary>
    /// Property bag key's
    /// </summary>
    public class ServiceKeyNames
    {
        /// <summary>
        /// Key at which the obj type is mapped
        /// </summary>
        public const string ObjectType = "objtype";

        /// <summary>
        /// Static
        /// </summary>
        public const string Static = "static";

        /// <summary>
        /// Assembly path key
        /// </summary>
        public const string Assembly = "assembly";

        /// <summary>
        /// Method type object
        /// </summary>
        public const string MethodType = "methtype";

        /// <summary>
        /// Method name key
        /// </summary>
        public const string MethodName = "methname";

        /// <summary>
        /// Prop type for get/set in the property bag
        /// </summary>
        public const string PropertyType = "proptype";

        /// <summary>
        /// Add the field to the key value store
        /// </summary>
        public const string PropertyName = "propname";

        /// <summary>
        /// Add the paramater to the key value store
        /// </summary>
        public const string ParameterName = "paramname";

        /// <summary>
        /// Add the index paramater to the key value store
        /// </summary>
        public const string IndexParameterType = "indexparamtype";

        /// <summary>
        /// The service object hash
        /// </summary>
        public const string EqualsHash = "equalshash";
    }
}
