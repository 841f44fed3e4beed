using Microsoft.VisualStudio.Data.AdoDotNet;
using System;
using SourceCode.Data.Common;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Custom DataParameter class that dervices from AdoDotNetParameter.
    /// </summary>
    /// <remarks>
    /// This class allows the edit dialogs to use the provider object (SOParameter) with greater control.
    /// </remarks>
    internal sealed class SODataParameter : AdoDotNetParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataParameter"/> class.
        /// </summary>
        public SODataParameter()
            : this(parameter: null, isDerived: false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SODataParameter"/> class from a specified instance.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public SODataParameter(SOParameter parameter)
            : this(parameter, isDerived: false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SODataParameter"/> class.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="isDerived">if set to <strong>true</strong> is derived.</param>
        public SODataParameter(SOParameter parameter, bool isDerived)
            : base("SourceCode.Data.SmartObjectsClient", parameter, isDerived)
        {
        }

        /// <summary>
        /// Gets the SO parameter.
        /// </summary>
        /// <value>The SO parameter.</value>
        private SOParameter SOParameter
        {
            get
            {
                return (SOParameter)Parameter;
            }
        }

        protected override bool GetIsNullableImpl()
        {
            return SOParameter.IsNullable;
        }

        protected override string GetTypeFrom(object value)
        {
            // A null or DBNull value cannot supply a runtime type, so it maps to Unknown.
            if (value == null || value == DBNull.Value)
            {
                return SODbType.Unknown.ToString();
            }

            return ((SODbType)SOUtils.SystemTypeToSOType(value.GetType())).ToString();
        }

        protected override string GetTypeImpl()
        {
            return SOParameter.SODbType.ToString();
        }

        protected override bool IsValidType(string type)
        {
            // A null type string is accepted as valid.
            if (type != null)
            {
                try
                {
                    // The parse ignores case, and any name it cannot parse makes the type invalid.
                    Enum.Parse(typeof(SODbType), type, true);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the specified typeName.
        /// </summary>
        /// <param name="value">The typeName.</param>
        public override void Parse(string value)
        {
            if (value == null)
            {
                Value = null;
                return;
            }

            // The text is converted according to the parameter's current SODbType, so the type
            // should be set before parsing.
            this.Value = SOUtils.GetSmartPropertyValue(value, SOParameter.SODbType);
        }

        protected override void SetTypeImpl(string value)
        {
            // An empty type, or one that cannot be parsed, resets the parameter to Unknown
            // instead of throwing.
            if (string.IsNullOrEmpty(value))
            {
                SOParameter.SODbType = SODbType.Unknown;
                return;
            }

            try
            {
                SOParameter.SODbType = (SODbType)Enum.Parse(typeof(SODbType), value, true);
            }
            catch (ArgumentException)
            {
                SOParameter.SODbType = SODbType.Unknown;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this parameter is nullable.
        /// </summary>
        /// <value><strong>true</strong> if this instance is nullable; otherwise, <strong>false</strong>.</value>
        public override bool IsNullable
        {
            get
            {
                return SOParameter.IsNullable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is optional.
        /// </summary>
        /// <value><strong>true</strong> if this instance is optional; otherwise, <strong>false</strong>.</value>
        public override bool IsOptional
        {
            get
            {
                // A parameter counts as optional exactly when it is nullable.
                if (SOParameter.IsNullable)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
