/*
 * Writes a mapped value into the server's execution data. A target first receives its mapping
 * target and the shared server data through Initialize, and Apply then stores the value. The
 * Control target records that value in ControlValues, keyed by the target's ID.
 */
using SourceCode.Forms.Runtime.Server.Model;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Execution.Targets
{
    internal abstract class BaseTarget
    {
        #region Public Properties

        internal TargetModel TargetModel { get; private set; }
        internal ServerData ExecutionData { get; private set; }

        #endregion Public Properties

        /// <summary>
        /// Must be called before Apply, which reads both properties set here.
        /// </summary>
        internal void Initialize(TargetModel targetModel, ServerData serverData)
        {
            TargetModel = targetModel;
            ExecutionData = serverData;
        }

        internal abstract void Apply(string value);
    }

    internal class Control : BaseTarget
    {
        #region Public Methods
        internal override void Apply(string value)
        {
            // Go through the form's controls to check what mappings have been assigned
            if (ExecutionData.ControlValues.ContainsKey(TargetModel.TargetID))
            {
                // Overwriting keeps one value per target ID, so a later mapping to the same
                // control replaces an earlier one.
                ExecutionData.ControlValues[TargetModel.TargetID] = value;
            }
            else
            {
                ExecutionData.ControlValues.Add(TargetModel.TargetID, value);
            }
        }

        #endregion Public Methods
    }
}
