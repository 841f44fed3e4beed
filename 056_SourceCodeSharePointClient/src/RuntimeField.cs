/*
 * Carries one field's identity and value to the list item update code. InternalName is the key a
 * value is written under, and TypeAsString picks how Value is converted. Data names a second
 * field, which business data values also write to. Each constructor either copies the metadata
 * from a SharePoint Field or takes it as arguments.
 */
namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// A class we use to pass parameters.
    /// </summary>
    public class RuntimeField
    {
        /// <summary>
        /// Only the seven-argument constructor sets DisplayName; the other constructors leave it
        /// null.
        /// </summary>
        public string DisplayName;
        public string InternalName;
        public string TypeAsString;
        public bool ReadOnly;
        public bool Hidden;

        /// <summary>
        /// Holds raw input. Multi-value types take a ';'-separated string: for LookupMulti, "3;7;"
        /// yields lookup IDs 3 and 7, and the empty part after the trailing ';' is skipped.
        /// </summary>
        public object Value;

        // used to store a second value
        public string Data;

        public RuntimeField (Microsoft.SharePoint.Client.Field field, object value)
        {
            this.InternalName = field.InternalName;
            this.TypeAsString = field.TypeAsString;
            this.ReadOnly = field.ReadOnlyField;
            this.Hidden = field.Hidden;

            this.Value = value;
        }

        public RuntimeField(Microsoft.SharePoint.Client.Field field, object value, string data)
        {
            this.InternalName = field.InternalName;
            this.TypeAsString = field.TypeAsString;
            this.ReadOnly = field.ReadOnlyField;
            this.Hidden = field.Hidden;

            this.Value = value;
            this.Data = data;
        }

        /// <summary>
        /// TypeAsString stays null here, so the type switch in assignFieldValue falls to its
        /// default case and stores Value unchanged.
        /// </summary>
        public RuntimeField (string internalName, object value)
        {
            this.InternalName = internalName;
            this.Value = value;
        }

        public RuntimeField (string internalName, string typeAsString, bool readOnly, bool hidden, object value)
        {
            this.InternalName = internalName;
            this.TypeAsString = typeAsString;
            this.ReadOnly = readOnly;
            this.Hidden = hidden;

            this.Value = value;
        }

        /// <summary>
        /// Once we need BDC fields this should help out.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="internalName"></param>
        /// <param name="typeAsString"></param>
        /// <param name="readOnly"></param>
        /// <param name="hidden"></param>
        /// <param name="value"></param>
        /// <param name="data"></param>
        public RuntimeField (string displayName, string internalName, string typeAsString, bool readOnly, bool hidden, object value, string data)
        {
            this.DisplayName = displayName;
            this.InternalName = internalName;
            this.TypeAsString = typeAsString;
            this.ReadOnly = readOnly;
            this.Hidden = hidden;

            this.Value = value;
            this.Data = data;
        }
    }
}
