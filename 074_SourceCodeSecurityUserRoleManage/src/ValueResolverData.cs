/*
 * Supplies a string value as runtime data, described either as one value or as a list split on the
 * characters in SplitChars, which default to a semicolon.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Framework.Data;

namespace SourceCode.Security.UserRoleManager
{
    #region Value Resolver
    internal class ValueResolverData : IRuntimeDataProvider
    {
        string _value;
        #region Contructor
        public ValueResolverData(string value)
        {
            _value = value;
            _splitChars = ";";
        }
        #endregion

        #region IRuntimeDataProvider Members
        /// <summary>
        /// Return the Value to resolve
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        string _splitChars;
        /// <summary>
        /// Return the SplitChars in case of a collection
        /// </summary>
        public string SplitChars
        {
            get { return _splitChars; }
            set { _splitChars = value; }
        }

        bool _isList;
        public bool IsList
        {
            get { return _isList; }
            set { _isList = value; }
        }

        /// <summary>
        /// Builds value info for the string type that carries IsList and a SplitOnChars property.
        /// RuntimeDataBuilder then wraps that info with Value and a fixed identifier string, and
        /// its text form is returned.
        /// </summary>
        string IRuntimeDataProvider.GetGetRuntimeData()
        {
            RuntimeDataValueInfo info =
                new RuntimeDataValueInfo(typeof(string), IsList, false, true);
            info.Properties.Add("SplitOnChars", SplitChars.ToString());

            return new RuntimeDataBuilder("DB63807F-ABE4-4913-BD24-235EF82C7122", Value, info).ToString();

        }

        /// <summary>
        /// Nothing is provided for the set direction, so an empty string is returned.
        /// </summary>
        string IRuntimeDataProvider.GetSetRuntimeData()
        {
            return string.Empty;
        }

        #endregion

    }
    #endregion

}
