using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework.Runtime.EnvField
{
    
    /// <summary>
    /// The type Value resolver.
    /// </summary>
    internal class ValueResolver
    {
        
        /// <summary>
        /// The _env field value provider.
        /// </summary>
        private IEnvironmentFieldValueProvider _envFieldValueProvider;

        
         
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueResolver"/> class.
        /// </summary>
        /// <param name="environmentFieldValueProvider">
        /// The environment field value provider.
        /// </param>
        public ValueResolver(IEnvironmentFieldValueProvider environmentFieldValueProvider)
        {
            this._envFieldValueProvider = environmentFieldValueProvider;
        }

        #region Methods
        
        /// <summary>
        /// Gets the environment field value.
        /// </summary>
        /// <param name="fieldId">
        /// The field id.
        /// </param>
        /// <returns>
        /// A string value.
        /// </returns>
        internal string GetEnvironmentFieldValue(string fieldId)
        {
            // Returns an empty string, not null, when the field is missing or its type is not
            // allowed.
            string value = string.Empty;
            EnvironmentFieldCollection environmentFields = this._envFieldValueProvider.GetEnvironmentFields();            
            if (environmentFields != null)
            {
                EnvironmentField envField = environmentFields.GetItemById(fieldId);
                if (envField != null && EnvironmentFieldHelper.EnvironmentFieldTypeAllowed(envField))
                {
                    value = envField.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the environment field value by name.
        /// </summary>
        /// <param name="fieldName">
        /// The field name.
        /// </param>
        /// <param name="returnSensitiveValues">
        /// The return sensitive values.
        /// </param>
        /// <returns>
        /// The environment field value by name.
        /// </returns>
        internal string GetEnvironmentFieldValueByName(string fieldName, bool returnSensitiveValues = false)
        {
            string value = string.Empty;
            EnvironmentFieldCollection environmentFields = this._envFieldValueProvider.GetEnvironmentFields();
          
            if (environmentFields != null)
            {
                var envField = environmentFields.GetItemByName(fieldName);
                if (envField != null)
                {
                    // When returnSensitiveValues is true, the field type check is skipped.
                    if (returnSensitiveValues || EnvironmentFieldHelper.EnvironmentFieldTypeAllowed(envField))
                    {
                        // The SMTP field is matched case-insensitively and yields a value only
                        // when it is the default field. Otherwise the result is an empty string,
                        // which SMTPMail then uses as the host.
                        if (string.Equals(fieldName, "SMTPField", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (envField.IsDefaultField)
                            {
                                value = envField.Value;
                            }
                        }
                        else
                        {
                            value = envField.Value;
                        }
                    }
                }
            }

            return value;
        }
        #endregion Methods
    }
}
