/*
 * Predicate holders for searching lists: each class keeps a search value from its constructor and
 * offers bool methods taking one item, shaped to serve as Predicate<T> for List<T>.Find or
 * FindAll. Filters match by exact GUID, columns by Actual or Name ignoring case through ToUpper,
 * and operators by Name or by the name of their Comparison through ToLower.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    public class CriteriaFilterSearch
    {
        private Guid _filterID;

        public bool FilterByGUID(CriteriaFilter emp)
        {
            if (emp.GUID == _filterID)
                return true;
            else
                return false;
        }

        public CriteriaFilterSearch(Guid value)
        {
            _filterID = value;
        }
    }
    public class CriteriaColumnSearch
    {
        string textSearch;

        /// <summary>
        /// A null Actual or Name on the item, or a null search value, throws
        /// NullReferenceException.
        /// </summary>
        public bool FilterByActual(CriteriaColumn emp)
        {
            if (emp.Actual.ToUpper() == textSearch.ToUpper())
                return true;
            else
                return false;
        }

        public bool FilterByName(CriteriaColumn emp)
        {
            if (emp.Name.ToUpper() == textSearch.ToUpper())
                return true;
            else
                return false;
        }

        public CriteriaColumnSearch(string value)
        {
            textSearch = value;
        }
    }
    public class OperatorSearch
    {
        string textSearch;
        Comparison CompareVale;

        public OperatorSearch(string value)
        {
            textSearch = value;
        }

        public bool FilterByOperatorName(Operator emp)
        {
            if (emp.Name.ToLower() == textSearch.ToLower())
                return true;
            else
                return false;
        }
        public bool FilterByOperatorActual(Operator emp)
        {
            // Compares the enum member name of Actual, so the search text must be a Comparison
            // name such as Equals, in any letter case.
            if (emp.Actual.ToString().ToLower() == textSearch.ToLower())
                return true;
            else
                return false;
        }

    }

}
