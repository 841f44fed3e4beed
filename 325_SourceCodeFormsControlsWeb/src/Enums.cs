/*
 * Defines enums for masked edit time formats, whose members carry Description text from string
 * constants, plus positioning modes and rating directions.
 */
using System.ComponentModel;
using SourceCode.Forms.Controls.Web.Design;
using SourceCode.Forms.Controls.Web.WebUI;

namespace SourceCode.Forms.Controls.Web
{
	public enum MaskedEditUserTimeFormat
	{
		[Description(MaskedEditValidatorStringConstants.None)]
		None = 0,
		[Description(MaskedEditValidatorStringConstants.TwentyFourHour)]
		TwentyFourHour,
	}

	public enum PositioningMode
	{
		/// <summary>
		/// Zero, so an unset PositioningMode is Absolute.
		/// </summary>
		Absolute = 0,
		Center,
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight
	}

	public enum RatingDirection
	{
		LeftToRightTopToBottom,
		RightToLeftBottomToTop
	}
}
