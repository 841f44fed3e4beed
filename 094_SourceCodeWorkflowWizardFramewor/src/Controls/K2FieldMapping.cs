/*
 * A text box for a single return mapping that accepts data fields, XML fields and workflow context
 * fields. Among context fields it lets only ProcessFolio through, and any other context field
 * clears the box instead.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2FieldMapping : K2TextBoxEx
    {
        #region Constructors

        public const string RETURN_SUFFIX = "_RETURN";
        public const string RETURN_TYPE_DATAFIELD = "DF";
        public const string RETURN_TYPE_XMLFIELD = "XF";
        public const string RETURN_TYPE_WORKFLOW = "WF";

        /// <summary>
        /// SingleField limits the box to one field, and the filter lists the three part types a
        /// drop may bring.
        /// </summary>
        public K2FieldMapping()
        {
            SingleField = true;
            FieldPartFilter = new Type[] {
                typeof(DataFieldPart),
                typeof(XmlFieldPart),
                typeof(WorkflowContextFieldPart)
            };
            OverrideInfoMessage = true;
            WaterMarkText = "Drop Single Return Mapping";
        }

        #endregion

        #region Methods

        protected override void OnFieldPartAdded(K2FieldPart part)
        {
            bool addPart = false;
            if (part.GetType() != typeof(WorkflowContextFieldPart))
            {
                addPart = true;
            }
            else
            {
                // The comparison ignores case, so "processfolio" is accepted as well.
                if (String.Compare(part.Text, "ProcessFolio", true) == 0)
                {
                    addPart = true;
                }
                else
                {
                    // Clearing empties the box, and since addPart stays false the rejected part is
                    // not passed on either.
                    this.Clear();
                }
            }

            // The base handler runs only when FieldParts already holds at least one part, so with
            // an empty collection an accepted part is still not handed on.
            if ((FieldParts.Count > 0) && addPart)
            {
                base.OnFieldPartAdded(part);
            }
        }

        #endregion
    }
}
