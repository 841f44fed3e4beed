/*
 * Turns an OData-style $filter query string into LINQ Where clauses on an IQueryable of IUser.
 * ForRequest stores the filter text, and Build splits it on " and " and appends one predicate per
 * part, so every part must hold. A part that starts with a listed function name is parsed as a
 * call such as startswith(a,b). Any other part is read as "operand operator operand" in exactly
 * three space-separated tokens. Each operand is either a quoted string constant or an IUser
 * property name. Comparisons ignore case under the invariant culture, and parts that do not parse
 * are dropped without error.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text;
using SourceCode.Client.Identities;
#endregion



namespace SourceCode.Services.WebApi
{
    public class ODataUserQueryBuilder
    {
        /// <summary>
        /// Splitting is purely textual, so a quoted value that contains " and " is split as well.
        /// </summary>
        private readonly string[] _splitBy = new[] { " and " };
        /// <summary>
        /// This list both decides which clauses are parsed as function calls and gives the allowed
        /// operators for three-token clauses.
        /// </summary>
        private readonly string[] _functions = new[] { "substringof", "startswith", "endswith", "eq" };
        private string _filterString = string.Empty;

        // ReSharper disable once InconsistentNaming
        private static readonly MethodInfo StringEx_Contains = typeof(StringEx).GetMethods(BindingFlags.Public | BindingFlags.Static).First(x => x.Name == nameof(StringEx.Contains));

        // ReSharper disable once InconsistentNaming
        private static readonly MethodInfo String_Equals = typeof(string).GetMethods(BindingFlags.Public | BindingFlags.Static).First(x => x.Name == nameof(string.Equals) && x.GetParameters().Length == 3 && x.GetParameters()[2].ParameterType == typeof(StringComparison));


        /// <summary>
        /// Returns the query if no function, otherwise the string without the function name.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="function"></param>
        /// <returns></returns>
        static string StripFunction(string input, out string function)
        {
            // Find the first and last occurance of the bracket.
            var start = input.IndexOf('(') + 1;
            var end = input.LastIndexOf(')');

            // Example: "startswith(DisplayName,'Jo')" gives function "startswith" and returns
            // "DisplayName,'Jo'". With no brackets, the start index is 0 and the input comes back
            // unchanged with a null function.
            if (start < end)
            {
                function = input.Substring(0, start - 1);
                return input.Substring(start, end - start);
            }

            // No Function, it has an operator
            function = null;
            return input;
        }

        /// <summary>
        /// Returns the text after the last backslash, so "DOMAIN\jo" becomes "jo". Input without a
        /// backslash is returned whole.
        /// </summary>
        static string StripDomainInfo(string input)
        {
            // Find the last occurance of the backslash.
            var start = input.LastIndexOf('\\');

            if (start < 0)
                return input;

            return input.Substring(start + 1);
        }

        /// <summary>
        /// Looks on IUser first and then on each interface it extends, because GetProperty on an
        /// interface type does not search inherited interfaces. Returns null when no match is
        /// found.
        /// </summary>
        static PropertyInfo GetUserProperty(string name)
        {
            var type = typeof(IUser);
            var p = type.GetProperty(name);
            if (p == null)
            {
                foreach (Type interfaceType in type.GetInterfaces())
                {
                    p = interfaceType.GetProperty(name);
                    if (p != null)
                        return p;
                }
            }

            return p;
        }


        public ODataUserQueryBuilder ForRequest(HttpRequestMessage request)
        {
            // FirstOrDefault gives an empty pair when there is no "$filter" key, and comparing
            // against an empty pair keeps the stored filter empty in that case. Key matching is
            // case-sensitive.
            var flt = request.GetQueryNameValuePairs().FirstOrDefault(x => x.Key == "$filter" );
            if (!new KeyValuePair<string, string>().Equals(flt))
                _filterString = flt.Value;

            var top = request.GetQueryNameValuePairs().FirstOrDefault(x => x.Key == "$top");
            return this;
        }

        public IQueryable<IUser> Build(IQueryable<IUser> query)
        {
            if (string.IsNullOrEmpty(_filterString))
                return query;

            // A filter that contains " or " anywhere is not applied at all, and the query is
            // returned unfiltered.
            if (_filterString.Contains(" or "))
                return query;

            var subclauses = _filterString.Split(_splitBy, StringSplitOptions.RemoveEmptyEntries);

            foreach (var subclause in subclauses)
            {
                // For example, "substringof('jo',DisplayName)" goes to AddLikeClause, while
                // "UserName eq 'jo'" goes to AddEqualsClause.
                if (IsContainsFunction(subclause))
                {
                    AddLikeClause(ref query, subclause);
                }
                else // equals
                {
                    AddEqualsClause(ref query, subclause);
                }
            }

            return query;
        }

        bool AddEqualsClause(ref IQueryable<IUser> query, string criterion)
        {
            // Example: "UserName eq 'jo'" splits into UserName, eq and 'jo', and becomes
            // string.Equals(user.UserName, "jo", InvariantCultureIgnoreCase). A quoted value
            // containing a space produces more than three tokens, so the clause is skipped.
            var parts = criterion.Split(new []{' '}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return false;
            
            if (!_functions.Any(x => string.Equals(x, parts[1], StringComparison.OrdinalIgnoreCase)))
                return false;

            var prms = new[] { parts[0], parts[2] };
            var predicate = CreatePredicate(parts[1], prms);
            if (predicate == null)
                return false;

            query = query.Where(predicate);
            return true;
        }

        void AddLikeClause(ref IQueryable<IUser> query, string criterion)
        {
            string func;
            var prmStr = StripFunction(criterion, out func);
            // The parameter text is split on every comma, so a quoted value containing a comma
            // gives more than two parts and the clause is dropped.
            var parameters = prmStr.Split(',');

            if (func != null && parameters.Length == 2)
            {
                var predicate = this.CreatePredicate(func, parameters);
                if (predicate != null)
                    query = query.Where(predicate);
            }
        }

        /// <summary>
        /// substringof follows OData order, with the substring first. For example,
        /// substringof('jo',DisplayName) becomes StringEx.Contains(user.DisplayName, "jo",
        /// InvariantCultureIgnoreCase). A function name outside the switch returns null, and the
        /// caller skips that clause.
        /// </summary>
        Expression<Func<IUser, bool>> CreatePredicate(string function, string[] parameters)
        {
            var user = Expression.Parameter(typeof(IUser), "user");
            Expression left = this.GetValue(user, parameters[0]);
            Expression right = this.GetValue(user, parameters[1]);
            Expression call;

            switch (function)
            {
                case "substringof":
                    var member = right as MemberExpression;
                    if (member != null && member.Member.Name.Equals(nameof(IUser.Manager)))
                        call = Expression.Call(null, String_Equals, right, left, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                    else
                        call = Expression.Call(null, StringEx_Contains, right, left, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                    break;

                case "startswith":
                    // Expression.Call by name binds to StartsWith(string, StringComparison) on the
                    // left operand, so the left side has to be a string expression.
                    call = Expression.Call(left, "StartsWith", null, right, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                    break;

                case "endswith":
                    call = Expression.Call(left, "EndsWith", null, right, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                    break;

                case "equals":
                case "eq":
                    call = Expression.Call(null, String_Equals, left, right, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                    break;
                default:
                    return null;
            }

            return Expression.Lambda<Func<IUser, bool>>(call, user);
        }

        /// <summary>
        /// A quoted operand becomes a string constant with its backslash escapes decoded. Anything
        /// else is taken as an IUser property name, and an unknown name gives a null PropertyInfo,
        /// which Expression.Property rejects with an exception.
        /// </summary>
        Expression GetValue(Expression user, string var)
        {
            var = var.Trim(' ');

            // Constants are delimited with single quotes.
            // Escape sequences inside them start with a backslash.
            if (var.StartsWith("'") && var.EndsWith("'"))
            {
                StringBuilder parsed = new StringBuilder();
                bool escapeFound = false;

                // The loop skips the outer quotes. For example, 'O\'Brien' yields O'Brien, while
                // an unknown escape such as \q keeps both the backslash and the q.
                for (int p = 1; p < var.Length - 1; ++p)
                {
                    char current = var[p];
                    if (escapeFound)
                    {
                        switch(current)
                        {
                            case '\\':
                                parsed.Append('\\');
                                break;
                            case 'r':
                                parsed.Append('\r');
                                break;

                            case 'n':
                                parsed.Append('\n');
                                break;

                            case 't':
                                parsed.Append('\t');
                                break;

                            case 'v':
                                parsed.Append('\v');
                                break;

                            case '\'':
                                parsed.Append('\'');
                                break;

                            default:
                                parsed.Append('\\').Append(current);
                                break;
                        }
                        escapeFound = false;
                    }
                    else if (current == '\\')
                    {
                        escapeFound = true; 
                    }
                    else
                    {
                        parsed.Append(current); 
                    }
                }

                return Expression.Constant(parsed.ToString());
            }

            // Else it's a property
            return Expression.Property(user, GetUserProperty(var));
        }

        bool IsContainsFunction(string criterion)
        {
            // A clause is routed by a case-sensitive prefix test against the listed names.
            return _functions.Any(criterion.StartsWith);
        }
    }
}
