/*
 * Maps a comparison name to its LDAP operator: equal to =, approx to ~=, greater to >=, less to
 * <=. An unknown name leaves the operator null, so ToString returns null and Simple then joins
 * attribute and value with nothing between them.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class FilterType
    {
        protected string _type;
        
        public FilterType(): this(@"equal")
        {
        }

        public FilterType(string type)
        {
            switch (type)
            {
                case "equal":
                    this._type = "=";
                    break;
                case "approx":
                    _type = "~=";
                    break;
                case "greater":
                    _type = ">=";
                    break;
                case "less":
                    _type = "<=";
                    break;
                default:
                    return;                
            }
        }

        public override string ToString()
        {
            return this._type;
        }
    }
}
