using System;
using System.Globalization;
using System.Text;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries
{
    /// <summary>
    /// What the preprocessed query templates write through: the text built so far, and values
    /// written in the invariant culture.
    /// </summary>
    internal abstract class QueryTemplateBase
    {
        private StringBuilder _generationEnvironment;

        protected StringBuilder GenerationEnvironment => _generationEnvironment ?? (_generationEnvironment = new StringBuilder());

        public ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        public void Write(string textToAppend)
        {
            if (!string.IsNullOrEmpty(textToAppend))
                GenerationEnvironment.Append(textToAppend);
        }

        /// <summary>
        /// Writes values the way the templates expect: formattable values in the invariant
        /// culture, others through ToString.
        /// </summary>
        public class ToStringInstanceHelper
        {
            public string ToStringWithCulture(object objectToConvert)
            {
                if (objectToConvert == null)
                    throw new ArgumentNullException(nameof(objectToConvert));
                return (objectToConvert as IConvertible)?.ToString(CultureInfo.InvariantCulture) ?? objectToConvert.ToString();
            }
        }
    }
}
