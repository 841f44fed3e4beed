/*
 * Decides whether a workflow field part may be bound to a SmartObject property of a given property
 * type. ValidK2FieldPartForProperty branches on the runtime kind of the part (literal value, data
 * field, workflow context field, user field or SmartObject field) and applies checks for that
 * kind. A part of none of these kinds falls back to a .NET type comparison through
 * GetTypeFromSmartProperty and IsTypesAssignable, then the static _validCompareTypes table.
 * Workflow context fields are instead checked by comparing type-name strings through
 * ValidSystemType. The static constructor fills the table once, before any static member runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Wizards.SmartObjects;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
    public class SmartObjectEventHelper
    {
		/// <summary>
		/// Type groups that ValidSystemType uses to select a list of accepted type names.
		/// </summary>
		public enum ValidTypesToTestAgainst
		{
			String,
			Number,
			Decimal,
			DateTime,
			Boolean
		}

        /// <summary>
        /// Maps each property type to the .NET types accepted for it on the fallback path; it is
        /// only read after the static constructor. A PropertyType with no entry here makes the
        /// indexer in ValidK2FieldPartForProperty throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<PropertyType, List<Type>> _validCompareTypes = new Dictionary<PropertyType, List<Type>>();

        static SmartObjectEventHelper()
		{
			_validCompareTypes[PropertyType.YesNo] = new List<Type> { typeof(bool) };
			_validCompareTypes[PropertyType.DateTime] = new List<Type> { typeof(DateTime) };
			_validCompareTypes[PropertyType.Date] = new List<Type> { typeof(DateTime) };
			_validCompareTypes[PropertyType.Decimal] = new List<Type> { typeof(decimal), typeof(double) };
			_validCompareTypes[PropertyType.File] = new List<Type> { typeof(string) };
			_validCompareTypes[PropertyType.Guid] = new List<Type> { typeof(Guid), typeof(string) };
			_validCompareTypes[PropertyType.AutoGuid] = new List<Type> { typeof(Guid), typeof(string) };
			_validCompareTypes[PropertyType.Image] = new List<Type> { typeof(byte[]) };
			_validCompareTypes[PropertyType.MultiValue] = new List<Type> { typeof(string) };
			_validCompareTypes[PropertyType.Memo] = new List<Type> { typeof(string) };
			_validCompareTypes[PropertyType.Number] = new List<Type> { typeof(short), typeof(int), typeof(long) };
			_validCompareTypes[PropertyType.Autonumber] = new List<Type> { typeof(short), typeof(int), typeof(long) };
			_validCompareTypes[PropertyType.Text] = new List<Type> { typeof(string) };
			_validCompareTypes[PropertyType.TimeSpan] = new List<Type> { typeof(TimeSpan), typeof(DateTime) };
			_validCompareTypes[PropertyType.Xml] = new List<Type> { typeof(Guid), typeof(string), typeof(short), typeof(int), typeof(long), typeof(bool), typeof(DateTime), typeof(byte[]) };
		}

		/// <summary>
		/// The kind checks are separate ifs, not else-ifs, and the result starts as true. A
		/// property type with no case in the matching switch therefore passes; for example, a
		/// literal bound to a Text property is valid.
		/// </summary>
		public static bool ValidK2FieldPartForProperty(K2FieldPart part, PropertyType propType)
		{
			bool isLiteralOrField = false;
			bool isValid = true;
			if (part is ValueTypePart)
			{
				isLiteralOrField = true;
				switch (propType)
				{
					case PropertyType.Number:
					case PropertyType.Autonumber:
						// A literal passes for Number or Autonumber only if its design-time value
						// converts to Int64; "42" passes, while "4.2" makes Convert throw and
						// fails.
						try { Convert.ToInt64(part.DesignTimeValue); }
						catch { isValid = false; }
						break;
					case PropertyType.Decimal:
						// Uses the same conversion test with decimal, so "4.2" passes and "abc"
						// fails.
						try { Convert.ToDecimal(part.DesignTimeValue); }
						catch { isValid = false; }
						break;
				}
			}
			if (part is DataFieldPart)
			{
				isLiteralOrField = true;
				switch (propType)
				{
					case PropertyType.Number:
					case PropertyType.Autonumber:
						// A data field is judged by its declared type, not its value; Number
						// accepts Integer or Long fields, and Decimal accepts Decimal or Double
						// fields.
						if ((part as DataFieldPart).Type != DataTypes.Integer && (part as DataFieldPart).Type != DataTypes.Long)
							isValid = false;
						break;
					case PropertyType.Decimal:
						if ((part as DataFieldPart).Type != DataTypes.Decimal && (part as DataFieldPart).Type != DataTypes.Double)
							isValid = false;
						break;
					case PropertyType.YesNo:
						if ((part as DataFieldPart).Type != DataTypes.Boolean)
							isValid = false;
						break;
					case PropertyType.DateTime:
						if ((part as DataFieldPart).Type != DataTypes.Date)
							isValid = false;
						break;
					case PropertyType.TimeSpan:
						// No data field type holds a time span.
						isValid = false;
						break;
				}
			}
			if (part is WorkflowContextFieldPart)
			{
				isLiteralOrField = true;
				switch (propType)
				{
					case PropertyType.Number:
					case PropertyType.Autonumber:
						// ValueType.ToString() gives full names such as "System.Int64", which must
						// match a name in the list built by GetValidTypesToTestAgainstList
						// exactly. Unlike the other blocks, these cases assign the result
						// directly.
						isValid = ValidSystemType(ValidTypesToTestAgainst.Number,part.ValueType.ToString());
						break;
					case PropertyType.Decimal:
						isValid = ValidSystemType(ValidTypesToTestAgainst.Decimal, part.ValueType.ToString());
						break;
					case PropertyType.DateTime:
						isValid = ValidSystemType(ValidTypesToTestAgainst.DateTime, part.ValueType.ToString());
						break;
					case PropertyType.YesNo:
						isValid = ValidSystemType(ValidTypesToTestAgainst.Boolean, part.ValueType.ToString());
						break;
				}
			}
			if (part is UserFieldPart)
			{
				isLiteralOrField = true;
				switch (propType)
				{
					case PropertyType.Number:
					case PropertyType.Decimal:
					case PropertyType.Autonumber:
						// User fields are checked by the content of their design-time value, not
						// by type, so Number, Decimal and Autonumber share one numeric test.
						if (!StandardValidation.IsNumber(part.DesignTimeValue))
							isValid = false;
						break;
					case PropertyType.DateTime:
						if (!StandardValidation.IsDate(part.DesignTimeValue))
							isValid = false;
						break;
				}
			}
			if (part is SmartObjectFieldPart)
			{
				isLiteralOrField = true;
				switch (propType)
				{
					// Text and Memo accept any SmartObject field, and the Number, Autonumber, Guid
					// and AutoGuid cases set the result to true without reading the field's
					// returns.
					case PropertyType.Text:
					case PropertyType.Memo:
						break;
					case PropertyType.Number:
					case PropertyType.Autonumber:
						//check if the target is a number type
                        if(propType == PropertyType.Autonumber || propType == PropertyType.Number)
                            isValid = true;
						break;
					case PropertyType.Guid:
					case PropertyType.AutoGuid:
						if (propType == PropertyType.AutoGuid || propType == PropertyType.Guid)
							isValid = true;
						break;
					default:
						// For other property types, each selected return's Type name is parsed as
						// a PropertyType and must equal propType; one mismatch fails, and an empty
						// selection leaves the result true. A name that is not a PropertyType
						// member makes Enum.Parse throw ArgumentException.
						foreach (SourceCode.Workflow.Design.Return r in (part as SmartObjectFieldPart).GetSelectedReturn)
						{
							if (propType != (PropertyType)Enum.Parse(typeof(PropertyType), r.Type))
								isValid = false;
						}
						break;
				}
			}

			// Applies only to parts of none of the five kinds. For example, a part with ValueType
			// int bound to a Decimal property maps to decimal, and IsTypesAssignable(int, decimal)
			// returns true; if that test fails, the table entry is consulted instead.
			if (!isLiteralOrField)
			{
				var propTypeToCheck = GetTypeFromSmartProperty(propType);
				if (IsTypesAssignable(part.ValueType, propTypeToCheck))
				{
					return true;
				}

				var validTypes = _validCompareTypes[propType];
				return validTypes.Contains(part.ValueType);
			}

			return isValid;
		}

		/// <summary>
		/// Gets the .NET type that corresponds to a SmartObject property type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static Type GetTypeFromSmartProperty(PropertyType type)
		{
			// Number maps to long and Autonumber to int. MultiValue maps to object, which
			// IsTypesAssignable never matches, so such parts pass only through the table's string
			// entry. Unlisted types default to string.
			switch (type)
			{
				case PropertyType.Guid:
				case PropertyType.AutoGuid:
					return typeof(Guid);
				case PropertyType.Autonumber:
					return typeof(int);
				case PropertyType.DateTime:
					return typeof(DateTime);
				case PropertyType.Decimal:
					return typeof(decimal);
				case PropertyType.Xml:
				case PropertyType.Image:
					return typeof(byte[]);
				case PropertyType.Memo:
				case PropertyType.File:
				case PropertyType.Text:
					return typeof(string);
				case PropertyType.Number:
					return typeof(long);
				case PropertyType.MultiValue:
					return typeof(object);
				case PropertyType.YesNo:
					return typeof(bool);
				default:
					return typeof(string);
			}
		}

		/// <summary>
		/// Validates 2 not SmartObject types if they are compatible
		/// </summary>
		/// <param name="a">Type to convert from</param>
		/// <param name="b">Type to convert to</param>
		/// <returns></returns>
		private static bool IsTypesAssignable(Type a, Type b)
		{
			// double, float and decimal are compatible with each other and with short, int and
			// long in either direction. Integer types are compatible only with these numeric
			// types, and string, DateTime, bool and byte[] need an exact match. For example,
			// (long, double) passes through the second branch, while (string, int) returns false.
			if (IsTypeDecimal(a))
			{
				if (IsTypeDecimal(b))
					return true;
				if (IsTypeNumber(b))
					return true;
				return false;
			}
			if (IsTypeDecimal(b))
			{
				if (IsTypeDecimal(a))
					return true;
				if (IsTypeNumber(a))
					return true;
				return false;
			}
			if (IsTypeNumber(a))
			{
				if (IsTypeNumber(b))
					return true;
				return false;
			}
			if (a == typeof(string) && b == typeof(string))
				return true;
			if (a == typeof(DateTime) && b == typeof(DateTime))
				return true;
			if (a == typeof(bool) && b == typeof(bool))
				return true;
			if (a == typeof(byte[]) && b == typeof(byte[]))
				return true;
			return false;
		}

		/// <summary>
		/// Used to test the type that you are checking is of a compatible datatype for K2
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static bool IsTypeNumber(Type type)
		{
			// Only these three integer types count, so byte and the unsigned types fall through to
			// the exact-match checks.
			if (type == typeof(short) || type == typeof(int) || type == typeof(long))
				return true;
			return false;
		}

		private static bool IsTypeDecimal(Type type)
		{
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
				return true;
			return false;
		}
		/// <summary>
		/// Tests if the typeToCheck matches an entry in the passed in enum
		/// </summary>
		/// <param name="validTypesToTestAgainst"></param>
		/// <param name="typeToCheck"></param>
		/// <returns></returns>
		public static bool ValidSystemType(ValidTypesToTestAgainst validTypesToTestAgainst, string typeToCheck)
		{
			// Uses an exact, case-sensitive string comparison, so for Number "System.Int64" passes
			// but "Int64" or "System.Decimal" fails.
			bool types = true;
			List<string> typeToTestAgainst = GetValidTypesToTestAgainstList(validTypesToTestAgainst);
			if (!typeToTestAgainst.Contains(typeToCheck))
				types = false;
			typeToTestAgainst.Clear();
			typeToTestAgainst = null;
			return types;
		}

		/// <summary>
		/// Gets a list of all the types that are valid to test agains
		/// </summary>
		/// <param name="validTypesToTestAgainst"></param>
		/// <returns></returns>
		private static List<string> GetValidTypesToTestAgainstList(ValidTypesToTestAgainst validTypesToTestAgainst)
		{
			// Builds a new list on each call, so ValidSystemType can clear it without affecting
			// later calls. An enum value with no case returns an empty list, which makes every
			// check fail.
			List<string> types = new List<string>();
			switch (validTypesToTestAgainst)
			{
				case ValidTypesToTestAgainst.Number:
					types.Add(typeof(short).ToString());
					types.Add(typeof(int).ToString());
					types.Add(typeof(long).ToString());
					types.Add(typeof(int).ToString());
					types.Add(typeof(long).ToString());
					break;
				case ValidTypesToTestAgainst.Decimal:
					types.Add(typeof(decimal).ToString());
					types.Add(typeof(double).ToString());
					break;
				case ValidTypesToTestAgainst.DateTime:
					types.Add(typeof(DateTime).ToString());
					break;
				case ValidTypesToTestAgainst.Boolean:
					types.Add(typeof(bool).ToString());
					types.Add(typeof(bool).ToString());
					break;
				case ValidTypesToTestAgainst.String:
					types.Add(typeof(string).ToString());
					types.Add(typeof(string).ToString());
					break;
				default:
					break;
			}
			return types;
		}
    }
}
