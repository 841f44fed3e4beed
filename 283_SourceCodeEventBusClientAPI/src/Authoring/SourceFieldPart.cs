/*
 * Describes one part of a source field in plain serializable fields, whose strings start empty
 * rather than null; the five-argument constructor fills the authored DataProviderData, while the
 * six-argument one fills RuntimeData and DisplayName instead.
 */
using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// One part of a source field: the data provider type and its data as authored, and the
    /// runtime data the server builds from them for the resolvers.
    /// </summary>
    [Serializable]
    public class SourceFieldPart
    {
        public string DisplayName = "";
        public string DataProvider = "";
        public string DataProviderData = "";
        public bool IsValueType = false;
        public string RuntimeData = "";
        public string DataType = "";
        public bool IsList = false;

        public SourceFieldPart()
        {
        }

        /// <summary>
        /// DisplayName and RuntimeData keep their empty defaults here, so a part built this way
        /// carries only the authored provider data.
        /// </summary>
        public SourceFieldPart(string dataType, bool isList, bool isValueType, string dataProvider, string dataProviderData)
        {
            this.DataType = dataType;
            this.IsList = isList;
            this.IsValueType = isValueType;
            this.DataProvider = dataProvider;
            this.DataProviderData = dataProviderData;
        }

        public SourceFieldPart(string dataType, bool isList, bool isValueType, string runtimeData)
            : this(dataType, isList, isValueType, "", runtimeData, "")
        {
        }

        /// <summary>
        /// DataProviderData keeps its empty default here; arguments are stored unchecked, so a null
        /// string replaces the empty one.
        /// </summary>
        public SourceFieldPart(string dataType, bool isList, bool isValueType, string displayName, string dataProvider, string runtimeData)
        {
            this.DataType = dataType;
            this.IsList = isList;
            this.IsValueType = isValueType;
            this.DisplayName = displayName;
            this.DataProvider = dataProvider;
            this.RuntimeData = runtimeData;
        }
    }
}
