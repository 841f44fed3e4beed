using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using Newtonsoft.Json;
using SourceCode.Forms.Client.Styling;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Maps a background image and its border radius to CSS properties, and writes such a mapping on a control; an
    /// instance gives the cultures' formatting (numbers, currency, percentages, dates and times) and the time zones that
    /// the style builder and the runtime format values with.
    /// </summary>
    public class StyleHelper
    {
        private const StyleResultTypes AllResultTypes = StyleResultTypes.Number | StyleResultTypes.Currency
            | StyleResultTypes.Percent | StyleResultTypes.Date | StyleResultTypes.Time;

        /// <summary>
        /// Gives the background repeat, size and position of the image, with its border radius; unset values are left out.
        /// </summary>
        public static Dictionary<string, string> CreateCssStylesMapping(BackgroundImage backgroundImage)
        {
            var map = CreateCssStylesMapping(backgroundImage.Radius);
            map["background-repeat"] = backgroundImage.HorizontalRepeat
                ? (backgroundImage.VerticalRepeat ? "repeat" : "repeat-x")
                : (backgroundImage.VerticalRepeat ? "repeat-y" : "no-repeat");
            if (!String.IsNullOrEmpty(backgroundImage.ImageSize))
            {
                map["background-size"] = backgroundImage.ImageSize;
            }
            if (!String.IsNullOrEmpty(backgroundImage.HorizontalPosition) || !String.IsNullOrEmpty(backgroundImage.VerticalPosition))
            {
                map["background-position"] = ((backgroundImage.HorizontalPosition ?? "center") + " " + (backgroundImage.VerticalPosition ?? "center")).Trim();
            }
            return map;
        }

        /// <summary>
        /// Gives the border-radius of the radius, or nothing when it is not set.
        /// </summary>
        public static Dictionary<string, string> CreateCssStylesMapping(BorderRadius radius)
        {
            var map = new Dictionary<string, string>();
            var value = radius == null ? null : radius.Value;
            if (!String.IsNullOrEmpty(value))
            {
                map["border-radius"] = value;
            }
            return map;
        }

        /// <summary>
        /// Sets each mapped property on the control's style, replacing a value already there.
        /// </summary>
        public static void ApplyStyles(HtmlControl control, Dictionary<string, string> map)
        {
            foreach (var style in map)
            {
                control.Style[style.Key] = style.Value;
            }
        }

        /// <summary>
        /// Adds to the cultures the ones that the controls' formats name (in their styles and their conditional styles)
        /// and that the list does not hold yet, so that the page can ask for the formatting of each.
        /// </summary>
        public void GetControlCultureIdentifiers(SourceCode.Forms.Client.ControlCollection controls, List<string> cultures)
        {
            foreach (var control in controls)
            {
                var styles = control.Styles.Concat(control.ConditionalStyles.SelectMany(conditional => conditional.Styles));
                foreach (var style in styles)
                {
                    var culture = style.Format == null ? null : style.Format.Culture;
                    if (!String.IsNullOrEmpty(culture) && !cultures.Contains(culture, StringComparer.OrdinalIgnoreCase))
                    {
                        cultures.Add(culture);
                    }
                }
            }
        }

        /// <summary>
        /// Gives a Cultures element with one Culture element per name, each with the parts of its formatting that
        /// resultTypes asks for; a name that is no culture throws CultureNotFoundException.
        /// </summary>
        public string GetCultures(StyleResultTypes resultTypes, List<string> cultureNames)
        {
            var cultures = new XElement("Cultures");
            foreach (var name in cultureNames)
            {
                cultures.Add(BuildCulture(CultureInfo.GetCultureInfo(name.Trim()), resultTypes));
            }
            return cultures.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Gives the cultures of the names with all of their formatting.
        /// </summary>
        public string GetDetailCultures(List<string> cultureNames)
        {
            return GetCultures(AllResultTypes, cultureNames);
        }

        /// <summary>
        /// Gives every specific culture by name, and the current culture with all of its formatting.
        /// </summary>
        public string GetCulturesListAndCurrentCultureDetails()
        {
            return BuildCulturesList().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Gives the cultures list with the current culture's formatting, and the time zones.
        /// </summary>
        public string GetCulturesAndTimeZoneInfo()
        {
            return new XElement("CulturesAndTimeZones", BuildCulturesList(), GetTimezones(null)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Gives the system's time zones that the filter accepts (all of them when it is null) as a TimeZones element,
        /// one TimeZone element each, with the same fields as GetTimeZonesJson.
        /// </summary>
        public XElement GetTimezones(Func<TimeZoneInfo, bool> filter)
        {
            var zones = TimeZoneInfo.GetSystemTimeZones().Where(filter ?? (zone => true));
            string json = JsonConvert.SerializeObject(new { TimeZone = BuildTimeZones(zones) });
            return JsonConvert.DeserializeXNode(json, "TimeZones").Root;
        }

        /// <summary>
        /// Gives the system's time zones as a JSON array: each with its names, its base offset in minutes and its
        /// daylight saving rules in UTC.
        /// </summary>
        public string GetTimeZonesJson()
        {
            return JsonConvert.SerializeObject(BuildTimeZones(TimeZoneInfo.GetSystemTimeZones()));
        }

        private static List<TimeZone> BuildTimeZones(IEnumerable<TimeZoneInfo> zones)
        {
            var timeZones = new List<TimeZone>();
            foreach (var zone in zones)
            {
                var timeZone = new TimeZone();
                timeZone.FromTimeZoneInfo(zone);
                timeZones.Add(timeZone);
            }
            return timeZones;
        }

        /// <summary>
        /// The specific cultures by name, in name order; the current culture's element carries its formatting, and is
        /// added at the end when the current culture is not a specific one.
        /// </summary>
        private static XElement BuildCulturesList()
        {
            var current = CultureInfo.CurrentCulture;
            var cultures = new XElement("Cultures", new XAttribute("Current", current.Name));
            bool listed = false;
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
            {
                bool isCurrent = culture.Name == current.Name;
                listed |= isCurrent;
                cultures.Add(BuildCulture(isCurrent ? current : culture, isCurrent ? AllResultTypes : 0));
            }
            if (!listed)
            {
                cultures.Add(BuildCulture(current, AllResultTypes));
            }
            return cultures;
        }

        private static XElement BuildCulture(CultureInfo culture, StyleResultTypes resultTypes)
        {
            var element = new XElement("Culture",
                new XAttribute("Name", culture.Name),
                new XAttribute("DisplayName", culture.DisplayName),
                new XAttribute("NativeName", culture.NativeName));
            NumberFormatInfo numbers = culture.NumberFormat;
            DateTimeFormatInfo dates = culture.DateTimeFormat;
            if ((resultTypes & StyleResultTypes.Number) != 0)
            {
                element.Add(new XElement("Number",
                    new XAttribute("DecimalDigits", numbers.NumberDecimalDigits),
                    new XAttribute("DecimalSeparator", numbers.NumberDecimalSeparator),
                    new XAttribute("GroupSeparator", numbers.NumberGroupSeparator),
                    new XAttribute("GroupSizes", string.Join(",", numbers.NumberGroupSizes)),
                    new XAttribute("NegativePattern", numbers.NumberNegativePattern),
                    new XAttribute("NegativeSign", numbers.NegativeSign),
                    new XAttribute("PositiveSign", numbers.PositiveSign)));
            }
            if ((resultTypes & StyleResultTypes.Currency) != 0)
            {
                element.Add(new XElement("Currency",
                    new XAttribute("Symbol", numbers.CurrencySymbol),
                    new XAttribute("DecimalDigits", numbers.CurrencyDecimalDigits),
                    new XAttribute("DecimalSeparator", numbers.CurrencyDecimalSeparator),
                    new XAttribute("GroupSeparator", numbers.CurrencyGroupSeparator),
                    new XAttribute("GroupSizes", string.Join(",", numbers.CurrencyGroupSizes)),
                    new XAttribute("PositivePattern", numbers.CurrencyPositivePattern),
                    new XAttribute("NegativePattern", numbers.CurrencyNegativePattern)));
            }
            if ((resultTypes & StyleResultTypes.Percent) != 0)
            {
                element.Add(new XElement("Percent",
                    new XAttribute("Symbol", numbers.PercentSymbol),
                    new XAttribute("DecimalDigits", numbers.PercentDecimalDigits),
                    new XAttribute("DecimalSeparator", numbers.PercentDecimalSeparator),
                    new XAttribute("GroupSeparator", numbers.PercentGroupSeparator),
                    new XAttribute("GroupSizes", string.Join(",", numbers.PercentGroupSizes)),
                    new XAttribute("PositivePattern", numbers.PercentPositivePattern),
                    new XAttribute("NegativePattern", numbers.PercentNegativePattern)));
            }
            if ((resultTypes & StyleResultTypes.Date) != 0)
            {
                element.Add(new XElement("Date",
                    new XAttribute("ShortPattern", dates.ShortDatePattern),
                    new XAttribute("LongPattern", dates.LongDatePattern),
                    new XAttribute("MonthDayPattern", dates.MonthDayPattern),
                    new XAttribute("YearMonthPattern", dates.YearMonthPattern),
                    new XAttribute("Separator", dates.DateSeparator),
                    new XAttribute("FirstDayOfWeek", (int)dates.FirstDayOfWeek),
                    BuildNames("MonthNames", dates.MonthNames),
                    BuildNames("AbbreviatedMonthNames", dates.AbbreviatedMonthNames),
                    BuildNames("DayNames", dates.DayNames),
                    BuildNames("AbbreviatedDayNames", dates.AbbreviatedDayNames)));
            }
            if ((resultTypes & StyleResultTypes.Time) != 0)
            {
                element.Add(new XElement("Time",
                    new XAttribute("ShortPattern", dates.ShortTimePattern),
                    new XAttribute("LongPattern", dates.LongTimePattern),
                    new XAttribute("Separator", dates.TimeSeparator),
                    new XAttribute("AMDesignator", dates.AMDesignator),
                    new XAttribute("PMDesignator", dates.PMDesignator)));
            }
            return element;
        }

        private static XElement BuildNames(string name, string[] values)
        {
            // The calendars' thirteenth month is empty in twelve-month calendars and is left out.
            return new XElement(name, values.Where(value => value.Length > 0).Select(value => new XElement("Name", value)));
        }
    }
}
