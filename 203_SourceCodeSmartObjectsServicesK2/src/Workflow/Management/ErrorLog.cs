/*
 * Copies workflow API error log entries into this service's ErrorLog shape, property by property.
 * It also exposes a mapping from those property names to the column expressions behind them. The
 * two GetEnumerable overloads accept either a plain sequence or the API's ErrorLogs collection,
 * and both convert lazily and in order.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System;
    using System.Collections.Generic;

    public class ErrorLog
    {
        #region Properties
        public int ID { get; set; }
        public string Description { get; set; }
        public DateTime ErrorDate { get; set; }
        public string ErrorItemName { get; set; }
        public string Folio { get; set; }
        public int ObjectID { get; set; }
        public string ProcessName { get; set; }
        public int ProcID { get; set; }
        public int ProcInstID { get; set; }
        public int ProcSetID { get; set; }
        public string StackTrace { get; set; }
        public DateTime StartDate { get; set; }
        public string TypeDescription { get; set; }
        public int TypeID { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Unlike the other converters here, the input is enumerated directly without EmptyIfNull,
        /// so it must not be null.
        /// </summary>
        internal static IEnumerable<ErrorLog> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.ErrorLog> logs)
        {
            foreach (SourceCode.Workflow.Management.ErrorLog item in logs)
            {
                yield return Convert(item);
            }
        }

        internal static IEnumerable<ErrorLog> GetEnumerable(SourceCode.Workflow.Management.ErrorLogs logs)
        {
            foreach (SourceCode.Workflow.Management.ErrorLog item in logs)
            {
                yield return Convert(item);
            }
        }

        /// <summary>
        /// A straight field copy. No value is parsed or defaulted, so ErrorDate and StartDate keep
        /// their API values.
        /// </summary>
        internal static ErrorLog Convert(SourceCode.Workflow.Management.ErrorLog log)
        {
            return new ErrorLog
            {
                ID = log.ID,

                ProcID = log.ProcID,
                ProcInstID = log.ProcInstID,
                ProcSetID = log.ProcSetID,
                ProcessName = log.ProcessName,

                Description = log.Description,
                ErrorItemName = log.ErrorItemName,
                Folio = log.Folio,
                ErrorDate = log.ErrorDate,
                StartDate = log.StartDate,
                ObjectID = log.ObjectID,

                TypeID = log.TypeID,
                TypeDescription = log.TypeDescription,

                StackTrace = log.StackTrace
            };
        }
        #endregion Methods

        #region Fields
        /// <summary>
        /// Keyed by nameof, so renaming a property keeps its key in step. The values are column
        /// expressions: some are qualified with a table name, such as "[ErrorLog].[ID]", and others
        /// are bare, such as "Folio". Keys are compared case-sensitively, so a lookup must use the
        /// exact property name, for example "ProcInstID" and not "procinstid".
        /// </summary>
        internal static readonly IDictionary<string, string> PropertyToColumnMappings = new Dictionary<string, string>()
        {
            { nameof(ErrorLog.ID), "[ErrorLog].[ID]" },
            { nameof(ErrorLog.Description), "[ErrorLog].[Descr]" },
            { nameof(ErrorLog.ErrorDate), "Date" },
            { nameof(ErrorLog.ErrorItemName), "ItemName" },
            { nameof(ErrorLog.Folio), "Folio" },
            { nameof(ErrorLog.ObjectID), "ObjectID" },
            { nameof(ErrorLog.ProcessName), "[ProcSet].[FullName]" },
            { nameof(ErrorLog.ProcID), "[ErrorLog].[ProcID]" },
            { nameof(ErrorLog.ProcInstID), "ProcInstID" },
            { nameof(ErrorLog.ProcSetID), "[ProcSet].[ID]" },
            { nameof(ErrorLog.StackTrace), "StackTrace" },
            { nameof(ErrorLog.StartDate), "StartDate" },
            { nameof(ErrorLog.TypeDescription), "[CodeContext].[Name]" },
            { nameof(ErrorLog.TypeID), "Context" }
        };
        #endregion Fields
    }
}
