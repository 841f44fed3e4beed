/*
 * Turns a list of ServiceInfo.Filter entries into an LDAP search filter string. Filter walks the
 * list in order and, for each entry, calls GetFilterComp, which escapes the value with EscapeValue
 * and maps the entry's operator to an LDAP_Syntax component. An "and" or "or" entry wraps
 * everything built so far together with the new component, so combinations nest to the left.
 * SchemaFilters separately collects the objectClass values.
 */
using System.Collections;
using System.Text;

using SourceCode.Providers.ADProviders.Services;
using System.Collections.Generic;
using SourceCode.Providers.ADProviders.Filters.LDAP_Syntax;

namespace SourceCode.Providers.ADProviders.Filters
{
	internal class ActiveDirectoryFilter: FilterBase
	{
		public ActiveDirectoryFilter()
		{
		}
		
		/// <summary>
		/// Creates the FilterComp object, for results of what FilterComp is used. See LDAP(RFC2254) syntax
		/// </summary>
		private FilterComp GetFilterComp(ServiceInfo.Filter filterInfo)
		{
			// Escaping runs before any wildcard is added, so a literal * in the value becomes \2a,
			// while the * added for like stays a wildcard.
			string value = EscapeValue(filterInfo.Value);
			switch(filterInfo.Operator)
			{
				case "equal":						
					return new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),value);
					
				// LDAP filters offer only <= and >=, so the strict comparisons map to the
				// inclusive ones.
				case "lessThanOrEqual":
				case "lessThan":
					return new Simple(new Attr(filterInfo.Attr),new FilterType("less"),value);
	
				case "greaterThanOrEqual":
				case "greaterThan":
					return new Simple(new Attr(filterInfo.Attr),new FilterType("greater"),value);
					
				case "notEqual":
					return new NOT(new Filter(new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),value)));
					
				// Example with value bob: prefix and suffix % give *bob*, prefix % alone gives
				// *bob, and anything else, including suffix % alone, gives bob*.
				case "like":
					if(filterInfo.Prefix == "%" && filterInfo.Suffix == "%")
					{
						return new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),new Any(new Any(value,true).ToString(),false).ToString());
					}
					else if(filterInfo.Prefix == "%")
					{
						return new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),new Any(value,true).ToString());
					}
					else
					{
						return new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),new Any(value,false).ToString());
					}
																
				default:
					// same as equal
					return new Simple(new Attr(filterInfo.Attr),new FilterType("equal"),value);																			 
			}
		}

		/// <summary>
		/// Escapes an assertion value as described in LDAP(RFC4515) string representation of search filters
		/// </summary>
		private static string EscapeValue(string value)
		{
			// Null or empty values come back unchanged. Example: a(b)* becomes a\28b\29\2a.
			if(string.IsNullOrEmpty(value))
				return value;

			StringBuilder sb = new StringBuilder(value.Length);
			foreach(char c in value)
			{
				switch(c)
				{
					case '\\': sb.Append(@"\5c"); break;
					case '*': sb.Append(@"\2a"); break;
					case '(': sb.Append(@"\28"); break;
					case ')': sb.Append(@"\29"); break;
					case '\0': sb.Append(@"\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		public override object Filter(object obj)
		{								
			// Example: [cn equal a], [sn like b, prefix %, logical or], [l equal c, logical and]
			// builds (&(|(cn=a)(sn=*b))(l=c)). An empty list leaves previousfilter null, so the
			// list must hold at least one entry.
			IEnumerator filterenum = ((List<ServiceInfo.Filter>)obj).GetEnumerator();	
			Filter previousfilter = null;
		
			while(filterenum.MoveNext())
			{
				ServiceInfo.Filter filterInfo = (ServiceInfo.Filter)filterenum.Current;					
				switch(filterInfo.Logical)
				{
					case "or":						
						OR orlogical = new OR();
						// On the first entry previousfilter is null and Add skips it, so a leading
						// or/and yields a single-member group such as (|(cn=a)).
						orlogical.Add(previousfilter);
						orlogical.Add(new Filter(GetFilterComp(filterInfo)));
						previousfilter =  new Filter(orlogical);
						break;
					
					case "and":						
						AND andlogical = new AND();
						andlogical.Add(previousfilter);
						andlogical.Add(new Filter(GetFilterComp(filterInfo)));						
						previousfilter = new Filter(andlogical);
						break;
					default:
						// An entry with any other logical value discards everything built so far
						// and starts over.
						previousfilter = new Filter(GetFilterComp(filterInfo));
						break;
				}					
			}
			return previousfilter.ToString();
		}

        public List<string> SchemaFilters(object obj)
        {
            List<string> classes = new List<string>();
            IEnumerator<ServiceInfo.Filter> filterEnum = ((List<ServiceInfo.Filter>)obj).GetEnumerator();
            // check whether filter has "objectClass" as an attribute then add it to the list
            while (filterEnum.MoveNext())
            {
                ServiceInfo.Filter filterInfo = filterEnum.Current;
                // Exact, case-sensitive match; values are returned in list order with duplicates
                // kept.
                if (filterInfo.Attr == "objectClass")
                    classes.Add(filterInfo.Value);
            }

            return classes;
        }
        			
 	}
}
