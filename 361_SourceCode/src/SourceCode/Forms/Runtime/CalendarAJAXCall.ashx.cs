/*
 * Answers date picker requests sent by GET or POST. The parseDate method reparses a date string
 * and formats it with a given pattern. The getCalendar method builds a month view as a
 * parenthesized object literal holding a heading, a long date, the grid's first date and a days
 * array. Dates are read with the culture named in cultureName and written with the one in
 * formatCultureName, each defaulting to en-US. Any exception replaces the output with an error
 * built by ExceptionHandler, and every reply is sent as publicly cacheable text.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Workflow.Client;
using SourceCode.Forms.Utilities;
using System.Web.Services;

namespace SourceCode.Forms.Runtime
{
  [ValidateAntiXSRFToken]
  [WebService(Namespace="http://tempuri.org/")]
  [WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
  /// <summary>
  /// This Class is used by the wfDatePicker.js pop up calender control to handle its ajax calls on the client side
  /// </summary>
  public class CalendarAJAXCall : IHttpHandler
  {
    /// <summary>
    /// Processes the request.
    /// </summary>
    /// <param name="context">The context.</param>
    public void ProcessRequest(HttpContext context)
    {
      NameValueCollection vars = null;

      HttpRequest request = context.Request;

      switch (request.HttpMethod)
      {
        case "POST":
          vars = request.Form;
          break;

        case "GET":
          vars = request.QueryString;
          break;
      }

      StringBuilder json = new StringBuilder();

      try
      {
        // An empty argument collection leaves the body empty, and it is still sent with the cache
        // headers set below.
        if (vars.Count > 0)
        {
          // Set mode and value from request
          string method = vars["method"];
          string value = HttpUtility.UrlDecode(vars["value"]);
          string formatCultureName = vars["formatCultureName"];
          string cultureName = vars["cultureName"];
          CultureInfo formatCulture = CultureInfo.GetCultureInfo("en-US");
          if (!string.IsNullOrEmpty(formatCultureName))
          {
            formatCulture = CultureInfo.GetCultureInfo(formatCultureName);
          }
          // date time format is always UTCformatted in the DOM.
          CultureInfo dateTimeCulture = CultureInfo.GetCultureInfo("en-US");
          if (!string.IsNullOrEmpty(cultureName))
          {
            dateTimeCulture = CultureInfo.GetCultureInfo(cultureName);
          }

          DateTime start;
          string format;

          // Process request.
          switch (method)
          {
            case "parseDate":
              //
              // Parse the DAte and render it in the requested culture.
              //
              start = DateTime.Parse(value, dateTimeCulture, DateTimeStyles.RoundtripKind);
              format = vars["pattern"];
              // The reply is the bare formatted string rather than an object literal.
              json.Append(start.ToString(format, formatCulture));
              break;

            case "getCalendar":

              // 7 lies outside 0 to 6, so when no value is given the culture's own first day of
              // week is used below; 0 to 6 follow DayOfWeek, with Sunday as 0.
              int configuredFirstDayOfWeek = 7;
              if (!string.IsNullOrEmpty(vars["configuredFirstDayOfWeek"]))
              {
                configuredFirstDayOfWeek = int.Parse(vars["configuredFirstDayOfWeek"]);
              }

              // Get calendar starting with start date.
              start = DateTime.Parse(value, dateTimeCulture, DateTimeStyles.RoundtripKind);
              json.Append("({");
              json.AppendFormat("heading:'{0}',", start.ToString("MMM yyyy", formatCulture));
              json.AppendFormat("dateString:'{0}',", start.ToString("D", formatCulture));

              int ds = short.Parse(start.ToString("dd", formatCulture));
              // Going back by the day of month minus one moves start to the first of its month;
              // for example, the 17th goes back 16 days.
              start = start.AddDays(-ds + 1);

              string dayOfWeek = start.ToString("ddd", formatCulture);

              int startDisplayDay = 0;
              if (configuredFirstDayOfWeek >= 0 && configuredFirstDayOfWeek < 7)
              {
                startDisplayDay = configuredFirstDayOfWeek;
              }
              else
              {
                startDisplayDay = (int)formatCulture.DateTimeFormat.FirstDayOfWeek;
              }

              int adjValue = 0;
              // The weekday of the first is found by matching its abbreviated name against the
              // culture's list, whose indexes follow DayOfWeek.
              if (dayOfWeek != formatCulture.DateTimeFormat.AbbreviatedDayNames[startDisplayDay])
              {
                int firstCalenderDayOfWeek = 0;
                for (int i = 0; i < 7; i++)
                {
                  if (dayOfWeek == formatCulture.DateTimeFormat.AbbreviatedDayNames[i])
                  {
                    firstCalenderDayOfWeek = i;
                    break;
                  }
                }

                // This steps back one weekday at a time, wrapping Sunday (0) to Saturday (6),
                // until it reaches the display start. For example, a first on a Wednesday (3) with
                // Monday (1) as start gives adjValue -2, so the grid opens on the Monday before.
                while (firstCalenderDayOfWeek != startDisplayDay)
                {
                  if (firstCalenderDayOfWeek == 0)
                  {
                    firstCalenderDayOfWeek = 6;
                  }
                  else
                  {
                    firstCalenderDayOfWeek--;
                  }

                  adjValue -= 1;
                }
              }
              else
              {
                // When the month starts on the display start day, the grid still opens a full week
                // earlier, so the first row always holds days of the previous month.
                adjValue = -7;
              }

              start = start.AddDays(adjValue);
              // drawingDate is the date of the first grid cell and is written with the parse
              // culture, not the display culture; a dataType of "date" selects the date-only
              // format.
              string dataFormat = vars["dataType"] == "date" ? DateFormatStrings.Date : DateFormatStrings.DateTimeLocal;
              json.AppendFormat("drawingDate:'{0}',", start.Date.ToString(dataFormat, dateTimeCulture));
              json.Append("days:[");
              string dayNumberFormat = "parseInt('{0}', 10)";
              string dayNameFormat = "'{0}',";
              int dayNameIndex = startDisplayDay;
              // Seven short day names are written, starting at the display start and wrapping past
              // Saturday; each carries a trailing comma because the day numbers follow in the same
              // array.
              for (int i = 0; i < 7; i++)
              {
                json.AppendFormat(dayNameFormat, formatCulture.DateTimeFormat.ShortestDayNames[dayNameIndex]);
                if (dayNameIndex == 6)
                {
                  dayNameIndex = 0;
                }
                else
                {
                  dayNameIndex++;
                }
              }

              // 49 day numbers fill seven rows of seven from the grid's first date. parseInt with
              // radix 10 turns zero-padded strings such as '08' into numbers, and only the last
              // one omits its comma.
              for (int i = 0; i < 49; i++)
              {
                json.AppendFormat(dayNumberFormat, start.ToString("dd", formatCulture));
                if (i != 48)
                {
                  json.Append(",");
                }
                start = start.AddDays(1);
              }

              json.Append("]");
              json.Append("})");
              break;
          }
        }
      }
      catch (Exception ex)
      {
        // The builder is replaced so that any partly written output is dropped before the error is
        // appended.
        json = new StringBuilder();
        json.Append(ExceptionHandler.BuildError(ex));
      }

      context.Response.Buffer = true;
      context.Response.ContentType = "text";
      context.Response.Cache.SetCacheability(HttpCacheability.Public);
      // Replies may be cached publicly for 300 days.
      context.Response.Cache.SetMaxAge(new TimeSpan(300,0,0,0));
      context.Response.Write(json);
    }

    /// <summary>
    /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"></see> instance.
    /// </summary>
    /// <value></value>
    /// <returns>true if the <see cref="T:System.Web.IHttpHandler"></see> instance is reusable; otherwise, false.</returns>
    public bool IsReusable
    {
      get
      {
        // Returning false makes ASP.NET create a new handler instance for each request.
        return false;
      }
    }
  }
}
