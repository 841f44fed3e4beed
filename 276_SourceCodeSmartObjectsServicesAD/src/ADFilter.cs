/*
 * Turns a parsed filter expression tree into an LDAP filter string for directory lookups, and
 * builds extra LDAP clauses for an attribute condition plus a set of property values. The visit
 * overrides rename each property to its directory attribute and escape its value in place, then
 * let the base visitor render text using the LDAP prefix-notation formats set in the constructors.
 * A condition on the pseudo-property Domain renders no text; it narrows the paired LDAPPaths and
 * Domains lists instead. The mapping of Name depends on QueryType, which is derived from the
 * method name, so MethodName should be set before the tree is visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.AD;
using SourceCode.SmartObjects.Services.Service.Filters;

namespace SourceCode.SmartObjects.Services.AD
{
	class ADFilter : FilterBase
	{
		#region Constructors

		/// <summary>
		/// Keeps whatever formats the base class sets; only the two where-clause constructors
		/// install the LDAP formats.
		/// </summary>
		public ADFilter()
			: base()
		{
		}

		public ADFilter(FilterExp filter)
			: base(filter)
		{
		}

		/// <summary>
		/// Sets every format to LDAP prefix notation, so an And of a and b renders as "(&amp;ab)"
		/// and a Not as "(!a)". Type formats are plain "{0}" because values are escaped in
		/// MapFilterExp before rendering.
		/// </summary>
		public ADFilter(string whereclause, bool useendswith)
			: base(whereclause)
		{
			this.FilterFormat = "{0}";
			this.OrFormat = "(|{0}{1})";
			this.OrFilterCollectionFilterFormat = "(|{0})";
			this.OrFilterCollectionPrefix = "(|";
			this.OrFilterCollectionSuffix = ")";
			this.OrFilterCollectionOperator = "|";
			this.AndFormat = "(&{0}{1})";
			this.AndFilterCollectionFilterFormat = "(&{0})";
			this.AndFilterCollectionPrefix = "(&";
			this.AndFilterCollectionSuffix = ")";
			this.AndFilterCollectionOperator = "&";
			this.PropertyFormat = "{0}";
			this.StartsWithFormat = "({0}={1}*)";

			// With useendswith true, Contains on title and "dev" renders "(title=*dev*)", a
			// substring match; with false it renders "(title=dev*)", the same as StartsWith.
			if (!useendswith)
				this.ContainsFormat = "({0}={1}*)";
			else
				this.ContainsFormat = "({0}=*{1}*)";

			this.EndsWithFormat = "({0}=*{1})";
			this.EqualFormat = "({0}={1})";
			this.LessThanFormat = "({0}<{1})";
			this.NotFormat = "(!{0})";
			this.TextFormat = "{0}";
			this.MemoFormat = "{0}";
			this.NumberFormat = "{0}";
			this.DecimalFormat = "{0}";
			this.AutonumberFormat = "{0}";
			this.YesNoFormat = "{0}";
			this.YesNoFormatProvider = null;
			this.DateTimeFormat = "{0}";
			this.DateTimeFormatProvider = null;
			this.ValueFormat = "{0}";
			this.ImageFormat = "{0}";
			this.FileFormat = "{0}";
			this.MultiValueFormat = "{0}";
			// Renders "(!(attr=*))", which matches entries where the attribute has no value;
			// visit(Equals) uses it for comparisons with an empty string.
			this.IsNullFormat = "(!({0}=*))";
		}

		/// <summary>
		/// Installs the same formats as the constructor above, including the useendswith choice and
		/// the IsNull format.
		/// </summary>
		public ADFilter(string whereclause, System.IFormatProvider propertyFormatProvider, bool useendswith) : base(whereclause)
		{
			this.FilterFormat = "{0}";
			this.OrFormat = "(|{0}{1})";
			this.OrFilterCollectionFilterFormat = "(|{0})";
			this.OrFilterCollectionPrefix = "(|";
			this.OrFilterCollectionSuffix = ")";
			this.OrFilterCollectionOperator = "|";
			this.AndFormat = "(&{0}{1})";
			this.AndFilterCollectionFilterFormat = "(&{0})";
			this.AndFilterCollectionPrefix = "(&";
			this.AndFilterCollectionSuffix = ")";
			this.AndFilterCollectionOperator = "&";
			this.PropertyFormat = "{0}";
			this.StartsWithFormat = "({0}={1}*)";

            if (!useendswith)
                this.ContainsFormat = "({0}={1}*)";
            else
                this.ContainsFormat = "({0}=*{1}*)";

			this.EndsWithFormat = "({0}=*{1})";
			this.EqualFormat = "({0}={1})";
			this.LessThanFormat = "({0}<{1})";
			this.NotFormat = "(!{0})";
			this.TextFormat = "{0}";
			this.MemoFormat = "{0}";
			this.NumberFormat = "{0}";
			this.DecimalFormat = "{0}";
			this.AutonumberFormat = "{0}";
			this.YesNoFormat = "{0}";
			this.YesNoFormatProvider = null;
			this.DateTimeFormat = "{0}";
			this.DateTimeFormatProvider = null;
			this.ValueFormat = "{0}";
			this.ImageFormat = "{0}";
			this.FileFormat = "{0}";
			this.MultiValueFormat = "{0}";
			this.IsNullFormat = "(!({0}=*))";
		}
		#endregion Constructors

		#region Properties
		public string Query { get; set; }
		public string MethodName
		{
			set
			{
				_methodname = value;
			}
		}

		private string _methodname = string.Empty;

		private Common.eQueryType _queryType;
		/// <summary>
		/// Comparisons are upper-cased, so the method name matches in any case; GetUsers and
		/// GetUsersByPath both give User. A name matching none of the nine keeps the last stored
		/// value, whether it came from the setter or an earlier match.
		/// </summary>
		public Common.eQueryType QueryType
		{
			get
			{
				if (_methodname.ToUpper() == "GETUSERS")
					_queryType = Common.eQueryType.User;
				else if (_methodname.ToUpper() == "GETUSERSBYGROUP")
					_queryType = Common.eQueryType.UsersByGroup;
				else if (_methodname.ToUpper() == "GETORGANIZATIONALUNITUSERS")
					_queryType = Common.eQueryType.OUUsers;
				else if (_methodname.ToUpper() == "GETUSERPEERS")
					_queryType = Common.eQueryType.UserPeers;
				else if (_methodname.ToUpper() == "GETUSERSBYPATH")
					_queryType = Common.eQueryType.User;
				else if (_methodname.ToUpper() == "GETORGANIZATIONALUNITS")
					_queryType = Common.eQueryType.OU;
				else if (_methodname.ToUpper() == "GETGROUPS")
					_queryType = Common.eQueryType.Group;
				else if (_methodname.ToUpper() == "GETGROUPSBYUSER")
					_queryType = Common.eQueryType.GroupsByUser;
				else if (_methodname.ToUpper() == "GETORGANIZATIONALUNITGROUPS")
					_queryType = Common.eQueryType.OUGroups;
				return _queryType;
			}
			set
			{
				_queryType = value;
			}
		}

		/// <summary>
		/// Collects each property name passed to visit(PropertyExp) once, in first-seen order.
		/// </summary>
		public List<string> RequestedProperties = new List<string>();

		/// <summary>
		/// Paired with Domains by index; FilterDomains keeps or drops an entry in both lists
		/// together.
		/// </summary>
		public List<string> LDAPPaths { get; set; }

		public List<string> Domains { get; set; }

		/// <summary>
		/// Set to true by FilterDomains only when a Domain condition matched at least one entry;
		/// nothing here resets it to false.
		/// </summary>
		public bool HasDomainExpression { get; set; }

		/// <summary>
		/// Keeps the LDAPPaths and Domains entries whose domain matches value, ignoring case.
		/// Example: Domains ["corp.local", "dev.local"] with StartsWith "dev" keeps only index 1 in
		/// both lists. The loop runs over LDAPPaths.Count and reads Domains[i], so Domains must
		/// have at least as many entries as LDAPPaths. An empty value throws before anything
		/// changes.
		/// </summary>
		void FilterDomains(Common.eVisitorType visitortype, string value)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

			List<string> lstPath = new List<string>();
			List<string> lstDomain = new List<string>();
			bool found = false;

            for (int i = 0; i < this.LDAPPaths.Count; i++)
            {
                if (visitortype == Common.eVisitorType.Equals && string.Equals(this.Domains[i], value, StringComparison.OrdinalIgnoreCase))
                    found = true;
                // Like the other three match kinds, this check ignores case.
                if (visitortype == Common.eVisitorType.Contains && this.Domains[i].IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                    found = true;
                if (visitortype == Common.eVisitorType.StartsWith && this.Domains[i].StartsWith(value, StringComparison.OrdinalIgnoreCase))
                    found = true;
                if (visitortype == Common.eVisitorType.EndsWith && this.Domains[i].EndsWith(value, StringComparison.OrdinalIgnoreCase))
                    found = true;

                if (found)
                {
                    lstPath.Add(this.LDAPPaths[i]);
                    lstDomain.Add(this.Domains[i]);
                }
                // Clears the flag so one match does not carry over to the next index.
                found = false;
            }

			if (lstPath.Count > 0)
				this.HasDomainExpression = true;

			// Replaces both lists even when nothing matched, leaving them empty, so later Domain
			// conditions can only narrow the set further.
			this.LDAPPaths = lstPath;
			this.Domains = lstDomain;
		}
		#endregion Properties

		#region Overrides
		/// <summary>
		/// Records the name as it stands at render time, then lets the base render it.
		/// </summary>
		public override string visit(PropertyExp property)
		{
			if (!RequestedProperties.Contains(property.Name))
				RequestedProperties.Add(property.Name);

			return base.visit(property);
		}

		/// <summary>
		/// Renames the attribute and escapes the value in the tree before the base renders it.
		/// </summary>
		public override string visit(LessThan lessthan)
		{
			this.MapFilterExp(lessthan.Left, lessthan.Right);
			return base.visit(lessthan);
		}

		public override string visit(GreaterThan greaterthan)
		{
			this.MapFilterExp(greaterthan.Left, greaterthan.Right);
			return base.visit(greaterthan);
		}

		/// <summary>
		/// A Domain condition is consumed here: it narrows the domain lists and returns an empty
		/// string instead of an LDAP clause. A Domain condition whose value is null falls through
		/// and is rendered like any other property.
		/// </summary>
		public override string visit(Equals equals)
		{
			bool isDomain = false;
			object value = null;

			if (equals.Left is PropertyExp)
				isDomain = (((PropertyExp)equals.Left).Name.ToUpper() == "DOMAIN");
			else if (equals.Right is PropertyExp)
				isDomain = (((PropertyExp)equals.Right).Name.ToUpper() == "DOMAIN");

			if (isDomain)
			{
				if (equals.Left is ValueExp)
					value = ((ValueExp)equals.Left).Value;
				else if (equals.Right is ValueExp)
					value = ((ValueExp)equals.Right).Value;

				if (value != null)
				{
					FilterDomains(Common.eVisitorType.Equals, value.ToString());
					return string.Empty;
				}
			}

			// Mapping runs first, so the IsNull text below already uses the directory attribute,
			// e.g. Email = "" renders "(!(mail=*))" rather than "(mail=)".
			this.MapFilterExp(equals.Left, equals.Right);

			if (equals.Left is ValueExp)
			{
				if (((ValueExp)equals.Left).Value?.ToString() == string.Empty && equals.Right is PropertyExp)
					return string.Format(this.IsNullFormat, ((PropertyExp)equals.Right).Name);
			}
            if (equals.Right is ValueExp)
            {
                if (((ValueExp)equals.Right).Value?.ToString() == string.Empty && equals.Left is PropertyExp)
                    return string.Format(this.IsNullFormat, ((PropertyExp)equals.Left).Name);
            }
            return base.visit(equals);
		}

		/// <summary>
		/// Handles Domain like visit(Equals) but with a case-insensitive substring match.
		/// </summary>
		public override string visit(Contains contains)
		{
			bool isDomain = false;
			object value = null;

			if (contains.Left is PropertyExp)
				isDomain = (((PropertyExp)contains.Left).Name.ToUpper() == "DOMAIN");
			else if (contains.Right is PropertyExp)
				isDomain = (((PropertyExp)contains.Right).Name.ToUpper() == "DOMAIN");
			
			if (isDomain)
			{
				if (contains.Left is ValueExp)
					value = ((ValueExp)contains.Left).Value;
				else if (contains.Right is ValueExp)
					value = ((ValueExp)contains.Right).Value;

				if (value != null)
				{
					FilterDomains(Common.eVisitorType.Contains, value.ToString());
					return string.Empty;
				}
			}

			this.MapFilterExp(contains.Left, contains.Right);
			// When the value side's text is empty the condition renders as an empty string, so it
			// adds nothing to the filter.
			if (contains.Left is PropertyExp && contains.Right is ValueExp || contains.Right is PropertyExp && contains.Left is ValueExp)
			{
				var obj = contains.Right is ValueExp ? ((ValueExp)contains.Right).Value : ((ValueExp)contains.Left).Value;

				if (String.IsNullOrEmpty(obj.ToString()))
					return string.Empty;
			}

			return base.visit(contains);
		}

		/// <summary>
		/// Handles Domain with a case-insensitive prefix match; otherwise maps, then lets the base
		/// render with StartsWithFormat.
		/// </summary>
		public override string visit(StartsWith startswith)
		{
			bool isDomain = false;
			object value = null;

            if (startswith.Left is PropertyExp)
                isDomain = (((PropertyExp)startswith.Left).Name.ToUpper() == "DOMAIN");
            else if (startswith.Right is PropertyExp)
                isDomain = (((PropertyExp)startswith.Right).Name.ToUpper() == "DOMAIN");

			if (isDomain)
			{
				if (startswith.Left is ValueExp)
					value = ((ValueExp)startswith.Left).Value;
				else if (startswith.Right is ValueExp)
					value = ((ValueExp)startswith.Right).Value;

				if (value != null)
				{
					FilterDomains(Common.eVisitorType.StartsWith, value.ToString());
					return string.Empty;
				}
			}

            this.MapFilterExp(startswith.Left, startswith.Right);
            return base.visit(startswith);
		}

        /// <summary>
        /// Handles Domain with a case-insensitive suffix match; otherwise maps, then lets the base
        /// render with EndsWithFormat.
        /// </summary>
        public override string visit(EndsWith endswith)
		{
			bool isDomain = false;
			object value = null;

			if (endswith.Left is PropertyExp)
				isDomain = (((PropertyExp)endswith.Left).Name.ToUpper() == "DOMAIN");
			else if (endswith.Right is PropertyExp)
				isDomain = (((PropertyExp)endswith.Right).Name.ToUpper() == "DOMAIN");

			if (isDomain)
			{
				if (endswith.Left is ValueExp)
					value = ((ValueExp)endswith.Left).Value;
				else if (endswith.Right is ValueExp)
					value = ((ValueExp)endswith.Right).Value;

				if (value != null)
				{
					FilterDomains(Common.eVisitorType.EndsWith, value.ToString());
					return string.Empty;
				}
			}

			this.MapFilterExp(endswith.Left, endswith.Right);
			return base.visit(endswith);
		}

		/// <summary>
		/// IsNull has no value to escape, so only the property name is mapped before rendering.
		/// </summary>
		public override string visit(IsNull isnull)
		{
			if (isnull.Property is PropertyExp)
				this.MapProperty(isnull.Property as PropertyExp);

			return base.visit(isnull);
		}

		public override string visit(Not not)
		{
			return base.visit(not);
		}
		#endregion Overrides
		#region Private Methods
		public string ADServiceFilterWithProperties(Dictionary<string, object> props, string adAttributeOperator, string adAttributeIncludeNonSet, string adAttributeFilterType, string adAttributeFilterValue)
		{
			string strFilter = "";
			string strAdmFilter = "";
			int count = 0;

			adAttributeFilterValue = Common.EscapeFilterChars(adAttributeFilterValue, false);
			// Each branch opens an "(&" group that stays unclosed here; the closing ")" is
			// appended after the property clauses.
			if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("false"))
				strAdmFilter = "(&(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")";
			else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("false"))
				strAdmFilter = "(&(&(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")(" + adAttributeFilterType + "=*))";
			else if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("true"))
				strAdmFilter = "(&(|(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")" + "(!" + adAttributeFilterType + "=*))";
			else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("true"))
				strAdmFilter = "(&(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")";

			// A single property goes straight inside the open group, so one ")" closes it.
			if (props.Count() == 1)
			{
				foreach (var kvp in props)
				{
					strFilter = BuildAdFilterWithProps(kvp);
				}
				return strFilter = strAdmFilter + strFilter + ")";
			}

			// Several properties get their own inner "(&" group, so the end needs two ")"
			// characters: one for that group and one for the group opened by strAdmFilter.
			foreach (var kvp in props)
			{
				if (count == 0)
				{
					strFilter = "(&" + BuildAdFilterWithProps(kvp);
					count = 1;
				}
				else
					strFilter = strFilter + BuildAdFilterWithProps(kvp);
			}
			strFilter = strAdmFilter + strFilter + ")" + ")";
			return strFilter;
		}

		/// <summary>
		/// Returns only the attribute condition, ANDed with adFilterQuery when that is non-empty.
		/// It returns an empty string when all four attribute inputs are empty. Example:
		/// "notequals", "false", title, Manager with no query give
		/// "(&amp;(!title=Manager)(title=*))".
		/// </summary>
		public string ADServiceFilterOnly(string adAttributeOperator, string adAttributeIncludeNonSet, string adAttributeFilterType, string adAttributeFilterValue, string adFilterQuery)
		{
			string strAdmFilter = "";
			if (!string.IsNullOrEmpty(adAttributeOperator) || !string.IsNullOrEmpty(adAttributeIncludeNonSet) || !string.IsNullOrEmpty(adAttributeFilterType) || !string.IsNullOrEmpty(adAttributeFilterValue))
			{
				adAttributeFilterValue = Common.EscapeFilterChars(adAttributeFilterValue, false);
				// With a query, each branch wraps the attribute clause and the query together in a
				// single "(&...)".
				if (!string.IsNullOrEmpty(adFilterQuery))
				{
					if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("false"))
						strAdmFilter = "(&(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")" + adFilterQuery + ")";
					else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("false"))
						strAdmFilter = "(&(&(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")(" + adAttributeFilterType + "=*))" + adFilterQuery + ")";
					else if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("true"))
						strAdmFilter = "(&(|(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")" + "(!" + adAttributeFilterType + "=*)" + ")" + adFilterQuery + ")";
					else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("true"))
						strAdmFilter = "(&(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")" + adFilterQuery + ")";
				}
				else
				{
					// Without a query, the attribute clause is returned alone, so an equals/false
					// condition has no "(&" wrapper.
					if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("false"))
						strAdmFilter = "(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")";
					else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("false"))
						strAdmFilter = "(&(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")(" + adAttributeFilterType + "=*))";
					else if (adAttributeOperator.Equals("equals") && adAttributeIncludeNonSet.Equals("true"))
						strAdmFilter = "(|(" + adAttributeFilterType + "=" + adAttributeFilterValue + ")" + "(!" + adAttributeFilterType + "=*)" + ")";
					else if (adAttributeOperator.Equals("notequals") && adAttributeIncludeNonSet.Equals("true"))
						strAdmFilter = "(!" + adAttributeFilterType + "=" + adAttributeFilterValue + ")";
				}
			}
			return strAdmFilter;
		}

		/// <summary>
		/// Maps one property/value pair to a single LDAP clause, escaping the value. Keys other
		/// than the four named ones are lower-cased and used as the attribute name.
		/// </summary>
		private string BuildAdFilterWithProps(KeyValuePair<string, object> prop)
		{
			string str = "";
			if (prop.Key == "Name")
			{
				string name = prop.Value.ToString();
				str = "(sAMAccountName=" + Common.EscapeFilterChars(name.Substring(name.IndexOf("\\") + 1), false) + ")";
			}
			else if (prop.Key == "OrganizationalUnit")
				str = "(ou=" + Common.EscapeFilterChars(prop.Value, false) + ")";
			else if (prop.Key == "PrimaryGroup")
				str = "(primaryGroupID=[PRIMARYGROUPID[" + Common.EscapeFilterChars(prop.Value, false) + "]])";
			else if (prop.Key == "Manager")
				str = "(manager=[MANAGER[" + Common.EscapeFilterChars(prop.Value, false) + "]])";
			else
			{
				string k = prop.Key.ToString();
				str = "(" + k.ToLower() + "=" + Common.EscapeFilterChars(prop.Value, false) + ")";
			}
			return str;
		}

		/// <summary>
		/// Renames the node in place, matching any case; names not listed stay as they are.
		/// </summary>
		private void MapProperty(PropertyExp property)
		{
			switch (property.Name.ToUpper())
			{
				case "NAME":
					// OU queries keep Name as Name, while every other query type maps it to
					// sAMAccountName. QueryType is read here, so MethodName must already be set.
					if (this.QueryType == Common.eQueryType.OU)
						property.Name = "Name";
					else
						property.Name = "sAMAccountName";
					break;
				case "MANAGER":
					property.Name = "manager";
					break;
				case "DISPLAYNAME":
					property.Name = "displayName";
					break;
				case "EMAIL":
					property.Name = "mail";
					break;
				case "DESCRIPTION":
					property.Name = "description";
					break;
				case "PRIMARYGROUP":
					property.Name = "primaryGroupID";
					break;
				case "ORGANIZATIONALUNIT":
					property.Name = "ou";
					break;
				case "SIPACCOUNT":
					property.Name = "msRTCSIP-PrimaryUserAddress";
					break;
				case "DISTINGUISHEDNAME":
					property.Name = "distinguishedName";
					break;
				case "TELEPHONENUMBER":
					property.Name = "telephoneNumber";
					break;
				case "MOBILE":
					property.Name = "mobile";
					break;
				case "HOMEPAGE":
					property.Name = "wWWHomePage";
					break;
				case "FAXNUMBER":
					property.Name = "facsimileTelephoneNumber";
					break;
				case "HOMEPHONE":
					property.Name = "homePhone";
					break;
				case "IPPHONE":
					property.Name = "ipPhone";
					break;
				case "STREETADDRESS":
					property.Name = "streetAddress";
					break;
				case "CITY":
					property.Name = "l";
					break;
				case "COUNTRY":
					property.Name = "countryCode";
					break;
				case "STATE":
					property.Name = "st";
					break;
				case "DEPARTMENT":
					property.Name = "department";
					break;
				case "COMPANY":
					property.Name = "company";
					break;
				case "TITLE":
					property.Name = "title";
					break;
				case "OFFICE":
					property.Name = "physicalDeliveryOfficeName";
					break;
			}
		}

		/// <summary>
		/// Changes the tree in place: the property node gets the directory attribute name and the
		/// value node gets its escaped value. Only property–value and property–property pairs are
		/// touched; any other pair passes through unchanged.
		/// </summary>
		private void MapFilterExp(FilterExp left, FilterExp right)
		{
			if (left is PropertyExp && right is ValueExp || right is PropertyExp && left is ValueExp)
			{
				PropertyExp prop = left is PropertyExp ? left as PropertyExp : right as PropertyExp;
				ValueExp value = right is ValueExp ? right as ValueExp : left as ValueExp;

				MapProperty(prop);

				object val = value.Value;

				// The check runs after MapProperty, so a Name property on a non-OU query reaches
				// this branch and is normalized before escaping. On an OU query it stays Name and
				// gets plain escaping.
				if (prop.Name.ToUpper() == "SAMACCOUNTNAME")
				{
					val = Common.EscapeFilterChars(Common.NormalizeNameForLDAP(val.ToString()), false);
				}
				else if (prop.Name.ToUpper() == "MEMBEROF")
				{
					// Membership, manager and primary-group values are passed through
					// Common.Tokenize with the attribute name before escaping.
					val = Common.EscapeFilterChars(SourceCode.SmartObjects.Services.AD.Common.Tokenize("MEMBEROF", val), false);
				}
				else if (prop.Name.ToUpper() == "MEMBER")
				{
					val = Common.EscapeFilterChars(SourceCode.SmartObjects.Services.AD.Common.Tokenize("MEMBER", val), false);
				}
				else if (prop.Name.ToUpper() == "MANAGER")
				{
					val = Common.EscapeFilterChars(SourceCode.SmartObjects.Services.AD.Common.Tokenize("MANAGER", val), false);
				}
				else if (prop.Name.ToUpper() == "PRIMARYGROUPID")
				{
					val = Common.EscapeFilterChars(SourceCode.SmartObjects.Services.AD.Common.Tokenize("PRIMARYGROUPID", val), false);
				}
				else
				{
					val = Common.EscapeFilterChars(val, false);
				}
				value.Value = val;
			}
			else if (left is PropertyExp && right is PropertyExp)
			{
				MapProperty(left as PropertyExp);
				MapProperty(right as PropertyExp);
			}
		}
		#endregion Private Methods
	}
}
