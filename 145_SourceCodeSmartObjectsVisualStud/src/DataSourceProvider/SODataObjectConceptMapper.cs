using System;
using System.Data;
using System.Globalization;
using Microsoft.VisualStudio.Data;
using SourceCode.Data.Common;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
	/// <summary>
	/// Represents a mapping of concepts to SmartObject internal properties and method parameter properties.
	/// </summary>
	internal sealed class SODataObjectConceptMapper : DataObjectConceptMapper
	{
		#region Constructor

		public SODataObjectConceptMapper()
		{
		}

		#endregion Constructor

		#region Static Methods

		/// <summary>
		/// Returns a <see cref="DbType" /> object from a SmartObject data type (nativeType)
		/// </summary>
		/// <param name="nativeType">System.Data or System type (<b>DataType</b> from <see cref="SOMethodParameter" /> or <see cref="SOMethodProperty" /></param>
		/// <returns><see cref="DbType" />.</returns>
		public static DbType GetDbTypeFromNativeType(string nativeType)
		{
			return SOUtils.SOTypeToDbType(GetSODbTypeFromNativeType(nativeType), ParameterDirection.Output);
		}

		/// <summary>
		/// Returns a <see cref="T:Type" /> object from a SmartObject data type (nativeType)
		/// </summary>
		/// <param name="nativeType">System.Data or System type (<b>DataType</b> from <see cref="SOMethodParameter" /> or <see cref="SOMethodProperty" /></param>
		/// <returns>The <see cref="T:Type" /> object.</returns>
		public static Type GetFrameworkTypeFromNativeType(string nativeType)
		{
			return SOUtils.SOTypeToSystemType(GetSODbTypeFromNativeType(nativeType), ParameterDirection.Output);
		}

		/// <summary>
		/// Returns a <see cref="SODbType" /> object from a SmartObject data type (nativeType)
		/// </summary>
		/// <param name="nativeType">System.Data or System type (<b>DataType</b> from <see cref="SOMethodParameter" /> or <see cref="SOMethodProperty" /></param>
		/// <returns><see cref="SODbType" /> value or <see cref="SODbType.Unknown" />.</returns>
		public static SODbType GetSODbTypeFromNativeType(string nativeType)
		{
			try
			{
				// Null, empty, or unparseable input maps to Unknown instead of throwing.
				if (string.IsNullOrEmpty(nativeType))
				{
					return SODbType.Unknown;
				}
				// "numeric" has no SODbType name of its own, so it maps to Decimal. Whitespace is
				// trimmed only for this check.
				if (nativeType.Trim().Equals("numeric", StringComparison.InvariantCultureIgnoreCase))
				{
					return SODbType.Decimal;
				}

				// Parsing ignores case. Enum.Parse also accepts numeric strings and
				// comma-separated names.
				return (SODbType)Enum.Parse(typeof(SODbType), nativeType, true);
			}
			catch (ArgumentException)
			{
				return SODbType.Unknown;
			}
		}

		#endregion Static Methods

		#region DataObjectConceptMapper Members

		public override object MapValuesToConcept(string typeName, string conceptName, object[] values)
		{
			// An empty values array is also reported as ArgumentNullException.
			if (string.IsNullOrEmpty(typeName))
			{
				throw new ArgumentNullException("typeName");
			}
			if (string.IsNullOrEmpty(conceptName))
			{
				throw new ArgumentNullException("conceptName");
			}
			if (values == null || values.Length == 0)
			{
				throw new ArgumentNullException("values");
			}

			if (string.Compare(conceptName, "ProviderDataType", true, CultureInfo.InvariantCulture) == 0)
			{
				// Concept names compare without case. Only values[0] is read, and a non-string
				// value maps to Unknown.
				return (int)GetSODbTypeFromNativeType(values[0] as string);
			}

			if (string.Compare(conceptName, "ProviderDbType", true, CultureInfo.InvariantCulture) == 0)
			{
				return GetDbTypeFromNativeType(values[0] as string);
			}

			if (string.Compare(conceptName, "FrameworkDataType", true, CultureInfo.InvariantCulture) == 0)
			{
				// The type's full name string is returned, for example "System.String".
				// Unrecognised concepts throw NotImplementedException.
				return GetFrameworkTypeFromNativeType(values[0] as string).ToString();
			}

			// If the Concept name is not from a concept we know about, then we have a problem
			throw new NotImplementedException();
		}

		#endregion DataObjectConceptMapper Members
	}
}
