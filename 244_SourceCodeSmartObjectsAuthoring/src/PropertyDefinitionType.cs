using System;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Specifies a data type property.
	/// </summary>
	public enum PropertyDefinitionType
	{
		/// <summary>
		/// A text or string property
		/// </summary>
		Text,
		/// <summary>
		/// A memo property
		/// </summary>
		Memo,
		/// <summary>
		/// A number property
		/// </summary>
		Number,
		/// <summary>
		/// A decimal property
		/// </summary>
		Decimal,
		/// <summary>
		/// An auto number property
		/// </summary>
		Autonumber,
		/// <summary>
		/// A yes no property
		/// </summary>
		YesNo,
		/// <summary>
		/// A date and time property
		/// </summary>
		DateTime,
		/// <summary>
		/// An image property
		/// </summary>
		Image,
		/// <summary>
		/// A file property
		/// </summary>
		File,
		/// <summary>
		/// A hyper link property
		/// </summary>
		HyperLink,
		/// <summary>
		/// A multi value property
		/// </summary>
		MultiValue,
		/// <summary>
		/// An XML property
		/// </summary>
		XML,
		/// <summary>
		/// A guid property
		/// </summary>
		Guid,
		/// <summary>
		/// An auto guid property
		/// </summary>
		AutoGuid,
		/// <summary>
		/// A date property
		/// </summary>
		Date,
		/// <summary>
		/// A time property
		/// </summary>
		Time
	}
}
