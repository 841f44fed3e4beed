using System;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// Describes one cause of a <see cref="SmartObjectDefinitionException"/>
    /// </summary>
    public class SmartObjectDefinitionExceptionData
    {
        /// <summary>
        /// Defaults to Error, the first enum member, until it is set.
        /// </summary>
        private SmartObjectDefinitionExceptionType _type;
        private string _description = string.Empty;
        private string _ojbectName = string.Empty;
        private string _category = string.Empty;

        /// <summary>
        /// Only this assembly can create entries, and every property setter is internal as well.
        /// </summary>
        internal SmartObjectDefinitionExceptionData() { }

        /// <summary>
        /// Conatins a description of the exception
        /// </summary>
        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }
        /// <summary>
        /// The Name of the SmartObject
        /// </summary>
        public string ObjectName
        {
            get { return _ojbectName; }
            internal set { _ojbectName = value; }
        }

        /// <summary>
        /// Contains a category of the item causing the exception eg Property
        /// </summary>
        public string Category
        {
            get { return _category; }
            internal set { _category = value; }
        }

        /// <summary>
        /// Use to distinguish between logical-, warning- or errors
        /// </summary>
        public SmartObjectDefinitionExceptionType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }


    }
}
