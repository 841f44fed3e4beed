/*
 * Wraps one string for ValueResolver. GetGetRuntimeData tags it with ValueResolverGuid and
 * attaches a string value info that carries IsList and a SplitOnChars property taken from
 * SplitChars, which defaults to a semicolon.
 */
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class ValueResolverData : IRuntimeDataProvider
    {
        private string _splitChars;
        private bool _isList;
        private string _value;

        public ValueResolverData(string value)
        {
            _value = value;
            _splitChars = ";";
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public string SplitChars
        {
            get
            {
                return _splitChars;
            }
            set
            {
                _splitChars = value;
            }
        }

        /// <summary>
        /// False unless set, so by default the value is described as a single item.
        /// </summary>
        public bool IsList
        {
            get
            {
                return _isList;
            }
            set
            {
                _isList = value;
            }
        }

        #region IRuntimeDataProvider Members

        string IRuntimeDataProvider.GetGetRuntimeData()
        {
            RuntimeDataValueInfo info = new RuntimeDataValueInfo(typeof(string), IsList, false, true);
            // SplitChars must not be null, because ToString is called on it.
            info.Properties.Add("SplitOnChars", SplitChars.ToString());

            return new RuntimeDataBuilder(ValueResolver.ValueResolverGuid, this.Value, info).ToString();
        }

        string IRuntimeDataProvider.GetSetRuntimeData()
        {
            return string.Empty;
        }
        #endregion
    }
}
