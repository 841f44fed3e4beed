/*
 * Carries the folio, data field values, full process name and version used to start a workflow
 * process instance. Update copies the folio and the matching field values onto a client
 * ProcessInstance created by the server.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Client
{
    public class ProcessInstance
    {
        public DataField[] DataFields
        {
            get;
            set;
        }

        public string Folio
        {
            get;
            set;
        }

        public string ProcessFullName
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null instance. Folio is always overwritten, including
        /// with null.
        /// </summary>
        public void Update(SourceCode.Workflow.Client.ProcessInstance processInstance)
        {
            if (processInstance == null)
            {
                throw new ArgumentNullException(nameof(processInstance));
            }
            processInstance.Folio = this.Folio;

            // When DataFields is null or empty, the null-conditional comparison is false and only
            // Folio is applied.
            if (this.DataFields?.Length > 0)
            {
                foreach (SourceCode.Workflow.Client.DataField clientDataField in processInstance.DataFields)
                {
                    // Fields are matched by exact, case-sensitive name and the first match wins.
                    // Instance fields with no match keep their current values.
                    DataField field = this.DataFields.FirstOrDefault(i => i.Name == clientDataField.Name);
                    if (field != null)
                    {
                        if (clientDataField.ValueType == SourceCode.Workflow.Client.DataType.Image)
                        {
                            // An image field is overwritten only by a non-empty value, so an empty
                            // value keeps the existing image. Other field types are overwritten
                            // even with null or an empty string.
                            if (!string.IsNullOrEmpty(field.Value))
                            {
                                clientDataField.Value = field.Value;
                            }
                        }
                        else
                        {
                            clientDataField.Value = field.Value;
                        }
                    }
                }
                // XML fields are matched by name against the same DataFields list and overwritten
                // unconditionally when a match is found.
                foreach (SourceCode.Workflow.Client.XmlField clientXmlField in processInstance.XmlFields)
                {
                    DataField field = this.DataFields.FirstOrDefault(i => i.Name == clientXmlField.Name);
                    if (field != null)
                    {
                        clientXmlField.Value = field.Value;
                    }
                }
            }
        }
    }
}
