/*
 * Parses the XML filter into a FilterExp tree, then walks that tree recursively through Searches
 * and stores each resulting search under its position number. Parsing and walking both happen in
 * the constructor, so GetFilterCollection only returns what was built there. Badly formed XML
 * throws out of the constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.Service.Filters;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// Turns a method's filter into the identity searches it asks for: one dictionary of property
    /// names and values per search. An Or gives a search for each side, an And joins the criteria
    /// of both sides, and each comparison of a property with a value adds that value. No filter,
    /// or one without comparisons, gives a single search with no criteria.
    /// </summary>
    internal class URMFilter
    {
        /// <summary>
        /// Keys run 0, 1, 2 … in the order Searches produced them. The getter returns this same
        /// instance, so a caller's edits show up here.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, string>> _filters = new Dictionary<int, Dictionary<string, string>>();

        public URMFilter(string filter)
        {
            FilterExp root = null;
            if (!string.IsNullOrEmpty(filter))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(filter)))
                {
                    root = new XmlSerializer(typeof(FilterExp)).Deserialize(reader) as FilterExp;
                }
            }
            // A null or empty filter string leaves root null, so Searches gets null and falls
            // through to a single empty search.
            foreach (Dictionary<string, string> search in Searches(root == null ? null : root.Filter))
            {
                _filters.Add(_filters.Count, search);
            }
        }

        public Dictionary<int, Dictionary<string, string>> GetFilterCollection()
        {
            return _filters;
        }

        private static List<Dictionary<string, string>> Searches(FilterExp exp)
        {
            if (exp is Or or)
            {
                List<Dictionary<string, string>> searches = Searches(or.Left);
                searches.AddRange(Searches(or.Right));
                return searches;
            }
            if (exp is And and)
            {
                // And is a cross product: two left searches and three right searches give six
                // joined searches. Every branch returns at least one search, so the result is
                // never empty.
                List<Dictionary<string, string>> joined = new List<Dictionary<string, string>>();
                foreach (Dictionary<string, string> left in Searches(and.Left))
                {
                    foreach (Dictionary<string, string> right in Searches(and.Right))
                    {
                        // Each left search is copied before merging, so it stays unchanged for the
                        // next right search. On a key clash the right side's value wins.
                        Dictionary<string, string> search = new Dictionary<string, string>(left);
                        foreach (KeyValuePair<string, string> pair in right)
                            search[pair.Key] = pair.Value;
                        joined.Add(search);
                    }
                }
                return joined;
            }

            // Any other expression, or null, gives one search with no criteria.
            Dictionary<string, string> criteria = new Dictionary<string, string>();
            if (exp is Equals equals)
                Add(criteria, equals.Left, equals.Right);
            else if (exp is Contains contains)
                Add(criteria, contains.Left, contains.Right);
            else if (exp is StartsWith startsWith)
                Add(criteria, startsWith.Left, startsWith.Right);
            else if (exp is EndsWith endsWith)
                Add(criteria, endsWith.Left, endsWith.Right);
            return new List<Dictionary<string, string>> { criteria };
        }

        private static void Add(Dictionary<string, string> criteria, FilterExp left, FilterExp right)
        {
            // The property may be on either side, so a value compared with Name adds Name = value.
            // Only the value is kept, not the kind of comparison.
            PropertyExp property = (left as PropertyExp) ?? (right as PropertyExp);
            ValueExp value = (right as ValueExp) ?? (left as ValueExp);
            if (property != null && value != null && value.Value != null)
                criteria[property.Name] = value.Value.ToString();
        }
    }
}
