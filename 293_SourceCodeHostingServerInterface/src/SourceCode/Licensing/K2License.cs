using System;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace SourceCode.Licensing
{
	/// <summary>
    /// Represents the CALRELIO License.
    /// </summary>
    [Serializable]
    public sealed class K2License
	{
        #region Private Variables
        private bool _expires;
        private DateTime _expiryDate;
        /// <summary>
        /// Sentinel expiry date: the Expires setter writes it when a license stops expiring, and
        /// any ExpiryDate at or before it makes Expires false.
        /// </summary>
        private static readonly DateTime _emptyExpiry = new DateTime(2007, 1, 1);
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the license expires.
        /// </summary>
        /// <value>Boolean</value>
        public bool Expires
        {
            get { return _expires; }
            set
            {
                _expires = value;
                // Clearing Expires also resets the date to the sentinel. Setting Expires to true
                // leaves the stored date as it was.
                if (!value)
                {
                    _expiryDate = _emptyExpiry;
                }
            }
        }

        /// <summary>
        /// Gets or sets the expiry date of the license.
        /// </summary>
        /// <value>DateTime</value>
        public DateTime ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                _expiryDate = value;
                // Expires is derived from the date, and only a date strictly after the sentinel
                // counts as expiring. Assigning the sentinel itself therefore clears Expires.
                _expires = value > _emptyExpiry;
            }
        }

        /// <summary>
        /// Gets the number of forms users licensed for a non-subscription licensing mode.
        /// </summary>
        /// <value>Integer</value>
        public int LicensedFormUsers { get; set; }

        /// <summary>
        /// Gets the type of licensing set.
        /// </summary>
        /// <value><see cref="LicenseMode"/></value>
        public LicenseMode LicensedMode { get; set; }

        /// <summary>
        /// Gets the number of processors (CPUs) licensed.
        /// </summary>
        /// <value>Integer</value>
        public int LicensedProcessors { get; set; }

        /// <summary>
        /// Gets the product licensed by this system.
        /// </summary>
        /// <value><see cref="LicenseProduct"/></value>
        public LicenseProduct LicensedProduct { get; set; }

        /// <summary>
        /// Gets the name the license is registered to.
        /// </summary>
        /// <value>String</value>
        public string LicensedTo { get; set; }

        /// <summary>
        /// Gets the LicenseType (edition) licensed.
        /// </summary>
        /// <value><see cref="LicenseType"/></value>
        public LicenseType LicensedType { get; set; }

        /// <summary>
        /// Gets the number of users licensed for non-subscription licensing mode.
        /// </summary>
        /// <value>Integer</value>
        public int LicensedUsers { get; set; }

        /// <summary>
        /// Gets the number of forms licensed.
        /// </summary>
        /// <value>Integer</value>
        public int LicensedForms { get; set; }

        /// <summary>
        /// Gets the number of workflows licensed.
        /// </summary>
        /// <value>Integer</value>
        public int LicensedWorkflows { get; set; }

        /// <summary>
        /// Gets the serial number or licensing key for this license.
        /// </summary>
        /// <value>String</value>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets the License Options flags set for this license.
        /// </summary>
        /// <value><see cref="LicenseOptions"/></value>
        public LicenseOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the flag that signals the failed license validation count should be reset.
        /// </summary>
        /// <value><see cref="Boolean"/></value>
        public bool ResetValidationCount { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the K2License class.
        /// </summary>
        public K2License()
        {
            LicensedProduct = LicenseProduct.NONE;
            LicensedUsers = 0;
            LicensedFormUsers = 0;
            LicensedProcessors = 0;
            LicensedType = LicenseType.NONE;
            // These are field writes, so neither setter runs. A new instance reports Expires true
            // with an expiry of the moment it was built.
            _expires = true; //backwards compatibility
            _expiryDate = DateTime.Now;
            ResetValidationCount = false;
            Options = LicenseOptions.NONE;
        }

        #endregion

        /// <summary>
        /// Gets the display string.
        /// </summary>
        /// <returns></returns>
        public string GetDisplayString()
        {
            // Subscription licenses label LicensedUsers as "Licensed Objects"; every other type
            // labels the same count "Licensed Users".
            if (LicensedType == LicenseType.SUBSCRIPTION)
            {
                return GetDisplayString("{0} - {1} License {2}",
                    "{0} CPUs", "{0} Licensed Objects", "{0} Form Users", "Expiration Date: {0}", "Options: {0}");
            }

            return GetDisplayString("{0} - {1} License {2}", "{0} CPUs", "{0} Licensed Users", "{0} Form Users", "Expiration Date: {0}", "Options: {0}");
            
        }

        /// <summary>
        /// productAndTypeFormat takes three arguments and each other format takes one. Example:
        /// product P, type T, key K, 4 CPUs, 50 users, no form users, Expires false and no options
        /// gives "P - T License K - 4 CPUs, 50 Licensed Users".
        /// </summary>
        private string GetDisplayString(string productAndTypeFormat, string cpuFormat, string licensedUserFormat, 
            string formUserFormat, string expiryFormat, string optionsFormat)
        {
            //the buffer to add our text to.
            StringBuilder buffer = new StringBuilder();

            //Now producttype and licensetype are enumeration instead of nINTEGER, here we need to get Enum desc
            //instead of integer value
            buffer.AppendFormat(CultureInfo.CurrentCulture, productAndTypeFormat, GetEnumDesc(LicensedProduct), 
                GetEnumDesc(LicensedType), LicenseKey);

            // The " -" separator is written only when a count or the expiry follows. Options alone
            // do not add it.
            if (LicensedProcessors > 0 || LicensedUsers > 0 || LicensedFormUsers > 0 || Expires)
            {
                buffer.Append(" -");
            }

            if (LicensedProcessors > 0)
            {
                buffer.Append(' ').AppendFormat(CultureInfo.CurrentCulture, cpuFormat, LicensedProcessors);
            }

            // A comma goes between two items only when both are present, so zero counts leave no
            // stray separators.
            if (LicensedProcessors > 0 && LicensedUsers > 0)
            {
                buffer.Append(",");
            }

            if (LicensedUsers > 0)
            {
                buffer.Append(' ').AppendFormat(CultureInfo.CurrentCulture, licensedUserFormat, LicensedUsers);
            }

            if ((LicensedProcessors > 0 || LicensedUsers > 0) && LicensedFormUsers > 0)
            {
                buffer.AppendFormat(",");
            }

            if (LicensedFormUsers > 0)
            {
                buffer.Append(' ').AppendFormat(CultureInfo.CurrentCulture, formUserFormat, LicensedFormUsers);
            }

            if ((LicensedProcessors > 0 || LicensedUsers > 0 || LicensedFormUsers > 0) && Expires)
            {
                buffer.Append(",");
            }

            if (Expires)
            {
                buffer.Append(' ').AppendFormat(CultureInfo.CurrentCulture, expiryFormat, ExpiryDate);
            }

            // Options follow after a single space, with no comma, even when other items precede
            // them.
            if (Options != LicenseOptions.NONE)
            {
                buffer.Append(' ').AppendFormat(CultureInfo.CurrentCulture, optionsFormat, GetOptionsString());
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Gets the description attribute for a specific enumerated value
        /// </summary>
        /// <param name="value">Enumerated Value to return the description of</param>
        /// <returns>The description defined for this enumerated value, or the value.ToString method result if no attribute is found.</returns>
        public static string GetEnumDesc(Enum value)
        {
            string desc = value.ToString();
            // The field is looked up by the name ToString returns, so value must be a single
            // declared member of its enum.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // The first DescriptionAttribute found wins. Without one, the member name is returned.
            return (attributes.Length > 0) ? attributes[0].Description : desc;            
        }

        /// <summary>
        /// Gets the string representation of the flags set in the Options property.  It returns the names as defined in the description attribute for each flag.
        /// </summary>
        private string GetOptionsString()
        {
            // Flags are listed in a fixed order, OFFLINE then RESERVED2 to RESERVED8, joined by "
            // | ". For example, OFFLINE with RESERVED3 gives "<OFFLINE desc> | <RESERVED3 desc>".
            // Bits outside these flags are not shown.
            StringBuilder sb = new StringBuilder();

            if ((Options & LicenseOptions.OFFLINE) == LicenseOptions.OFFLINE)
            {
                sb.Append(GetEnumDesc(LicenseOptions.OFFLINE));
            }

            if ((Options & LicenseOptions.RESERVED2) == LicenseOptions.RESERVED2)
            {
                // A separator is written only once something has been added, so the text never
                // starts with " | ".
                if (sb.Length != 0) { sb.Append(" | "); }
                sb.Append(GetEnumDesc(LicenseOptions.RESERVED2));
            }

			if ((Options & LicenseOptions.RESERVED3) == LicenseOptions.RESERVED3)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED3));
			}

			if ((Options & LicenseOptions.RESERVED4) == LicenseOptions.RESERVED4)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED4));
			}

			if ((Options & LicenseOptions.RESERVED5) == LicenseOptions.RESERVED5)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED5));
			}

			if ((Options & LicenseOptions.RESERVED6) == LicenseOptions.RESERVED6)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED6));
			}

			if ((Options & LicenseOptions.RESERVED7) == LicenseOptions.RESERVED7)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED7));
			}

			if ((Options & LicenseOptions.RESERVED8) == LicenseOptions.RESERVED8)
			{
				if (sb.Length != 0) { sb.Append(" | "); }
				sb.Append(GetEnumDesc(LicenseOptions.RESERVED8));
			}

            return sb.ToString();
        }
	}
}
