/*
 * Names the data types a configured smart field can hold, with values fixed from 1 to 7, then 9; 8
 * is skipped.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields
{
	public enum ConfiguredSmartFieldTypes
	{
		/// <summary>
		/// The @ prefix lets C# keywords such as string, object and decimal serve as member names;
		/// the member names themselves have no @.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "@string")]
		@string = 1,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "number")]
		number = 2,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "yes")]
		yesNo = 3,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "date")]
		dateTime = 4,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "@object")]
		@object = 5,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "user")]
		userEmail = 6,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "user")]
		userSystemName = 7,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "@decimal")]
		@decimal = 9,
		List
	}
}
