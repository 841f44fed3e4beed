/*
 * Reads and writes workflow values through ResolverManager, using paths from the resolver XML.
 * OnGetValue collects one value from a single vp element, or one value per p child element in
 * document order. BuildReturnValue then shapes that list using the IsList, ListType and ValueType
 * settings from the base class. It produces a typed array for Collection, a jagged array for
 * Table, or one scalar built by joining every value into a string or byte array and converting it.
 * OnSetValue writes the same value to the path held in each child element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Data.Resolvers.Properties;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a data field
    /// </summary>
    public sealed class K2FieldResolver: RuntimeDataResolverBase
    {
        /// <summary>
        /// K2FieldResolver constructor
        /// </summary>
        public K2FieldResolver()
        {
        }

        /// <summary>
        /// Each byte[] element is appended as is. Any other element is flattened to a string and
        /// encoded as UTF-16 little-endian, so "A" adds the bytes 0x41 and 0x00. A null element
        /// throws at GetType. Non-array input is returned unchanged.
        /// </summary>
        internal static object FlattenToBinaryList(Object obj)
        {
            if (obj != null && obj.GetType().IsArray) //flatten any lists
            {
                var resultArray = new ArrayList();
                foreach (var item in (obj as ICollection))
                {
                    if (item.GetType() == typeof(byte[]))
                        resultArray.AddRange(item as ICollection);
                    else
                    {
                        var itemString = FlattenIfList(item).ToString();
                        var itemBytes = Encoding.Unicode.GetBytes(itemString);
                        resultArray.AddRange(itemBytes);
                    }
                }
                return resultArray.ToArray(typeof(byte));
            }
            else
                return obj;
        }

        /// <summary>
        /// Recursively joins the ToString text of every leaf with no separator, so [["a","b"],"c"]
        /// becomes "abc". Null leaves add nothing, and strings are not arrays, so they are not
        /// split.
        /// </summary>
        internal static object FlattenIfList(Object obj)
        {
            if(obj != null && obj.GetType().IsArray) //flatten any lists
            {
                StringBuilder sb = new StringBuilder();
                foreach(var item in (obj as ICollection))
                    sb.Append(FlattenIfList(item as Object));
                return sb.ToString();
            }
            else
                return obj;
        }

        /// <summary>
        /// The three settings decide the output shape. IsList with Collection gives a flat
        /// valueType[]. IsList with Table gives a jagged valueType[][]. Any other ListType with
        /// IsList gives null. Without IsList the result is a single converted value.
        /// </summary>
        internal static Object BuildReturnValue(ArrayList resultList, Type valueType, Boolean isList, ListType listType)
        {
            if (isList)
            {
                if (listType == ListType.Collection)//strict type checking
                {
                    // Nested arrays are spliced in one level deep and null entries are dropped.
                    // Each kept entry must end up convertible by Convert.ChangeType in the second
                    // pass.
                    ArrayList realList = new ArrayList();
                    foreach (var item in resultList)
                    {
                        object newValue = item;
                        if (newValue != null)
                        {
                            if (newValue.GetType().IsArray)
                            {
                                // Elements of a nested array are added without the per-item
                                // conversion below. Only the final ChangeType pass converts them.
                                realList.AddRange(newValue as ICollection);
                            }
                            else if (newValue != null)
                            {
                                //convert it
                                if (!newValue.GetType().Equals(valueType))
                                {
                                    // This applies when the value's type derives from or
                                    // implements valueType.
                                    if (valueType.IsAssignableFrom(newValue.GetType()))
                                    {
                                        newValue = new TypeConverter().ConvertTo(newValue, valueType);
                                    }
                                    else
                                    {
                                        // Falls back to a static Parse(string) on the value's own
                                        // type. This returns that same type, so the final
                                        // ChangeType pass still does the conversion to valueType,
                                        // as it does for any other IConvertible value.
                                        if (newValue.GetType().GetMethod("Parse", new Type[] { typeof(String) }) is MethodInfo method)
                                        {
                                            newValue = method.Invoke(newValue, new Object[] { newValue.ToString() });
                                        }
                                        else if (!(newValue is IConvertible))
                                        {
                                            // A value with neither a Parse(string) method nor
                                            // IConvertible cannot reach ChangeType, so it is
                                            // rejected here.
                                            throw new InvalidCastException("Unable to cast result.");
                                        }
                                    }
                                }
                                realList.Add(newValue);
                            }
                        }
                    }
                    //need to cast items to valueType
                    ArrayList finalList = new ArrayList(realList.Count);
                    foreach (var item in realList)
                    {
                        // Convert.ChangeType does the real conversion. For example, "42" with
                        // valueType Int32 becomes 42, and the returned array is typed as
                        // valueType[].
                        finalList.Add(Convert.ChangeType(item, valueType));
                    }
                    return finalList.ToArray(valueType);
                }
                else if (listType == ListType.Table)
                {
                    // Builds the valueType[][] type by name and creates an outer array with one
                    // row per collected value.
                    Array realList = (Array)Activator.CreateInstance(Type.GetType(String.Format("{0}[][]", valueType.FullName, resultList.Count)), new Object[] { resultList.Count });
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        var item = resultList[i];
                        if (item != null)
                        {
                            // An array value is copied into a new row of the same length, and the
                            // element types must be compatible for CopyTo. A single value becomes
                            // a one-element row. A null value leaves its row null.
                            if (item.GetType().IsArray)
                            {
                                realList.SetValue(Array.CreateInstance(valueType, (item as Array).Length), i);
                                (item as Array).CopyTo(realList.GetValue(i) as Array, 0);
                            }
                            else
                            {
                                realList.SetValue(Array.CreateInstance(valueType, 1), i);
                                (realList.GetValue(i) as Array).SetValue(item, 0);
                            }
                        }
                    }
                    return realList;
                }
                else
                    return null;
            }
            else
            {
                Object value = null;
                // For a byte[] target, all collected values are concatenated into one byte
                // sequence.
                if (valueType == typeof(Byte[]))
                    value = FlattenToBinaryList(resultList.ToArray());
                else
                {
                    // resultList.ToArray() is always an array, so this yields a single string. For
                    // example, values "ab" and "cd" give "abcd", and a single int 5 gives "5".
                    value = FlattenIfList(resultList.ToArray());
                    // Uri and string targets keep the string as is. Other targets are converted
                    // from the joined text.
                    if ((value.GetType() != valueType) && valueType != typeof(Uri))
                        try
                        {
                            // Convert.ChangeType cannot produce TimeSpan or Guid, so these are
                            // parsed from the text directly.
                            if (valueType == typeof(TimeSpan) && value != null)
                                value = TimeSpan.Parse(value.ToString());
                            else if (valueType == typeof(Guid) && value != null)
                                value = new Guid(value.ToString());
                            else value = Convert.ChangeType(value, valueType);
                        }
                        catch (FormatException)
                        {
                            // Only FormatException is rewrapped with the value and the target type
                            // name. InvalidCastException and OverflowException propagate
                            // unchanged.
                            throw new FormatException(String.Format(Resources.Runtime_Type_Error, value, valueType.Name));
                        }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a resolved (specific) value
        /// </summary>
        /// <param name="data">The resolver xml</param>
        public override Object OnGetValue(String data)
        {
            ArrayList resultList = new ArrayList();

            XmlDocument resolverXml = XmlHelper.CreateXmlDocument(data, false);

            // A vp element takes precedence. Only the first vp is read, and p children are ignored
            // when it exists.
            XmlNode vp = resolverXml.DocumentElement.SelectSingleNode("vp");
            //single
            if (vp != null)
            {
                var path = vp.InnerText;
                Object value = ResolverManager.GetValue(path);
                resultList.Add(value);
            }
            else
            {
                foreach (XmlNode pNode in resolverXml.DocumentElement.ChildNodes)
                {
                    // Child nodes with any other name, including text or comment nodes, are
                    // skipped.
                    if (pNode.Name == "p")
                    {
                        var path = pNode.InnerText;
                        Object value = ResolverManager.GetValue(path);
                        resultList.Add(value);
                    }
                }
            }
            // ValueType, IsList and ListType are the resolver settings inherited from
            // RuntimeDataResolverBase.
            return BuildReturnValue(resultList, ValueType, IsList, ListType);
        }

        /// <summary>
        /// Sets the specified value when a property is set
        /// </summary>
        public override void OnSetValue(String data, Object value)
        {
            XmlDocument resolverXml = XmlHelper.CreateXmlDocument(data, false);
            // Unlike OnGetValue, this uses every child node's text as a path without checking its
            // name, and each path receives the same value.
            foreach (XmlNode pNode in resolverXml.DocumentElement.ChildNodes)
                ResolverManager.SetValue(pNode.InnerText, value);
        }

        /// <summary>
        /// The identifier of this resolver
        /// </summary>
        public override string Id
        {
            get { return "106C5886-18B1-4c09-BEB3-6F7342669D18"; }
        }
    }
}
