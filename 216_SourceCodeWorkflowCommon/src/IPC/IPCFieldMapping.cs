using System;

namespace SourceCode.Workflow.Common.IPC
{
    /// <summary>
    /// IPCFieldMapping
    /// </summary>
    public class IPCFieldMapping
    {
        /// <summary>
        /// When sourceFieldType is not a defined name, this keeps the enum's default value.
        /// </summary>
        private BindFieldTypes _sourceFieldType;
        /// <summary>
        /// InOut is the fallback when the direction string is not a defined enum name.
        /// </summary>
        private DataDirections _dataDirection = DataDirections.InOut;
        private string _sourceFieldName = String.Empty;
        private string _destinationFieldName = String.Empty;
        private string _destinationFieldValue = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="IPCFieldMapping"/> class.
        /// </summary>
        /// <param name="dataDirection">The data direction.</param>
        /// <param name="sourceFieldName">Name of the source field.</param>
        /// <param name="sourceFieldType">The source field type.</param>
        /// <param name="destinationFieldName">Name of the destination field.</param>
        /// <param name="destinationFieldValue">The destination field value.</param>
        public IPCFieldMapping(string dataDirection, string sourceFieldName, string sourceFieldType, string destinationFieldName, string destinationFieldValue)
        {
            // IsDefined is case-sensitive and is checked first, so a bad name silently keeps the
            // default instead of making Parse throw. A numeric string is not matched, because
            // IsDefined with a string compares names only.
            if (Enum.IsDefined(typeof(DataDirections), dataDirection))
            {
                _dataDirection = (DataDirections)Enum.Parse(typeof(DataDirections), dataDirection);
            }
            if (Enum.IsDefined(typeof(BindFieldTypes), sourceFieldType))
            {
                _sourceFieldType = (BindFieldTypes)Enum.Parse(typeof(BindFieldTypes), sourceFieldType);
            }
            // Names and value are stored as given, so null replaces the empty-string defaults.
            _sourceFieldName = sourceFieldName;
            _destinationFieldName = destinationFieldName;
            _destinationFieldValue = destinationFieldValue;
        }

        /// <summary>
        /// Gets the data direction.
        /// </summary>
        /// <value>The data direction.</value>
        public DataDirections DataDirection
        {
            get
            {
                return _dataDirection;
            }
        }

        /// <summary>
        /// Gets the name of the source field.
        /// </summary>
        /// <value>The name of the source field.</value>
        public string SourceFieldName
        {
            get
            {
                return _sourceFieldName;
            }
        }

        /// <summary>
        /// Gets the type of the source field.
        /// </summary>
        /// <value>The type of the source field.</value>
        public BindFieldTypes SourceFieldType
        {
            get
            {
                return _sourceFieldType;
            }
        }

        /// <summary>
        /// Gets the name of the destination field.
        /// </summary>
        /// <value>The name of the destination field.</value>
        public string DestinationFieldName
        {
            get
            {
                return _destinationFieldName;
            }
        }

        /// <summary>
        /// Gets the destination field value.
        /// </summary>
        /// <value>The destination field value.</value>
        public string DestinationFieldValue
        {
            get
            {
                return _destinationFieldValue;
            }
        }
    }
}
