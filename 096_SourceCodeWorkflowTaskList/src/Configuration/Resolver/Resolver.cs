/*
 * Translates filter, sort and column names from the task list's configuration into the workflow
 * client's enum values, and turns filter input into the value a query compares against. Every
 * lookup parses the XML in Properties.TaskList.Filters into a fresh XmlDocument on each call, so
 * nothing is cached or shared between calls. Each Filter element is found by its Name attribute,
 * or by its Actual attribute when going from a column back to a field. The Filter carries Actual,
 * Type, Resolver, ResolverType and SubField attributes, and nested Operators/Operator elements
 * carry Actual, Pre and Post. ResolveValueFromColumn feeds ResolveValue, which either wraps text,
 * converts through an enum, or builds a DateTime.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.TaskList.Configuration.Resolver
{
    public class Resolver
    {
        /// <summary>
        /// Declared without explicit values, so High is 0, Medium is 1 and Low is 2 when converted
        /// to a number.
        /// </summary>
        public enum Priority
        {
            High,Medium,Low
        }
        /// <summary>
        /// Maps a display field name to its WCField through the Filter's Actual attribute. A name
        /// with no matching Filter makes node null, and reading its attributes throws.
        /// </summary>
        public static WCField ResolveField(string Field)
        {
            XmlNode node = default(XmlNode);
            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());
            node = filters.SelectSingleNode("Filters/Filter[@Name=\"" + Field + "\"]");
            // Enum.Parse here is case-sensitive, so Actual must match a WCField member name
            // exactly or an ArgumentException is thrown.
            return (WCField)Enum.Parse(typeof(WCField), node.Attributes["Actual"].Value);
        }

        public static WCCompare ResolveCompare(string Field, string Compare)
        {
            XmlNode node = default(XmlNode);
            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());

            // The operator is looked up under its own field's Filter, so the same operator name
            // can map to different WCCompare values for different fields.
            node = filters.SelectSingleNode("Filters/Filter[@Name=\"" + Field + "\"]/Operators/Operator[@Name=\"" + Compare + "\"]");
            return (WCCompare)Enum.Parse(typeof(WCCompare), node.Attributes["Actual"].Value);

        }


        /// <summary>
        /// Goes from a column (the Filter's Actual) back to the field's display Name and then
        /// resolves the value as if that field had been chosen.
        /// </summary>
        public static object ResolveValueFromColumn(string Column, string Compare, object Value)
        {
            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());
            return ResolveValue(filters.SelectSingleNode("Filters/Filter[@Actual=\"" + Column + "\"]").Attributes["Name"].Value, Compare, Value);
        }
        /// <summary>
        /// Returns a pattern string, a converted enum value, null, or a DateTime, depending on the
        /// Filter's Type and Resolver attributes and on Compare.
        /// </summary>
        public static object ResolveValue(string Field, string Compare, object Value)
        {

            XmlNode styleNode = null;
            XmlNode opNode = null;

            string resolver = "";
            string resolverType = "";
            bool isResolvedType = false;


            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());

            // opNode is only read on the plain-text path, and styleNode must exist because its
            // Type attribute is read unconditionally below.
            opNode = filters.SelectSingleNode("Filters/Filter[@Name=\"" + Field + "\"]/Operators/Operator[@Name=\"" + Compare + "\"]");
            styleNode = filters.SelectSingleNode("Filters/Filter[@Name=\"" + Field + "\"]");
            

            isResolvedType = false;
            resolver = "";
            resolverType = "";

            // Any Type other than the exact string "date" takes the text or enum path; a Filter
            // without a Type attribute throws here.
            if (styleNode.Attributes["Type"].Value != "date")
            {


                // A Resolver attribute switches to enum conversion, and then ResolverType must
                // also be present or reading it throws.
                if (styleNode.Attributes["Resolver"] != null)
                {
                    isResolvedType = true;
                    resolver = styleNode.Attributes["Resolver"].Value;
                    resolverType = styleNode.Attributes["ResolverType"].Value;

                    
                }

                if (isResolvedType == false)
                {
                    string pre = "";
                    string post = "";
                    pre = (opNode.Attributes["Pre"] != null) ? opNode.Attributes["Pre"].Value : "";
                    post = (opNode.Attributes["Post"] != null) ? opNode.Attributes["Post"].Value : "";
                    
                    // Wraps the value in the operator's Pre and Post text, for example Pre "%" and
                    // Post "%" turn abc into %abc%; a missing attribute contributes an empty
                    // string.
                    return pre + Value + post;

                }
                else
                {
                    // Type.GetType resolves a plain type name only from the calling assembly or
                    // mscorlib, so other types need an assembly-qualified name. IsDefined with a
                    // string checks member names, case-sensitively.
                    if (Enum.IsDefined(System.Type.GetType(resolver), Value.ToString()))
                    {
                       
                       
                        // Converts the named enum member to ResolverType; if Resolver named
                        // Priority and ResolverType were System.Int32, "Medium" would yield 1.
                        return Convert.ChangeType(Enum.Parse(System.Type.GetType(resolver), Value.ToString()), Type.GetType(resolverType)); 
                        

                    }
                    else
                    {
                        // A value that is not a member name of the resolver enum yields null
                        // rather than an exception.
                        return null;
                    }
                }
            }
                
                
            else
            {
                        Double dif = 0;
                        // This midnight-today value is what comes back when neither a keyword nor
                        // a known Compare matches.
                        DateTime temp = DateTime.Today.Date;

                        // The keywords below are matched as exact, case-sensitive strings against
                        // Value.ToString().
                        switch (Value.ToString())
                        {

                            case "BeginToday":
                                temp = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 00, 00, 00);
                                break;
                            case "EndToday":
                                temp = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
                                break;
                            case "BeginYesterday":
                                // Starting from AddDays(-1) lets month and year roll back
                                // correctly on the first day of a month.
                                temp = new DateTime(DateTime.Today.Date.AddDays(-1).Year, DateTime.Today.Date.AddDays(-1).Month, DateTime.Today.Date.AddDays(-1).Day, 00, 00, 00);
                                break;
                            case "EndYesterday":
                                temp = new DateTime(DateTime.Today.Date.AddDays(-1).Year, DateTime.Today.Date.AddDays(-1).Month, DateTime.Today.Date.AddDays(-1).Day, 23, 59, 59);
                                break;
                            case "BeginThisWeek":
                                // Weeks run Monday to Sunday: dif is the number of days back to
                                // Monday, so on a Wednesday dif is -2 and the result is that
                                // Monday at 00:00:00.
                                dif = 0;
                                // On a Sunday dif is -6, so Sunday is counted as the last day of
                                // the week that began six days earlier.
                                switch (DateTime.Today.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        dif = 0;
                                        break;
                                    case DayOfWeek.Tuesday:
                                        dif = -1;
                                        break;
                                    case DayOfWeek.Wednesday:
                                        dif = -2;
                                        break;
                                    case DayOfWeek.Thursday:
                                        dif = -3;
                                        break;
                                    case DayOfWeek.Friday:
                                        dif = -4;
                                        break;
                                    case DayOfWeek.Saturday:
                                        dif = -5;
                                        break;
                                    case DayOfWeek.Sunday:
                                        dif = -6;
                                        break;
                                }
                                temp = new DateTime(DateTime.Today.AddDays(dif).Year, DateTime.Today.AddDays(dif).Month, DateTime.Today.AddDays(dif).Day, 00, 00, 00);
                                break;
                            case "EndThisWeek":
                                // dif counts days forward to Sunday, so on a Wednesday dif is 4
                                // and the result is that Sunday at 23:59:59; on Sunday it stays
                                // today.
                                dif = 0;
                                switch (DateTime.Today.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        dif = 6;
                                        break;
                                    case DayOfWeek.Tuesday:
                                        dif = 5;
                                        break;
                                    case DayOfWeek.Wednesday:
                                        dif = 4;
                                        break;
                                    case DayOfWeek.Thursday:
                                        dif = 3;
                                        break;
                                    case DayOfWeek.Friday:
                                        dif = 2;
                                        break;
                                    case DayOfWeek.Saturday:
                                        dif = 1;
                                        break;
                                    case DayOfWeek.Sunday:
                                        dif = 0;
                                        break;
                                }
                                temp = new DateTime(DateTime.Today.AddDays(dif).Year, DateTime.Today.AddDays(dif).Month, DateTime.Today.AddDays(dif).Day, 23, 59, 59);
                                break;
                            case "BeginLastWeek":
                                dif = 0;
                                switch (DateTime.Today.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        dif = 0;
                                        break;
                                    case DayOfWeek.Tuesday:
                                        dif = -1;
                                        break;
                                    case DayOfWeek.Wednesday:
                                        dif = -2;
                                        break;
                                    case DayOfWeek.Thursday:
                                        dif = -3;
                                        break;
                                    case DayOfWeek.Friday:
                                        dif = -4;
                                        break;
                                    case DayOfWeek.Saturday:
                                        dif = -5;
                                        break;
                                    case DayOfWeek.Sunday:
                                        dif = -6;
                                        break;
                                }
                                // Uses the same Monday offset as this week, then goes back 7 more
                                // days, so on a Wednesday the result is the Monday nine days
                                // earlier.
                                temp = new DateTime(DateTime.Today.AddDays(dif - 7).Year, DateTime.Today.AddDays(dif - 7).Month, DateTime.Today.AddDays(dif - 7).Day, 00, 00, 00);
                                break;
                            case "EndLastWeek":
                                dif = 0;
                                switch (DateTime.Today.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        dif = 6;
                                        break;
                                    case DayOfWeek.Tuesday:
                                        dif = 5;
                                        break;
                                    case DayOfWeek.Wednesday:
                                        dif = 4;
                                        break;
                                    case DayOfWeek.Thursday:
                                        dif = 3;
                                        break;
                                    case DayOfWeek.Friday:
                                        dif = 2;
                                        break;
                                    case DayOfWeek.Saturday:
                                        dif = 1;
                                        break;
                                    case DayOfWeek.Sunday:
                                        dif = 0;
                                        break;
                                }
                                // Sunday of this week minus 7, so on a Wednesday it is the Sunday
                                // three days earlier, at 23:59:59.
                                temp = new DateTime(DateTime.Today.AddDays(dif - 7).Year, DateTime.Today.AddDays(dif - 7).Month, DateTime.Today.AddDays(dif - 7).Day, 23, 59, 59);
                                break;
                            case "BeginThisMonth":
                                temp = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 00, 00, 00);
                                break;
                            case "EndThisMonth":
                                // DaysInMonth supplies the last day, so February ends on day 28
                                // or, in a leap year, day 29.
                                temp = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month), 23, 59, 59);
                                break;
                            case "BeginLastMonth":
                
                                // AddMonths(-1) carries the year back in January, so the result is
                                // 1 December of the previous year.
                                temp = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1, 00, 00, 00);
                                break;
                            case "EndLastMonth":
                                temp = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, DateTime.DaysInMonth(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month), 23, 59, 59);
                                break;
                            case "BeginThisYear":
                                temp = new DateTime(DateTime.Today.Year, 1, 1, 00, 00, 00);
                                break;
                            case "EndThisYear":
                                // December always has 31 days, so this is 31 December at 23:59:59.
                                temp = new DateTime(DateTime.Today.Year, 12, DateTime.DaysInMonth(DateTime.Today.Year, 12), 23, 59, 59);
                                break;
                            case "BeginLastYear":
                                temp = new DateTime(DateTime.Today.AddYears(-1).Year, 1, 1, 00, 00, 00);
                                break;
                            case "EndLastYear":
                                temp = new DateTime(DateTime.Today.AddYears(-1).Year, 12, DateTime.DaysInMonth(DateTime.Today.AddYears(-1).Year, 12), 23, 59, 59);
                                break;
                            // A value that is not a keyword is read according to the operator name
                            // passed in Compare.
                            default:

                                switch (Compare)
                                {

                                    // Gives the first second of the entered day, for use as a
                                    // lower bound.
                                    case "SmallestForDate":
                                        int smallestYear = 0;
                                        int smallestMonth = 0;
                                        int smallestDay = 0;
                                        
                                        // The value must have at least three slash-separated parts
                                        // or indexing throws; a third part of four or more
                                        // characters marks day/month/year order, otherwise
                                        // year/month/day is assumed.
                                        if (Value.ToString().Split('/')[2].Length >= 4)
                                        {
                                            // its d/m/yyyy
                                            smallestYear = int.Parse(Value.ToString().Split('/')[2]);
                                            smallestMonth = int.Parse(Value.ToString().Split('/')[1]);
                                            smallestDay = int.Parse(Value.ToString().Split('/')[0]);
                                        }
                                        else
                                        {
                                            // its yyyy/m/d
                                            smallestYear = int.Parse(Value.ToString().Split('/')[0]);
                                            smallestMonth = int.Parse(Value.ToString().Split('/')[1]);
                                            smallestDay = int.Parse(Value.ToString().Split('/')[2]);
                                        }

                                        // int.Parse throws on non-digit parts, and the DateTime
                                        // constructor throws when the day or month is out of
                                        // range.
                                        temp = new DateTime(smallestYear, smallestMonth, smallestDay, 00, 00, 00);
                                        break;
                                    // Mirrors SmallestForDate but ends the day at 23:59:59, for
                                    // use as an upper bound.
                                    case "BiggestForDate":
                                        int biggestYear = 0;
                                        int biggestMonth = 0;
                                        int biggestDay = 0;
                                        if (Value.ToString().Split('/')[2].Length >= 4)
                                        {
                                            // its d/m/yyyy
                                            biggestYear = int.Parse(Value.ToString().Split('/')[2]);
                                            biggestMonth = int.Parse(Value.ToString().Split('/')[1]);
                                            biggestDay = int.Parse(Value.ToString().Split('/')[0]);
                                        }
                                        else
                                        {
                                            // its yyyy/m/d
                                            biggestYear = int.Parse(Value.ToString().Split('/')[0]);
                                            biggestMonth = int.Parse(Value.ToString().Split('/')[1]);
                                            biggestDay = int.Parse(Value.ToString().Split('/')[2]);
                                        }

                                        temp = new DateTime(biggestYear, biggestMonth, biggestDay, 23, 59, 59);
                                        break;

                                    // Value is a day offset from today's midnight, so "-3" gives
                                    // three days ago at 00:00:00.
                                    case "GreaterOrEqualDays":
                                        int days = 0;
                                        // A value that does not parse leaves days at 0, which
                                        // gives today.
                                        int.TryParse(Value.ToString(), out days);
                                        temp = DateTime.Today.Date.AddDays(days);

                                        break;


                                }
                                break;

                        }
                        

                        // Any Compare other than the three handled leaves temp at midnight today,
                        // and the DateTime is returned boxed as object.
                        return temp;


            }
        


        }
        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
        /// WCLogical member.
        /// </summary>
        public static WCLogical ResolveLogical(string Logical)
        {
            return (WCLogical)Enum.Parse(typeof(WCLogical), Logical);
        }

        public static WCSortOrder ResolveSortOrder(string Order)
        {
            return (WCSortOrder)Enum.Parse(typeof(WCSortOrder), Order);
        }

        /// <summary>
        /// Unlike ResolveField, the column is parsed directly as a WCField name without consulting
        /// the configuration.
        /// </summary>
        public static WCField ResolveColumn(string Column)
        {
            return (WCField)Enum.Parse(typeof(WCField), Column);
        }
        
        /// <summary>
        /// Returns the Filter's SubField flag, false when the attribute is absent; Boolean.Parse
        /// accepts only true or false in any letter case and throws otherwise.
        /// </summary>
        public static bool CheckSubField(string Field)
        {
            bool retVal = false;
            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());
            XmlNode node = filters.SelectSingleNode("Filters/Filter[@Name=\"" + Field + "\"]");


            if (node.Attributes["SubField"] != null)
            {
                retVal = Boolean.Parse(node.Attributes["SubField"].Value);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the ResolverType of the Filter whose Actual is the column, or null when no
        /// Filter has that Actual. A matching Filter without ResolverType throws.
        /// </summary>
        public static string ResolveType(string Column)
        {
            XmlNode node = default(XmlNode);
            XmlDocument filters = new XmlDocument();
            filters.LoadXml(Properties.TaskList.Filters.ToString());
            node = filters.SelectSingleNode("Filters/Filter[@Actual=\"" + Column + "\"]");
            if (node != null)
            {
                return node.Attributes["ResolverType"].Value;
            }
            else return null;
        }
    }
    /// <summary>
    /// Its member names are the same strings as the date keywords that ResolveValue matches.
    /// </summary>
    public enum DateTypes
    {

        BeginToday,
        EndToday,
        BeginYesterday,
        EndYesterday,
        BeginThisWeek,
        EndThisWeek,
        BeginLastWeek,
        EndLastWeek,
        BeginThisMonth,
        EndThisMonth,
        BeginLastMonth,
        EndLastMonth,
        BeginThisYear,
        EndThisYear,
        BeginLastYear,
        EndLastYear,
    }

}
