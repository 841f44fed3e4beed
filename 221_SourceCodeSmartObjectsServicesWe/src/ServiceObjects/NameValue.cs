using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;

namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
    /// <summary>
    /// Contains the name and value parameter service object.
    /// </summary>
    public class NameValue : INameValue
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
    }
}
