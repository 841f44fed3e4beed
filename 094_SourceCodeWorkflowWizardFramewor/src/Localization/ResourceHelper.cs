using System;
using System.Reflection;
using System.IO;
using SourceCode.Framework;

namespace SourceCode.Workflow.WizardFramework.Localization
{
    /// <summary>
    /// Helper class to access resources.
    /// Reads embedded resources from the calling assembly.
    /// Just pass the fully qualified resource name. i.e. lib.form.gif
    /// instead of form.gif
    /// </summary>
    public static class ResourceHelper
    {
        #region GetResourceString
        /// <summary>
        /// Gets a value from the passed in Resource Path.
        /// </summary>
        /// <param name="ResourceName">The name of the resource to search for.</param>
        /// <returns>The text of the resource.</returns>
        public static string GetResourceString(string ResourceName)
        {
            // The stream is read from the assembly that calls this method. The name must be the
            // full manifest name, for example "lib.form.gif". A missing resource gives a null
            // stream, which makes StreamReader throw.
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(ResourceName))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    // The rethrown message carries the name that was tried and the original
                    // exception text.
                    throw new Exception("Error retrieving from Resources. Tried '" + ResourceName + "'\r\n" + ex.ToString());
                }
            }

        }
        #endregion
        #region GetEnumDescriptionAttributeValue
        /// <summary>
        /// Returns the description attribute value.
        /// </summary>
        /// <param name="value">Enum passed in.</param>
        /// <returns>
        /// The value of the Description Attribute that is set for this enum.
        /// </returns>
        public static string GetEnumDescriptionAttributeValue(System.Enum value)
        {
            // The value must be a defined member of the enum. A combined flags value or an
            // undefined number does not name a field, so GetField returns null and this line
            // throws.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                // With no attribute the member name is returned, for example "Pending".
                return value.ToString();
            }
            else
            {
                return ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
            }
        }
        #endregion
        #region GetEnumDisplayNameAttributeValue
        /// <summary>
        /// Returns the display name attribute value.
        /// </summary>
        /// <param name="value">Enum passed in.</param>
        /// <returns>
        /// The value of the Display Name Attribute that is set for this enum.
        /// </returns>
        public static string GetEnumDisplayNameAttributeValue(System.Enum value)
        {
            // This has the same precondition as GetEnumDescriptionAttributeValue: the value must
            // name a single defined member.
            DisplayNameAttribute[] attributes = (DisplayNameAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayNameAttribute), false);
            if (attributes.Length == 0)
            {
                return value.ToString();
            }
            else
            {
                return ((System.ComponentModel.DisplayNameAttribute)attributes[0]).DisplayName;
            }
        }
        #endregion
    }
}
