/*
 * Records a focus request for a panel. It takes PanelID from the action or, failing that, from the
 * controller matching the ViewID and this action's instance. It then prepends that ID to the
 * PanelFocus pre-render entry for the current form. Success is returned even when no panel is
 * recorded.
 */
using System;
using System.Linq;
using SourceCode.Forms.Runtime.Server.Execution.Results;
using Results = SourceCode.Forms.Runtime.Server.Execution.Results;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
    internal class Focus : BaseAction
    {
        internal override BaseResult Execute()
        {
            var panelID = Action.Properties["PanelID"];

            if (string.IsNullOrEmpty(panelID))
            {
                panelID = FindViewPanel(Action.Properties["ViewID"]);
            }

            if (!string.IsNullOrEmpty(panelID))
            {
                // An all-zero guid string counts as no panel, and nothing is recorded without a
                // form guid.
                if (panelID != Guid.Empty.ToString())
                {
                    var formGuid = ExecutionContext.FormGuid;
                    if (formGuid != Guid.Empty)
                    {
                        SetPanelFocus(panelID, formGuid);
                    }
                }
            }

            return new Results.Success();
        }

        private void SetPanelFocus(string panelID, Guid formGuid)
        {
            var key        = $"{Guid.Empty}_{formGuid}";
            var preRenders = ExecutionData.PreRenderProperties.EnsureCollectionItems(key);

            var panelName = "PanelFocus";

            if (preRenders.ContainsKey(panelName))
            {
                // The newest panel goes first, each followed by "|": focusing A and then B gives
                // "A|" and then "B|A|".
                preRenders[panelName] = $"{panelID}|{preRenders[panelName]}";
            }
            else
            {
                preRenders.Add(panelName, $"{panelID}|");
            }
        }

        private string FindViewPanel(string viewID)
        {
            var viewGuid = Guid.Empty;
            var panelID  = string.Empty;

            // viewID must parse to a non-empty guid; otherwise, or when no controller matches both
            // the view guid and the instance guid, an empty string is returned.
            if (!string.IsNullOrEmpty(viewID) && Guid.TryParse(viewID, out viewGuid) && viewGuid != Guid.Empty)
            {
                var control = ExecutionContext.Controllers.FirstOrDefault(c => Equals(c.Guid, viewGuid) && Equals(c.InstanceGuid, Action.InstanceGuid));
                if (control != null)
                {
                    panelID = control.Properties["PanelID"];
                }
            }

            return panelID;
        }
    }
}
