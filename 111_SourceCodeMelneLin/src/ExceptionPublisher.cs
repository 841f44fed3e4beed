/*
 * Writes exception reports to a log file under the local application data folder. Publish first
 * lets non-empty ConfigSettings entries replace the log path and mail address. It then formats a
 * record holding a timestamp and the exception text, and rewrites the whole log as the old
 * contents plus the new record.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using SourceCode.MelneLin.Resources;
using SourceCode.MelneLin.Environment.Resources;
namespace SourceCode.MelneLin
{
    public class ExceptionPublisher
    {
        /// <summary>
        /// Joins the local application data path, a resource string and the file name, so the
        /// resource string must begin with its own separator.
        /// </summary>
        private string m_LogName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Resource2.String_New_RecentFilesPath + @"\K2Exceptionlog.log";
        private string m_OpMail = string.Empty;
        private NameValueCollection ConfigSettings = new NameValueCollection();

        public ExceptionPublisher()
        {

        }
        public void Publish(Exception exception)
        {

            if (ConfigSettings != null)
            {
                if ((ConfigSettings[Resource2.String_Enviroment_ExceptionFileName] != null) && (ConfigSettings[Resource2.String_Enviroment_ExceptionFileName].Length > 0))
                {
                    this.m_LogName = ConfigSettings[Resource2.String_Enviroment_ExceptionFileName];
                }

                if ((ConfigSettings[Resource2.String_Enviroment_ExceptionMail] != null) && (ConfigSettings[Resource2.String_Enviroment_ExceptionMail].Length > 0))
                {
                    this.m_OpMail = ConfigSettings[Resource2.String_Enviroment_ExceptionMail];
                }
            }

            StringBuilder TempExceptionStr = new StringBuilder();

            // The resource strings and the timestamp form the format string. Placeholder 0
            // receives a newline and placeholder 1 the exception's ToString, so a null exception
            // throws here.
            TempExceptionStr.AppendFormat(Resource2.String_Enviroment_ExceptionInfo + DateTime.Now.ToString() + Resource2.String_Enviroment_ExceptionInfoEx, System.Environment.NewLine, exception.ToString());

            string TempStr = string.Empty;
            if (File.Exists(m_LogName))
            {
                TempStr = File.ReadAllText(m_LogName);
                TempStr = TempStr.Trim();
            }

            // FileMode.Create truncates the file, so the earlier read is what keeps old entries.
            // For example, a log holding "A" and a trailing newline is written back as a newline,
            // "A", a newline and the new record. The folder must already exist.
            using (FileStream ostrm = File.Open(m_LogName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (StreamWriter writer = new StreamWriter(ostrm))
                {
                    writer.Write(System.Environment.NewLine + TempStr + System.Environment.NewLine + TempExceptionStr.ToString());
                }
            }
        }
    }
}
