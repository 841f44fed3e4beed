namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    ///     An enumerated listing of the different versions of the Management API exposed to date
    /// </summary>
    [System.Serializable]
    public enum ManagementAPIVersion
    {
        /// <summary>
        ///     The original version as exposed as part of SmartObject Server 4.0
        /// </summary>
        SP1,

        /// <summary>
        ///     This is an extension of the original Management API version SP1
        ///     Namespace: 	SourceCode.SmartObjects.Runtime
        ///     Class: 	ConfigurationManagement
        ///     Added:			ExecuteMethodCacheable(SmartObject, bool)
        ///     ExecuteMethodCacheable(SmartMethod, bool)
        ///     ExecuteMethodCacheable(smartObject, bool, cacheFields, SmartObject);
        ///     ExecuteMethodCacheable(smartObject, smartMethod, cacheFields, SmartObject);
        ///     GetSmartObjects(SummaryItem)
        /// </summary>
        SP1_805,

        /// <summary>
        ///     This is an extension of the original Management API version SP1_805
        ///     Namespace: 	SourceCode.SmartObjects.Runtime
        ///     Class: 	ConfigurationManagement
        ///     Added:			public List(SmartObject) ExecuteListMethod(object SystemNameOrGUID, object MethodNameOrGUID,
        ///     List(SmartObject) ListInputProperties);
        /// </summary>
        SP1_807,

        /// <summary>
        /// Members take implicit values by position, so SP1 is 0 and this is 3. Add new versions
        /// after this one. Inserting or reordering members renumbers the later ones, which changes
        /// stored or serialized numbers and breaks any ordered comparison between versions.
        /// </summary>
        SP1_904,
    }
}
