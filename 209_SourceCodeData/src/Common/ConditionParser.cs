/*
 * Turns a SQL-like WHERE condition over SmartObject properties into a SmartObjects client
 * LogicalFilter tree. It also records which objects and properties appear on each side. NextSymbol
 * tokenizes the whitespace-normalized text with one anchored regex, first rewriting BETWEEN and IN
 * into bracketed comparisons. The PredicateParser base drives parsing through the NextSymbol,
 * Evaluate and DoPredicate overrides and raises the start, bracket and end events handled here.
 * Each evaluated statement pushes a filter onto a stack and is merged with the operator that
 * preceded it or its bracket group. The end handler takes the top of the stack as the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Data.Common
{
    /// <summary>
    /// Represents the parser for parsing SQL queries containing aliased
    /// SmartObject property names and updating the corresponding
    /// <see cref="SourceCode.SmartObjects.Client.SmartObject"/> instances.
    /// </summary>
    internal class ConditionParser : PredicateParser, IDisposable
    {
        #region Private Fields

        private SourceCode.Data.SmartObjectsClient.SOCommand _cmd;
        private Context                 _context;
        /// <summary>
        /// Each entry is "Object" or "Object.Method"; these are searched, in order, when a property
        /// is written without an object name.
        /// </summary>
        private IList<string>           _soObjectNames;
        /// <summary>
        /// Normalized condition text; the BETWEEN and IN rewrites change it while parsing, so
        /// _curPos always indexes the current rewritten text.
        /// </summary>
        private string                  _conditionExpr;
        /// <summary>
        /// Offset of the first unread character in _conditionExpr.
        /// </summary>
        private int                     _curPos;
        private string                  _curExpr;
        /// <summary>
        /// Token that preceded the current one; used as the operator when merging a statement's
        /// filter or a closed bracket group.
        /// </summary>
        private Symbol                  _prevSymbol;
        /// <summary>
        /// Holds, for each open bracket, the operator that came before it, so nested groups restore
        /// their own operator when they close.
        /// </summary>
        private Stack<Symbol>           _symbolStack;
        private LogicalFilter           _logicalFilter;
        /// <summary>
        /// Partial filters waiting to be combined; after a parse its top is the whole condition.
        /// </summary>
        private Stack<LogicalFilter>    _filterStack;
        private SortedList<string, List<string>> _lhsObjects;
        private SortedList<string, List<string>> _rhsObjects;
        /// <summary>
        /// Match for the current token; Evaluate and GetLogicalFilter read its groups, so they must
        /// run before the next NextSymbol call replaces it.
        /// </summary>
        private Match                   _curMatch;
        /// <summary>
        /// Set by Evaluate when a literal was written before the property, so GetLogicalFilter
        /// mirrors the operator.
        /// </summary>
        private bool                    _operandsSwapped;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ConditionParser"/> class.
        /// </summary>
        /// <param name="soCommand">An instance of the
        /// <see cref="SourceCode.Data.SmartObjectsClient.SOCommand"/> class that
        /// contains the SmartObjects that will be referenced by the parser.
        /// </param>
        /// <param name="soObjectNames">A list of SmartObject names that are
        /// referenced by the parser.
        /// </param>
        /// <param name="conditionExpr">A SQL query containing the condition
        /// expression to be parsed.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="soCommand"/> is <see langword="null"/>.
        /// </para>
        /// -or-
        /// <para><paramref name="soObjectNames"/> is <see langword="null"/>.
        /// </para>
        /// -or-
        /// <para><paramref name="conditionExpr"/> is <see langword="null"/> or
        /// is empty string.
        /// </para>
        /// </exception>
        public ConditionParser(SourceCode.Data.SmartObjectsClient.SOCommand soCommand, IList<string> soObjectNames, string conditionExpr)
        {
            // All arguments are checked before any field is set or any event handler is attached.
            if (soCommand == null)
                throw new ArgumentNullException("soCommand");

            if (soObjectNames == null)
                throw new ArgumentNullException("soObjectNames");

            // An empty condition is rejected the same way as null, since there would be nothing to
            // tokenize.
            if (String.IsNullOrEmpty(conditionExpr))
                throw new ArgumentNullException("conditionExpr");

            _cmd = soCommand;
            _soObjectNames = soObjectNames;
            // Trimming and collapsing each whitespace run to one space makes token boundaries
            // uniform, e.g. "A  =\t1 " becomes "A = 1".
            _conditionExpr = Regex.Replace(conditionExpr.Trim(), "\\s+", " ");
            _symbolStack = new Stack<Symbol>();
            _filterStack = new Stack<LogicalFilter>();

            // These handlers reset state at the start, save and restore operators around bracket
            // groups, and take the final filter at the end; Dispose removes the same four.
            StartEvent += new EventHandler(OnSqlStart);
            StartBracketEvent += new EventHandler(OnSqlStartBracket);
            EndBracketEvent += new EventHandler(OnSqlEndBracket);
            EndEvent += new EventHandler(OnSqlFinish);

            // CacheSize is a static setting for the cache behind Regex's static methods, which
            // this class uses for Match and Split.
            Regex.CacheSize = 2;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Client.Filters.LogicalFilter"/> instance resulting from the parsed query.
        /// </summary>
        public LogicalFilter LogicalFilter
        {
            // Null until a parse ends with a filter on the stack; OnSqlStart clears it at the
            // beginning of each parse.
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                return _logicalFilter;
            }
        }

        /// <summary>
        /// Gets a collection of SmartObjects and their list of SmartProperties
        /// for properties identified on the left side of the binary expression.
        /// </summary>
        /// <remarks>
        /// <para>The key represents the aliased SmartObject name (Alias) and 
        /// the value is a list of SmartProperty names referenced by the 
        /// SmartObject.
        /// </para>
        /// <para>To obtain a collection of SmartProperty instances, pass the 
        /// SmartProperty names to the SmartObject's 
        /// <see cref="SourceCode.SmartObjects.Client.SmartObject.CreateProperties"/> method.
        /// </para>
        /// </remarks>
        public SortedList<string, List<string>> LHSObjects
        {
            // Created on first access. Keys are the object names from resolved operand triples and
            // values are property names without duplicates, filled by UpdateObjectLists.
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                if (_lhsObjects == null)
                    _lhsObjects = new SortedList<string, List<string>>();

                return _lhsObjects;
            }
        }

        /// <summary>
        /// Gets a collection of SmartObjects and their list of SmartProperties
        /// for properties identified on the right side of the binary expression.
        /// </summary>
        /// <remarks>
        /// <para>The key represents the SmartObject name and the value is a 
        /// list of SmartProperty names referenced by the SmartObject.
        /// </para>
        /// <para>To create SmartProperty instances, pass the SmartProperty 
        /// names to the SmartObject's 
        /// <see cref="SourceCode.SmartObjects.Client.SmartObject.CreateProperties"/> method.
        /// </para>
        /// </remarks>
        public SortedList<string, List<string>> RHSObjects
        {
            // Created on first access; filled only when the right operand of a statement resolves
            // to a property.
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                if (_rhsObjects == null)
                    _rhsObjects = new SortedList<string, List<string>>();

                return _rhsObjects;
            }
        }

        /// <summary>
        /// Gets the regular expression used by the parser to parse the query.
        /// </summary>
        public static string Pattern
        {
            // Rebuilt from StrUtils fragments on each call. The result is anchored with "^" and
            // matches exactly one token at the start of the remaining text: an opening bracket, a
            // whole statement, a closing bracket or a logical keyword, tried in that order, each
            // with its trailing whitespace. CONTAINS requires its second argument to start with a
            // quote, "?" or "@".
            get
            {
                string param = StrUtils.Parameter;
                string prop = PropertyPattern;
                string text = StrUtils.Text;
                string num = StrUtils.Number;
                string keyword = StrUtils.Keyword;

                // Compare (eg. x=y, x>y )
                string value = "(?<value>" + param + "{1}|" + prop + "{1}|" + text + "{1}|" + num + "{1}|" + keyword + "{1})";
                string op = "(?<operator>=|<>|!=|>|>=|<|<=)";
                // Every operand alternative wraps the same named "value" group, so within one
                // match Captures[0], [1] and [2] are the operands in written order. A property
                // operand also adds a "property" capture.
                string compare = "(?<compare_statement>" + value + "{1}\\s*" + op + "{1}\\s*" + value + "{1}\\s*)";
                
                // Between (eg. x BETWEEN y AND z, x NOT BETWEEN y AND z)
                string between = "(?<between_statement>" + value + "{1}\\s+(?<logical>\\bNOT\\b\\s+)?(?:\\bBETWEEN\\b){1}\\s+" + value + "{1}\\s+(?:\\bAND\\b){1}\\s+" + value + "{1}\\s*)";
                
                // Contains (eg. CONTAINS(x,y)
                string contains = "(?<contains_statement>(?<operator>CONTAINS\\b){1}\\s*\\x28{1}\\s*" + value + "{1}\\s*,{1}\\s*(?='|\\?|@)" + value + "{1}\\s*\\x29{1}\\s*)";
                
                // Like (eg. x LIKE y, x NOT LIKE y)
                string like = "(?<like_statement>" + value + "{1}\\s+(?<operator>(?:\\bNOT\\b\\s+)?(?:\\bLIKE\\b){1}){1}\\s+" + value + "{1}\\s*)";
                
                // In (eg. x IN (y,z), x NOT IN (y,z))
                string inHelper = "(?:\\s*" + value + "{1}\\s*(?=,|\\x29){1}(?:,{1})?)+";
                // The list holds one or more values, each followed by a comma or the closing
                // bracket; each item adds a "value" capture after the tested operand.
                string inn = "(?<in_statement>" + value + "{1}\\s+(?<logical>\\bNOT\\b\\s+)?(?:\\bIN\\b){1}\\s*\\x28{1}" + inHelper + "\\x29{1}\\s*)";
                
                // Null (eg. x IS NULL, x IS NOT NULL)
                string null1 = "(?<null_statement>" + value + "{1}\\s+(?:\\bIS\\b){1}\\s+(?<operator>(?:\\bNOT\\b\\s+)?(?:\\bNULL){1}){1}\\s*)";

                // Statements
                string statement = "(?<statement>" + compare + "{1}|" + between + "{1}|" + contains + "{1}|" + like + "{1}|" + inn + "{1}|" + null1 + "{1})";
                
                // Logical
                string sbracket = "(?<startbracket>\\x28\\s*)";
                string ebracket = "(?<endbracket>\\x29\\s*)";
                // NOT, OR and AND are matched only as whole words, so names that merely begin with
                // these letters are not split.
                string logical = "(?<logical>(?:NOT\\b|\\bOR\\b|\\bAND\\b){1}\\s*)";
                
                // Result
                return "^(?:" + sbracket + "{1}|" + statement + "{1}|" + ebracket + "{1}|" + logical + "{1})";
            }
        }

        private static string PropertyPattern
        {
            get
            {
                string id = StrUtils.Identifier;
                
                return "(?<property>(?!@{1})(?:" + id + "{1}\\x2E{1}){0,2}" + id + "{1})";
            }
        }

        #endregion

        #region PredicateParser Overrides

        /// <summary>
        /// Returns the next token and moves _curPos past it, leaving its match in _curMatch.
        /// BETWEEN and IN are never returned as statements: they are rewritten into bracketed
        /// comparisons inside _conditionExpr, and the loop runs again at the same offset, so the
        /// next pass returns the new opening bracket or NOT. A failed match, or a match of no
        /// handled kind, yields Symbol.Unknown.
        /// </summary>
        protected override Symbol NextSymbol()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            // Captured before advancing, so while the statement returned by this call is
            // evaluated, _prevSymbol holds the token that preceded it.
            _prevSymbol = CurrentSymbol;

            // Has reached end of expression, just return
            if (_curPos == _conditionExpr.Length)
                return Symbol.End;
            
            // Repeats only after a BETWEEN or IN rewrite; every other branch returns or breaks.
            while (true)
            {
                if (_curPos > 0)
                    _curExpr = _conditionExpr.Substring(_curPos);
                else
                    _curExpr = _conditionExpr;

                // Because the pattern is anchored, a successful match starts at index 0 of
                // _curExpr; text that does not begin with a valid token fails here instead of
                // being skipped.
                _curMatch = Regex.Match(_curExpr, Pattern, RegexOptions.IgnoreCase);

                if (! _curMatch.Success)
                    break;  // Syntax error

                _curPos += _curMatch.Index;
                // The trimmed token is only tested by its first character or by whole-word
                // comparison, to tell brackets and logical keywords from statements.
                string curSymbol = _conditionExpr.Substring(_curPos, _curMatch.Length).Trim();

                if (curSymbol[0] == '(')
                {
                    // Capture positions are relative to _curExpr, so adding index and length moves
                    // _curPos past the bracket and the whitespace the group consumed.
                    _curPos += _curMatch.Groups["startbracket"].Captures[0].Index;
                    _curPos += _curMatch.Groups["startbracket"].Captures[0].Length;
                    
                    return Symbol.StartBracket;
                }
                else if (curSymbol[0] == ')')
                {
                    _curPos += _curMatch.Groups["endbracket"].Captures[0].Index;
                    _curPos += _curMatch.Groups["endbracket"].Captures[0].Length;
                    
                    return Symbol.EndBracket;
                }
                else if (curSymbol.Equals("NOT", StringComparison.OrdinalIgnoreCase))
                {
                    // For a remainder starting with "NOT A=1", this adds index 0 and then length 4
                    // for "NOT ", leaving _curPos at "A".
                    _curPos += _curMatch.Groups["logical"].Captures[0].Index;
                    _curPos += _curMatch.Groups["logical"].Captures[0].Length;
                    
                    return Symbol.Not;
                }
                else if (curSymbol.Equals("OR", StringComparison.OrdinalIgnoreCase))
                {
                    _curPos += _curMatch.Groups["logical"].Captures[0].Index;
                    _curPos += _curMatch.Groups["logical"].Captures[0].Length;
                    
                    return Symbol.Or;
                }
                else if (curSymbol.Equals("AND", StringComparison.OrdinalIgnoreCase))
                {
                    _curPos += _curMatch.Groups["logical"].Captures[0].Index;
                    _curPos += _curMatch.Groups["logical"].Captures[0].Length;
                    
                    return Symbol.And;
                }
                else if (_curMatch.Groups["compare_statement"].Captures.Count > 0)
                {
                    // Moves past the whole statement and its trailing whitespace, so the next call
                    // starts at the following token.
                    _curPos += _curMatch.Groups["statement"].Captures[0].Index + _curMatch.Groups["statement"].Captures[0].Length;
                    
                    return Symbol.Statement;
                }
                else if (_curMatch.Groups["between_statement"].Captures.Count > 0)
                {
                    // The three value captures are the tested operand and the lower and upper
                    // bounds, in written order.
                    string lhsValue = _curMatch.Groups["value"].Captures[0].Value;
                    string bet1Value = _curMatch.Groups["value"].Captures[1].Value;
                    string bet2Value = _curMatch.Groups["value"].Captures[2].Value;
                    StringBuilder matchBuilder = new StringBuilder(lhsValue);

                    // Example: "Qty BETWEEN 1 AND 5" becomes "(Qty >= 1 AND Qty <= 5)". With NOT,
                    // the same text is prefixed with "NOT(" instead of "(".
                    matchBuilder.Append(" >= ");
                    matchBuilder.Append(bet1Value);
                    matchBuilder.Append(" AND ");
                    matchBuilder.Append(lhsValue);
                    matchBuilder.Append(" <= ");
                    matchBuilder.Append(bet2Value);

                    // Within this match the "logical" group is captured only by the optional NOT
                    // of the BETWEEN alternative.
                    if (_curMatch.Groups["logical"].Captures.Count > 0)
                        matchBuilder.Insert(0, "NOT(");
                    else
                        matchBuilder.Insert(0, "(");

                    matchBuilder.Append(")");

                    // _curPos is left unchanged, so the next loop pass matches the rewritten text
                    // at the same offset. String.Replace substitutes every occurrence of the
                    // matched text.
                    _conditionExpr = _conditionExpr.Replace(_curMatch.Groups["between_statement"].Value, matchBuilder.ToString());

                    // force continue
                }
                else if (_curMatch.Groups["contains_statement"].Captures.Count > 0)
                {
                    // Map `CONTAINS(X,Y)` to LIKE PropertyExpression
                    _curPos += _curMatch.Groups["statement"].Captures[0].Index + _curMatch.Groups["statement"].Captures[0].Length;
                    
                    // No rewrite is needed here; GetLogicalFilter later wraps the CONTAINS value
                    // in percent signs and handles it as LIKE.
                    return Symbol.Statement;
                }
                else if (_curMatch.Groups["like_statement"].Captures.Count > 0)
                {
                    _curPos += _curMatch.Groups["statement"].Captures[0].Index + _curMatch.Groups["statement"].Captures[0].Length;
                    
                    return Symbol.Statement;
                }
                else if (_curMatch.Groups["in_statement"].Captures.Count > 0)
                {
                    // Example: "Id IN (1,2,3)" becomes "(Id=1 OR Id=2 OR Id=3)", and a NOT form is
                    // prefixed with "NOT (" instead. Captures from index 1 on are the list items.
                    string lhsValue = _curMatch.Groups["value"].Captures[0].Value;
                    StringBuilder matchBuilder = new StringBuilder(lhsValue);

                    matchBuilder.Append('=');
                    for (int i = 1; i < _curMatch.Groups["value"].Captures.Count; i++)
                    {
                        // Each item after the first repeats " OR " and the tested operand, so a
                        // one-item list yields just "(Id=1)".
                        if (i > 1)
                        {
                            matchBuilder.Append(" OR ");
                            matchBuilder.Append(lhsValue);
                            matchBuilder.Append('=');
                        }

                        string rhsValue = _curMatch.Groups["value"].Captures[i].Value;
                        matchBuilder.Append(rhsValue);
                    }
                    
                    if (_curMatch.Groups["logical"].Captures.Count > 0)
                        matchBuilder.Insert(0, "NOT (");
                    else
                        matchBuilder.Insert(0, "(");

                    matchBuilder.Append(")");

                    // As with BETWEEN, the loop then re-matches from the unchanged offset.
                    _conditionExpr = _conditionExpr.Replace(_curMatch.Groups["in_statement"].Value, matchBuilder.ToString());

                    // force continue
                }
                else
                    break;
            }

            // IS NULL statements arrive here because the loop's final else breaks out for them. A
            // failed match also breaks out, has no null_statement capture and falls through to
            // Unknown.
            if (_curMatch.Groups["null_statement"].Captures.Count > 0)
            {
                _curPos += _curMatch.Groups["statement"].Captures[0].Index + _curMatch.Groups["statement"].Captures[0].Length;
                
                return Symbol.Statement;
            }

            return Symbol.Unknown;
        }

        /// <summary>
        /// Resolves the operands of the current statement from _curMatch and sends them to an
        /// Evaluate*Expression helper. The helper pushes a filter and returns true, or returns null
        /// when an object, method, property or operator cannot be resolved. Properties become
        /// {object, property, method} triples via InitializeExpression. Literals become one-element
        /// arrays with single quotes removed.
        /// </summary>
        protected override bool? Evaluate()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            // Special case: When lhs and rhs are both Values, make lhs a Property
            bool rhsIsValue = false;
            // rhsIsValue is set when the statement holds no property at all; lhsIsValue is set
            // when it holds fewer than two properties. Their combination picks the helper below.
            bool lhsIsValue = false;
            // Reset for every statement, because GetLogicalFilter reads it when choosing the
            // operator.
            _operandsSwapped = false;

            // Get LHS property name value
            string[] lhsType = null;
            // With a single property, Captures[0] is that property wherever it was written; the
            // literal is then picked from the value captures further down.
            if (_curMatch.Groups["property"].Captures.Count > 0)
            {
                // A dotted reference such as "Customer.Name" splits into two parts;
                // PropertyPattern allows one to three.
                lhsType = Regex.Split(_curMatch.Groups["property"].Captures[0].Value, "\\.");
                lhsType = InitializeExpression(lhsType);

                if (lhsType == null)
                    return null;
            }
            else
            {
                // No property at all, so the first operand is a literal and is kept as written
                // apart from quote removal.
                rhsIsValue = true;
                lhsType = new string[1] { _curMatch.Groups["value"].Captures[0].Value };

                // Remove quotes, if any
                if (StrUtils.GetQuoteType(lhsType[0]) == StrUtils.QuoteType.SingleQuotes)
                    lhsType[0] = StrUtils.RemoveQuotes(lhsType[0]);
            }

            // Get RHS property name value
            string[] rhsType = null;
            if (_curMatch.Groups["property"].Captures.Count > 1)
            {
                rhsType = Regex.Split(_curMatch.Groups["property"].Captures[1].Value, "\\.");
                rhsType = InitializeExpression(rhsType);

                if (rhsType == null)
                    return null;
            }
            else
            {
                lhsIsValue = true;

                // An IS NULL match has a single value capture, so the absent operand becomes an
                // empty string.
                if (_curMatch.Groups["value"].Captures.Count > 1)
                {
                    // Positions decide which capture is the literal. For "Age = 5" the property is
                    // at 0 and value capture 1 ("5") comes later, so it is used. For "5 > Age"
                    // value capture 1 is the property itself at the same index, so capture 0 ("5")
                    // is taken and the operands are marked as swapped, turning ">" into "<".
                    if (rhsIsValue)
                        rhsType = new string[1] { _curMatch.Groups["value"].Captures[1].Value };
                    else if (_curMatch.Groups["property"].Captures[0].Index < _curMatch.Groups["value"].Captures[1].Index)
                        rhsType = new string[1] { _curMatch.Groups["value"].Captures[1].Value };
                    else
                    {
                        rhsType = new string[1] { _curMatch.Groups["value"].Captures[0].Value };
                        _operandsSwapped = true;
                    }

                    // Remove quotes, if any
                    if (StrUtils.GetQuoteType(rhsType[0]) == StrUtils.QuoteType.SingleQuotes)
                        rhsType[0] = StrUtils.RemoveQuotes(rhsType[0]);
                }
                else
                    rhsType = new string[1] { String.Empty };
            }

            // Two properties of the same object go through EvaluateValueExpression with both
            // triples; properties of different objects go through EvaluatePropertyExpression.
            if (!(rhsIsValue || lhsIsValue))
            {
                // Check if lhs and rhs are both Property of the same SmartObject
                if (lhsType[0].Equals(rhsType[0], StringComparison.CurrentCultureIgnoreCase))
                    return EvaluateValueExpression(lhsType, rhsType);    // Use SmartObject Lookup
                
                return EvaluatePropertyExpression(lhsType, rhsType);
            }

            // One property and one literal: the property triple is passed first.
            if (!rhsIsValue && lhsIsValue)
            {
                // lhs is value
                return EvaluateValueExpression(lhsType, rhsType);
            }

            if (rhsIsValue && !lhsIsValue)
            {
                // rhs is value
                return EvaluateValueExpression(rhsType, lhsType);
            }

            // both are values
            return EvaluateExpression(lhsType, rhsType);
        }

        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Normalizes a split property reference into the triple {object, property, method}, which
        /// GetSmartProperty and UpdateObjectLists index by position. Returns null when it cannot,
        /// and Evaluate then returns null. Arrays of more than three parts are rejected.
        /// </summary>
        private string[] InitializeExpression(string[] exp)
        {
            if (exp == null || exp.Length == 0)
                return null;

            // Three parts can mean a two-part object name plus a property, or an object, a method
            // and a property; the cached-object lookup decides.
            if (exp.Length == 3)
            {
                // Most likely a Property reference - Check if a SmartObject has been defined with property[0]
                SmartObject smo = SOUtils.GetCachedSmartObject(_cmd.Connection, StrUtils.RemoveQuotes(exp[0] + "." + exp[1]));
                // No object is cached under "A.B", so "A.B.C" is read as object, method, property
                // and reordered to {A, C, B}. A leading "[" on the first part and a trailing "]"
                // on the second are stripped.
                if (smo == null)
                {
                    if (exp[0].StartsWith("[") && exp[1].EndsWith("]"))
                        exp = new string[3] { exp[0].Substring(1), exp[2], exp[1].Substring(0, exp[1].Length - 1) };
                    else
                        exp = new string[3] { exp[0], exp[2], exp[1] };
                }
                else
                {
                    // An object exists under the first two parts: it supplies its ResultName, the
                    // third part is the property, and the object's default list method is used.
                    exp = new string[3] { smo.ResultName, exp[2], string.Empty };
                    // No method provided - Use default list method
                    exp[2] = SOUtils.GetDefaultListMethod(_cmd.Connection, exp[0]).Name;
                }
                    
                // Clean-up
                for(int i = 0; i < 3; i++)
                    exp[i] = StrUtils.RemoveQuotes(exp[i]);
            }
            else if (exp.Length == 2)
            {
                // Free-form condition
                exp = new string[3] { StrUtils.RemoveQuotes(exp[0]), StrUtils.RemoveQuotes(exp[1]), string.Empty };
                // Two parts are an object and a property; the object's default list method is
                // assumed.
                exp[2] = SOUtils.GetDefaultListMethod(_cmd.Connection, exp[0]).Name;
            }
            else if (exp.Length == 1)
            {
                // Free-form condition with no SmartObject or method name provided
                // Attempt to deduce SmartObject and method names

                // Clean-up
                string propName = StrUtils.RemoveQuotes(exp[0]);

                // Loop thru each SmartObject and lookup each method signature for a matching parameter name
                foreach (string soName in _soObjectNames)
                {   
                    // The first candidate whose method has the property as an output parameter
                    // (Output context) or input parameter (Input context) wins, so list order
                    // decides between objects that share a property name.
                    string[] split = Regex.Split(StrUtils.RemoveQuotes(soName), "\\.");

                    if (split.Length == 2)
                    {
                        exp = new string[3];
                        exp[0] = split[0];
                        exp[1] = propName;
                        exp[2] = split[1];
                    }
                    else
                    {
                        exp = new string[3];
                        exp[0] = split[0];
                        exp[1] = propName;
                        exp[2] = SOUtils.GetDefaultListMethod(_cmd.Connection, exp[0]).Name;
                    }

                    SmartObject soObject = SOUtils.GetCachedSmartObject(_cmd.Connection, exp[0]);

                    // Names with no cached object are skipped and the search moves on.
                    if (soObject != null)
                    {
                        SmartMethodBase method = null;
                        if (SOUtils.IsListMethod(soObject, exp[2]))
                        {
                            method = soObject.ListMethods[exp[2]];
                        }
                        else
                        {
                            method = soObject.Methods[exp[2]];
                        }
                        
                        // For each candidate, output parameters are checked before input ones when
                        // both context flags are set.
                        if ((_context & Context.Output) == Context.Output && 
                            SOUtils.IsOutputParameter(method, propName))
                        {
                            return exp;
                        }
                        else if ((_context & Context.Input) == Context.Input && 
                            SOUtils.IsInputParameter(method, propName))
                        {
                            return exp;
                        }
                    }
                }

                // No SmartObject or Method found with the specified property name at this point
                return null;
            }
            else
                return null;

            return exp;
        }

        /// <summary>
        /// Both operands are literals: builds a filter that compares two ValueExpressions and
        /// merges it with the preceding operator.
        /// </summary>
        private bool? EvaluateExpression(string[] lhs, string[] rhs)
        {
            // Both are Values
            LogicalFilter filter = GetLogicalFilter(null, lhs[0], null, rhs[0]);
            if (filter == null)
                return null;

            // Merge filter with stack
            MergeFilter(filter, _prevSymbol);

            return true;
        }

        /// <summary>
        /// Handles properties of two different objects. Both objects must load and both properties
        /// must resolve in the current context before anything is recorded. The filter then
        /// compares two PropertyExpressions.
        /// </summary>
        private bool? EvaluatePropertyExpression(string[] lhs, string[] rhs)
        {
            // Both are Properties of different SmartObjects
            SmartObject[] objects = SOUtils.GetSmartObjects(_cmd.Connection, new string[2] { lhs[0], rhs[0] }, true);

            if (objects == null || objects.Length == 0)
                return null;

            // The returned array follows the requested order, so index 0 is the left object and
            // index 1 the right.
            if (objects[0] == null || objects[1] == null)
                return null;

            // Lookup lhs SmartObject Property type
            SmartProperty lhsProperty = GetSmartProperty(objects[0], lhs);
            if (lhsProperty == null)
                return null;

            // Lookup rhs SmartObject Property type
            SmartProperty rhsProperty = GetSmartProperty(objects[1], rhs);
            if (rhsProperty == null)
                return null;

            // Recording happens only after both lookups succeed, so a statement that fails here
            // leaves LHSObjects and RHSObjects unchanged.
            UpdateObjectLists(lhs, rhs);

            LogicalFilter filter = GetLogicalFilter(lhsProperty, string.Empty, rhsProperty, string.Empty);
            if (filter == null)
                return null;

            // Merge filter with stack
            MergeFilter(filter, _prevSymbol);

            return true;
        }

        /// <summary>
        /// Handles statements where lhs is a property triple and rhs is either a one-element
        /// literal or, for two properties of one object, a second triple. When rhs is not resolved
        /// to a property, rhs[0] is passed to GetLogicalFilter as the literal value.
        /// </summary>
        private bool? EvaluateValueExpression(string[] lhs, string[] rhs)
        {
            // One is Value
            // Logic: rhs represents the SmartObject Property
            //        lhs represents the Value

            // Check if lhs exists
            SmartObject lhsObject = SOUtils.GetCachedSmartObject(_cmd.Connection, lhs[0]);
            if (lhsObject == null)
                return null;

            UpdateObjectLists(lhs, null);

            // rhs is Property from SmartObject
            // Check if rhs exists
            SmartObject rhsObject = null;
            // A literal array has one element, so this block runs only when rhs is a property
            // triple.
            if (rhs.Length >= 2)
            {
                rhsObject = SOUtils.GetCachedSmartObject(_cmd.Connection, rhs[0]);
                if (rhsObject == null)
                    return null;

                UpdateObjectLists(null, rhs);
            }

            // Lookup SmartObject Property type on lhs
            SmartProperty lhsProperty = GetSmartProperty(lhsObject, lhs);
            if (lhsProperty == null)
                return null;

            SmartProperty rhsProperty = null;
            if (rhs.Length >= 2)
            {
                // Lookup SmartObject Property type on rhs
                rhsProperty = GetSmartProperty(rhsObject, rhs);
            }

            // Set filters with property for lhs 
            // Switch propValue for rhs
            LogicalFilter filter = GetLogicalFilter(lhsProperty, string.Empty, rhsProperty, rhs[0]);
            if (filter == null)
                return null;

            // Merge filter with stack
            MergeFilter(filter, _prevSymbol);

            return true;
        }

        /// <summary>
        /// Finds the property named exp[1] on method exp[2] of the object. Returns null when exp is
        /// not a triple, when the method is neither a list nor a scalar method, or when the
        /// property is not a parameter of a kind allowed by _context.
        /// </summary>
        private SmartProperty GetSmartProperty(SmartObject soObject, string[] exp)
        {
            if (soObject == null)
                throw new ArgumentNullException("soObject");

            if (exp == null)
                throw new ArgumentNullException("exp");
            
            if (exp.Length != 3)
                return null;

            SmartMethodBase method = null;
            if (SOUtils.IsListMethod(soObject, exp[2]))
            {
                method = soObject.ListMethods[exp[2]];
            }
            else if (SOUtils.IsScalarMethod(soObject, exp[2]))
            {
                method = soObject.Methods[exp[2]];
            }
            else
                return null;

            // Output is checked before Input. A context of only Joined matches neither check and
            // returns null.
            if ((_context & Context.Output) == Context.Output && SOUtils.IsOutputParameter(method, exp[1]))
                return method.ReturnProperties[exp[1]];
            else if ((_context & Context.Input) == Context.Input && SOUtils.IsInputParameter(method, exp[1]))
                return method.InputProperties[exp[1]];
            else
                return null;
        }

        /// <summary>
        /// Produces the name used in a PropertyExpression. Parameters arrive with no SmartObject
        /// and are cast to SmartParameter to reach their owning object. In a Joined context the
        /// name is qualified: ResultName "Order" and property "Total" give "Order.Total"; otherwise
        /// just "Total".
        /// </summary>
        private string GetFilterName(SmartProperty property)
        {
            if (property.SmartObject == null)
            {
                SmartParameter param = (SmartParameter)property;

                if ((_context & Context.Joined) == Context.Joined)
                {
                    StringBuilder builder = new StringBuilder();

                    builder.Append(param.ParentMethod.ParentObject.ResultName);
                    builder.Append(".");
                    builder.Append(param.Name);

                    return builder.ToString();
                }

                return param.Name;
            }

            // Check if aliased properties are used
            if ((_context & Context.Joined) == Context.Joined)
            {
                StringBuilder builder = new StringBuilder();

                builder.Append(property.SmartObject.ResultName);
                builder.Append(".");
                builder.Append(property.Name);

                return builder.ToString();
            }

            return property.Name;
        }

        /// <summary>
        /// Converts a LIKE pattern into StartsWith, Contains and EndsWith filters joined with And;
        /// only "%" is treated as a wildcard. Text with no "%" becomes Equals. Example: "ab%cd%ef"
        /// gives And(And(StartsWith "ab", Contains "cd"), EndsWith "ef"), and "%abc%" gives
        /// Contains "abc" alone. Returns null for empty input, for a non-matching pattern, or for
        /// "%" alone, which captures nothing.
        /// </summary>
        private static LogicalFilter GetLikeFilter(Filter lhsFilter, string rhsValue)
        {
            if (String.IsNullOrEmpty(rhsValue))
                return null;

            if (! rhsValue.Contains("%"))
                return new Equals(lhsFilter, new ValueExpression(rhsValue, default(PropertyType)));

            LogicalFilter like = null;
            // startswith is the text before the first "%", each contains capture is text between
            // two "%" signs, endswith is text after the last "%", and an optional trailing "%" is
            // allowed.
            Match m = Regex.Match(rhsValue, @"^(?<startswith>(?!%)[^%]+)?(?:%{1}(?<contains>[^%]+(?=%))+)*(?:%{1}(?<endswith>[^%]+(?<!%)){1})?%?$");

            if (m.Success)
            {
                LogicalFilter filters = null;

                if (m.Groups["startswith"].Captures.Count > 0)
                {
                    Filter f = new ValueExpression(m.Groups["startswith"].Captures[0].Value, default(PropertyType));
                    filters = new StartsWith(lhsFilter, f);
                }

                Contains c = null;
                if (m.Groups["contains"].Captures.Count > 0)
                {
                    // Each middle segment adds one Contains, and-ed onto what has been built so
                    // far in written order.
                    foreach (Capture f in m.Groups["contains"].Captures)
                    {
                        Filter t = new ValueExpression(f.Value, default(PropertyType));
                        c = new Contains(lhsFilter, t);
                        if (filters != null)
                            filters = new And(filters, c);
                        else
                            filters = c;
                    }
                }

                EndsWith e = null;
                if (m.Groups["endswith"].Captures.Count > 0)
                {
                    Filter f = new ValueExpression(m.Groups["endswith"].Captures[0].Value, default(PropertyType));
                    e = new EndsWith(lhsFilter, f);
                    if (filters != null)
                        filters = new And(filters, e);
                    else
                        filters = e;
                }

                if (filters != null)
                    like = filters;
            }

            return like;
        }

        private LogicalFilter GetLogicalFilter(SmartProperty lhsProperty, string lhsValue, SmartProperty rhsProperty, string rhsValue)
        {
            Filter lhs;
            Filter rhs;
            LogicalFilter result = null;

            if (lhsProperty == null)
            {
                PropertyType lhsPropertyType = default(PropertyType);
                // "?" needs a property on the other side to know which parameter to read: "Age =
                // ?" reads "@Age".
                if ("?".Equals(lhsValue) && rhsProperty != null)
                {
                    lhsValue = SOUtils.GetPropertyValue("@" + rhsProperty.Name, _cmd.Parameters);
                    lhsPropertyType = rhsProperty.Type;
                }
                else if (lhsValue.StartsWith("@"))
                {
                    string lhsKey = lhsValue;
                    lhsValue = SOUtils.GetPropertyValue(lhsKey, _cmd.Parameters);
                    // The parameter's type is used only when it produced a value; otherwise the
                    // other side's property type is used when there is one.
                    if (lhsValue != null)
                        lhsPropertyType = (PropertyType)_cmd.Parameters[lhsKey].SODbType;
                    else if (rhsProperty != null)
                        lhsPropertyType = rhsProperty.Type;

                }
                else
                {
                    lhsValue = SOUtils.GetPropertyValue(lhsValue, null);
                    if (rhsProperty != null)
                        lhsPropertyType = rhsProperty.Type;
                }

                lhs = new ValueExpression(lhsValue, lhsPropertyType);
            }
            else
                lhs = new PropertyExpression(GetFilterName(lhsProperty), lhsProperty.Type);

            if (rhsProperty == null)
            {
                PropertyType rhsPropertyType = default(PropertyType);

                if ("?".Equals(rhsValue) && lhsProperty != null)
                {
                    rhsValue = SOUtils.GetPropertyValue("@" + lhsProperty.Name, _cmd.Parameters);
                    rhsPropertyType = lhsProperty.Type;
                }
                else if (rhsValue.StartsWith("@"))
                {
                    string rhsKey = rhsValue;
                    rhsValue = SOUtils.GetPropertyValue(rhsKey, _cmd.Parameters);
                    if (rhsValue != null)
                        rhsPropertyType = (PropertyType)_cmd.Parameters[rhsKey].SODbType;
                    else if (lhsProperty != null)
                        rhsPropertyType = lhsProperty.Type;

                }
                else
                {
                    rhsValue = SOUtils.GetPropertyValue(rhsValue, null);
                    if (lhsProperty != null)
                        rhsPropertyType = lhsProperty.Type;
                }

                rhs = new ValueExpression(rhsValue, rhsPropertyType);
            }
            else
                rhs = new PropertyExpression(GetFilterName(rhsProperty), rhsProperty.Type);

            // Taken from the current match; ValidateOperator turns keyword forms into canonical
            // strings.
            string match = ValidateOperator(_curMatch.Groups["operator"].Captures[0].Value);
            // A literal written before the property was moved to the right, so the operator is
            // reversed with it.
            if (_operandsSwapped)
                match = ReverseOperator(match);

            switch (match)
            {
                case "=":
                    result = new Equals(lhs, rhs);
                    break;
                // Both spellings of not-equal become Not(Equals).
                case "<>":
                case "!=":
                    result = new Not(new Equals(lhs, rhs));
                    break;
                case "<":
                    result = new LessThan(lhs, rhs);
                    break;
                case ">":
                    result = new GreaterThan(lhs, rhs);
                    break;
                // "<=" is expressed as Or(LessThan, Equals); ">=" below does the same with
                // GreaterThan.
                case "<=":
                    LessThan lt = new LessThan(lhs, rhs);
                    Equals eq = new Equals(lhs, rhs);
                    result = new Or() { Left = lt, Right = eq };
                    break;
                case ">=":
                    GreaterThan gt = new GreaterThan(lhs, rhs);
                    Equals eq1 = new Equals(lhs, rhs);
                    result = new Or() { Left = gt, Right = eq1 };
                    break;
                // Requires a property on the left and a literal on the right. The value is
                // wrapped, so "abc" becomes "%abc%", and the LIKE case turns it into a single
                // Contains.
                case "CONTAINS":
                    // ASSUMPTION: CONTAINS always maps to LIKE %string% where string can exist on either LHSor RHS (LHS is most common)
                    // Map contains to LIKE if RHS is string
                    if (lhsProperty == null)
                        return null;
                        
                    if (rhsProperty != null)
                        return null;

                    rhsValue = "%" + rhsValue + "%";
                    goto case "LIKE";
                case "IS NULL":
                case "IS NOT NULL":
                    if (lhsProperty == null)
                        return null;

                    result = new IsNull(lhs as PropertyExpression);

                    // "IS NOT NULL" is 11 characters and "IS NULL" is 7, so only the negated form
                    // is wrapped in Not.
                    if (match.Length > 7)
                        result = new Not(result);
                    
                    break;
                // With a property on the right there is no pattern to expand, so LIKE and NOT LIKE
                // fall back to equality between the two properties.
                case "NOT LIKE":
                    if (rhsProperty == null)
                        result = GetLikeFilter(lhs, rhsValue);
                    else
                        result = new Equals(lhs, rhs);

                    result = new Not(result);
                    break;
                case "LIKE":
                    if (rhsProperty == null)
                        result = GetLikeFilter(lhs, rhsValue);
                    else 
                        result = new Equals(lhs, rhs);
                    break;
                // Any other operator returns null, and the statement fails.
                default:
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Pushes the new filter, if any, then combines the stack top according to mergeSymbol. Not
        /// wraps the top. And and Or pop the right operand first, then the left, so the earlier
        /// filter stays on the left. Other symbols leave the pushed filter for a later merge.
        /// Example: after "A=1" is pushed, "B=2" preceded by OR yields Or(A=1, B=2).
        /// </summary>
        private void MergeFilter(LogicalFilter filter, Symbol mergeSymbol)
        {
            if (filter != null)
                _filterStack.Push(filter);

            switch (mergeSymbol)
            {
                case Symbol.Not:
                    Not not = new Not(_filterStack.Pop());
                    _filterStack.Push(not);
                    break;
                case Symbol.And:
                    LogicalFilter rightAnd = _filterStack.Pop();
                    And and = new And(_filterStack.Pop(), rightAnd);
                    _filterStack.Push(and);
                    break;
                case Symbol.Or:
                    LogicalFilter rightOr = _filterStack.Pop();
                    Or or = new Or(_filterStack.Pop(), rightOr);
                    _filterStack.Push(or);
                    break;
            }
        }

        /// <summary>
        /// Adds exp[1] under key exp[0], creating the list on first use and ignoring duplicates.
        /// Either argument may be null to skip that side.
        /// </summary>
        private void UpdateObjectLists(string[] lhs, string[] rhs)
        {
            if (lhs != null)
            {
                if (! LHSObjects.ContainsKey(lhs[0]))
                {
                    LHSObjects.Add(lhs[0], new List<string>());
                    LHSObjects[lhs[0]].Add(lhs[1]);
                }
                else
                {
                    if (! LHSObjects[lhs[0]].Contains(lhs[1]))
                        LHSObjects[lhs[0]].Add(lhs[1]);
                }
            }
            
            if (rhs != null)
            {
                if (! RHSObjects.ContainsKey(rhs[0]))
                {
                    RHSObjects.Add(rhs[0], new List<string>());
                    RHSObjects[rhs[0]].Add(rhs[1]);
                }
                else
                {
                    if (! RHSObjects[rhs[0]].Contains(rhs[1]))
                        RHSObjects[rhs[0]].Add(rhs[1]);
                }
            }
        }

        /// <summary>
        /// Maps captured operator text to the strings GetLogicalFilter switches on, ignoring case.
        /// "not like" becomes "NOT LIKE", "NULL" and "NOT NULL" become "IS NULL" and "IS NOT NULL",
        /// and comparison symbols are returned unchanged.
        /// </summary>
        private static string ValidateOperator(string curOperator)
        {
            // discover if is positive or negative
            bool isNegative = false;
            if (curOperator.StartsWith("NOT", StringComparison.OrdinalIgnoreCase))
                isNegative = true;

            if (curOperator.EndsWith("CONTAINS", StringComparison.OrdinalIgnoreCase))
                return "CONTAINS";
            else if (curOperator.EndsWith("LIKE", StringComparison.OrdinalIgnoreCase))
            {
                if (isNegative)
                    return "NOT LIKE";
                else
                    return "LIKE";
            }
            else if (curOperator.EndsWith("NULL", StringComparison.OrdinalIgnoreCase))
            {
                if (isNegative)
                    return "IS NOT NULL";
                else
                    return "IS NULL";
            }
            else
                return curOperator;
        }

        /// <summary>
        /// Mirrors ordering operators for swapped operands, since "5 &lt; Age" means "Age &gt; 5".
        /// Equality and keyword operators are returned unchanged.
        /// </summary>
        private static string ReverseOperator(string op)
        {
            switch (op)
            {
                case "<": return ">";
                case ">": return "<";
                case "<=": return ">=";
                case ">=": return "<=";
                default: return op;
            }
        }

        #endregion

        #region PredicateParser Overrides

        /// <summary>
        /// Evaluates one expression, then keeps evaluating further expressions while the current
        /// symbol is OR. Results are combined with logical OR, and evaluation stops as soon as
        /// Result has no value, which reports failure. The filter tree itself is built separately
        /// through MergeFilter.
        /// </summary>
        protected override void DoPredicate()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            DoExpression();
            if (! Result.HasValue)
                return;

            while (CurrentSymbol == Symbol.Or)
            {
                OnOr();
                // Saved before the next expression overwrites Result.
                bool? left = Result;
                DoExpression();
                
                if (! Result.HasValue)
                    return;
                
                Result = Result.Value || left.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the represented query in order to initialize the SmartObjects
        /// referenced and gather any relevant information from the parsed query.
        /// </summary>
        /// <param name="context">
        /// One of the <see cref="Context"/> values indicating the context in which the condition is being parsed (Input or Output property types).
        /// </param>
        /// <returns>A <see langword="bool?"/> value indicating whether the
        /// parsing was successful.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="InvalidEnumArgumentException">
        /// <paramref name="context"/> is not a valid value.
        /// </exception>
        public bool? ParseCondition(Context context)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            // Only negative values are rejected, so flag combinations such as Output | Joined are
            // accepted.
            if (context < Context.Empty)
                throw new InvalidEnumArgumentException("context");

            // InitializeExpression, GetSmartProperty and GetFilterName all read _context during
            // parsing, so it must be set before DoWhere runs.
            _context = context;
            return DoWhere();
        }

        /// <summary>
        /// Saves the operator that preceded the bracket. Statements inside the group merge among
        /// themselves, and OnSqlEndBracket later combines the whole group with what came before.
        /// Example: "A=1 AND (B=2 OR C=3)" produces And(A=1, Or(B=2, C=3)).
        /// </summary>
        private void OnSqlStartBracket(object sender, EventArgs args)
        {
            _symbolStack.Push(_prevSymbol);
        }

        private void OnSqlEndBracket(object sender, EventArgs args)
        {
            // Last-in, first-out, so nested groups each get back the operator saved when they
            // opened.
            Symbol mergeSymbol = _symbolStack.Pop();
            // No new filter is pushed; only existing stack entries are combined.
            MergeFilter(null, mergeSymbol);
        }

        /// <summary>
        /// Clears what an earlier parse left behind, so ParseCondition can run more than once on
        /// the same parser; Result starts as true.
        /// </summary>
        private void OnSqlStart(object sender, EventArgs args)
        {
            _prevSymbol = Symbol.Unknown;
            if (_symbolStack.Count > 0)
                _symbolStack.Clear();

            _logicalFilter = null;
            if (_filterStack.Count > 0)
                _filterStack.Clear();

            Result = true;
        }

        private void OnSqlFinish(object sender, EventArgs args)
        {
            // The top filter becomes the result; _logicalFilter stays null when no statement
            // pushed one.
            if (_filterStack.Count > 0)
                _logicalFilter = _filterStack.Pop();
        }

        #endregion

        #region Context Enumeration

        /// <summary>
        /// Bit flags that can be combined. Output and Input choose which kind of method parameter a
        /// property name may match, and Joined qualifies filter names with the object's ResultName.
        /// </summary>
        public enum Context
        {
            Empty = 0,
            Output = 1,
            Input = 2,
            Joined = 4
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Returns at once on a second call. Clears the owned collections, drops references and
        /// detaches the event handlers, after which members that check _disposed throw
        /// ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // dispose managed resources
                if (_symbolStack != null)
                    _symbolStack.Clear();

                if (_filterStack != null)
                    _filterStack.Clear();

                if (_lhsObjects != null)
                {
                    foreach (KeyValuePair<string, List<string>> pair in _lhsObjects)
                        pair.Value.Clear();
                    _lhsObjects.Clear();
                }

                if (_rhsObjects != null)
                {
                    foreach (KeyValuePair<string, List<string>> pair in _rhsObjects)
                        pair.Value.Clear();
                    _rhsObjects.Clear();
                }
            }

            _cmd = null;
            _soObjectNames = null;
            _conditionExpr = null;
            _curExpr = null;
            _symbolStack = null;
            _logicalFilter = null;
            _filterStack = null;
            _lhsObjects = null;
            _rhsObjects = null;
            _curMatch = null;

            // Removing with a new delegate detaches the earlier subscription because delegates
            // compare equal by target and method.
            StartEvent -= new EventHandler(OnSqlStart);
            StartBracketEvent -= new EventHandler(OnSqlStartBracket);
            EndBracketEvent -= new EventHandler(OnSqlEndBracket);
            EndEvent -= new EventHandler(OnSqlFinish);

            _disposed = true;
        }

        #endregion
    }
}
