/*
 * Holds a list of strings and packs them into runtime data for MultiValueResolver.
 * GetGetRuntimeData joins the list with semicolons and hands the result, tagged with
 * MultiValueResolverGuid, to RuntimeDataBuilder, and the resolver later splits on the same
 * character. The IRuntimeDataInfo members report a readable, writable string that is not a list,
 * and they ignore every assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class MultiValueResolverData : IRuntimeDataProvider, IRuntimeDataInfo
    {
        private string[] _valueList;

        public MultiValueResolverData(string[] valueList)
        {
            _valueList = valueList;
        }

        public string[] ValueList
        {
            get
            {
                return _valueList;
            }
            set
            {
                _valueList = value;
            }
        }

        public string GetGetRuntimeData()
        {
            string arrayString = GetArrayString();

            return new RuntimeDataBuilder(MultiValueResolver.MultiValueResolverGuid, arrayString).ToString();
        }

        /// <summary>
        /// Puts ';' between items and none after the last, so {"a","b","c"} gives "a;b;c", and a
        /// null list or an empty array gives an empty string. An item that itself contains ';'
        /// comes back as more than one item once MultiValueResolver splits the string.
        /// </summary>
        private string GetArrayString()
        {
            if (_valueList != null)
            {
                StringBuilder stringBuilder = new StringBuilder();

                for (int i = 0; i < _valueList.Length; i++)
                {
                    if (i == _valueList.Length - 1)
                        stringBuilder.Append(_valueList[i]);
                    else
                    {
                        stringBuilder.Append(_valueList[i]);
                        stringBuilder.Append(";");
                    }
                }

                return stringBuilder.ToString();
            }

            return string.Empty;
        }

        public string GetSetRuntimeData()
        {
            //not implemented
            return string.Empty;
        }

        #region IRuntimeDataInfo Members

        Type IRuntimeDataInfo.ValueType
        {
            get
            {
                return typeof(string);
            }
            set
            {
                //do nothing
            }
        }
        /// <summary>
        /// IsList reports false while ListType reports ICollection, and both setters discard the
        /// value.
        /// </summary>
        bool IRuntimeDataInfo.IsList
        {
            get
            {
                return false;
            }
            set
            {
                //do nothing
            }
        }
        bool IRuntimeDataInfo.CanRead
        {
            get
            {
                return true;
            }
            set
            {
                //do nothing
            }
        }
        bool IRuntimeDataInfo.CanWrite
        {
            get
            {
                return true; ;
            }
            set
            {
                //do nothing
            }
        }

        /// <summary>
        /// A new empty dictionary is built on every read, so entries added to it are not kept.
        /// </summary>
        Dictionary<string, string> IRuntimeDataInfo.Properties
        {
            get
            {
                return new Dictionary<string, string>();
                ;
            }
        }

        ListType IRuntimeDataInfo.ListType
        {
            get
            {
                return ListType.ICollection;
            }
            set
            {
                //do nothing
            }
        }

        #endregion
    }
}
