/*
 * Parses an enum member name ignoring case, so "monday" yields DayOfWeek.Monday; unknown names
 * throw.
 */
using System;
using System.Web;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    public static class EnumHelper
    {
        public static T FromStringName<T>(string name) where T : struct
        {
            return (T) Enum.Parse(typeof(T), name, true);
        }
    }
}
