using System;
using System.Globalization;

namespace SourceCode.SharePoint.Client
{
	/// <summary>
	/// Builds single-element XML fragments. Values are inserted as text without escaping, so a
	/// termStoreId containing markup characters would produce malformed XML.
	/// </summary>
	public static class ParameterFormatter
	{
		/// <summary>
		/// Formats the term store id parameter
		/// </summary>
		/// <param name="termStoreId">ID of the term store.</param>
		/// <returns>XML representation as string</returns>
		public static string TermStoreId(string termStoreId)
		{
			// The term store id is a string, so a null value yields an empty element, e.g.
			// "<termStoreId></termStoreId>".
			return string.Format(CultureInfo.CurrentCulture, "<termStoreId>{0}</termStoreId>", termStoreId);
		}

		/// <summary>
		/// Formats the term set id parameter
		/// </summary>
		/// <param name="id">ID of the term set.</param>
		/// <returns>XML representation as string</returns>
		public static string TermSetId(Guid id)
		{
			// Guid formats with the default "D" pattern, e.g.
			// "<termSetId>00000000-0000-0000-0000-000000000000</termSetId>"-style hyphenated text.
			return string.Format(CultureInfo.CurrentCulture, "<termSetId>{0}</termSetId>", id);
		}

		/// <summary>
		/// Formats the term id parameter
		/// </summary>
		/// <param name="id">ID of the term.</param>
		/// <returns>XML representation as string</returns>
		public static string TermId(Guid id)
		{
			return string.Format(CultureInfo.CurrentCulture, "<termId>{0}</termId>", id);
		}

		/// <summary>
		/// Formats the version parameter
		/// </summary>
		/// <param name="ver">The version.</param>
		/// <returns>XML representation as string</returns>
		public static string Version(int ver = 0)
		{
			// Omitting the argument gives "<Version>0</Version>".
			return string.Format(CultureInfo.CurrentCulture, "<Version>{0}</Version>", ver);
		}

		/// <summary>
		/// Formats the time stamp parameter
		/// </summary>
		/// <param name="interval">The time stamp value.</param>
		/// <returns>XML representation as string</returns>
		public static string Timestamp(int interval = 0)
		{
			// Omitting the argument gives "<timeStamp>0</timeStamp>".
			return string.Format(CultureInfo.CurrentCulture, "<timeStamp>{0}</timeStamp>", interval);
		}

	}
}
