/*
 * Copies workflow API event actions into this service's EventAction shape field by field,
 * producing one item per input item.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System.Collections.Generic;

    public class EventAction
    {
        public string Code { get; set; }
        public int EventID { get; set; }
        public string Name { get; set; }
        public int ProcID { get; set; }

        /// <summary>
        /// No field is parsed or transformed; Code is carried across as text.
        /// </summary>
        internal static EventAction Convert(SourceCode.Workflow.Management.EventAction value)
        {
            return new EventAction
            {
                Code = value.Code,
                EventID = value.EventID,
                Name = value.Name,
                ProcID = value.ProcID
            };
        }

        /// <summary>
        /// Converts lazily and in order through EmptyIfNull; nothing is filtered or defaulted.
        /// </summary>
        internal static IEnumerable<EventAction> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.EventAction> values)
        {
            foreach (SourceCode.Workflow.Management.EventAction item in values.EmptyIfNull())
            {
                yield return EventAction.Convert(item);
            }
        }
    }
}
