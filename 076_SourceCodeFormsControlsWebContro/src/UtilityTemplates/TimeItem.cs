/*
 * Holds one row of timing data for a process: its names and version, duration and instance count
 * with their formatted forms and maxima, and the day, hour, week, month, quarter and year it falls
 * in. All fields are public and set once by the constructor.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class TimeItem
    {
        public string procName;
        public string FullProcName;
        public string ProcessVersion;
        public double Duration;
        public double InstanceCount;
        public string ExplodeFeild;
        public string FormattedDuration;
        public string Measure;
        public string FormattedInstances;
        public double MaxInstanceCount;
        public double MaxDuration;
        public string DayWeek;
        public string Hour;
        public int Week;
        public string Month;
        public int Quarter;
        public int Year;

        /// <summary>
        /// The argument order differs from the field order. processversion comes last but is stored
        /// in ProcessVersion, which is the third field declared. Callers must pass it in that last
        /// position.
        /// </summary>
        public TimeItem(string ProcName, string FullName, double Dur, double InstCount, string ExField, string formattedDuration, string measure, string formattedInstances, double maxInstCount, double maxDur, string dw, string hour, int week, string month, int quarter, int year, string processversion)
        {
            procName = ProcName;
            FullProcName = FullName;
            Duration = Dur;
            InstanceCount = InstCount;
            ExplodeFeild = ExField;
            FormattedDuration = formattedDuration;
            Measure = measure;
            FormattedInstances = formattedInstances;
            MaxInstanceCount = maxInstCount;
            MaxDuration = maxDur;
            ProcessVersion = processversion;
            DayWeek = dw;
            Hour = hour;
            Week = week;
            Month = month;
            Quarter = quarter;
            Year = year;
        }

    }
}
