/*
 * Adds a single * wildcard to a value: isPrefix true gives *value and false gives value*. Nesting
 * the two yields *value*.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class Any
    {        
        protected string _value;
        protected bool _isPrefix;
                
        public Any(string value, bool isPrefix)
        {
            this._value = value;
            this._isPrefix = isPrefix;
        }

        public override string ToString()
        {
            if (!this._isPrefix)
            {
                return this._value + @"*";
            }
            else
            {
                return @"*" + this._value;
            }
        }
    }
}
