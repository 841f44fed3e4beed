/*
 * Enumerations that configure masked edit input: entry direction, symbol placement, kind of masked
 * value, date part order and hour format; all but the direction enum start with None at zero.
 */
using System;

namespace SourceCode.Forms.Controls.Web
{
    public enum MaskedEditInputDirection : int
    {
        LeftToRight = 0,
        RightToLeft = 1
    }
    public enum MaskedEditShowSymbol : int
    {
        None = 0,
        Left = 1,
        Right = 2
    }
    public enum MaskedEditType : int
    {
        None = 0,
        Date = 1,
        Number = 2,
        Time = 3,
        DateTime = 4
    }
    public enum MaskedEditUserDateFormat : int
    {
        None = 0,
        DayMonthYear = 1,
        DayYearMonth = 2,
        MonthDayYear = 3,
        MonthYearDay = 4,
        YearDayMonth = 5,
        YearMonthDay = 6
    }
    public enum MaskedEditUserTimeFormat : int
    {
        None = 0,
        TwentyFourHour = 1
    }
}
