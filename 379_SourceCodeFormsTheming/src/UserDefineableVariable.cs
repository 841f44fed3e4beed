/*
 * Holds one user-editable theme variable, checking its required strings on construction and
 * serialising it as a single JSON object through a caller-supplied JsonWriter.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Theming
{
    public class UserDefineableVariable
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException, not ArgumentNullException, when name, value or
        /// displayName is null or empty; inheritsFrom and description are stored unchecked.
        /// </summary>
        public UserDefineableVariable(string name, string value, string displayName, string inheritsFrom = "", string description = "")
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentOutOfRangeException(nameof(name));
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentOutOfRangeException(nameof(displayName));
            }

            Name = name;
            Value = value;
            DisplayName = displayName;
            InheritsFrom = inheritsFrom;
            Description = description;
        }

        /// <summary>
        /// Name and Value stay fixed after construction, while the settable properties below bypass
        /// the constructor's empty-string checks.
        /// </summary>
        public string Name { get; }

        public string Value { get; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string InheritsFrom { get; set; }

        public void WriteJson(JsonWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The object carries Name, Value and DisplayName; InheritsFrom is not written.
            writer.WriteStartObject();
            writer.WriteNameValue("Name", Name);
            writer.WriteNameValue("Value", Value);
            writer.WriteNameValue("DisplayName", DisplayName);

            // With the default empty description, the object holds just three members.
            if (!string.IsNullOrEmpty(Description))
            {
                writer.WriteNameValue("Description", Description);
            }

            writer.WriteEndObject();
        }
    }
}
