/*
 * Mirrors the workflow management library's error profile as a plain class with settable
 * properties, and converts in both directions between the two. Convert from the library type
 * returns null for null input and otherwise copies every property. Convert to the library type
 * copies the same properties back, so a round trip keeps all values. GetEnumerable converts a
 * library sequence lazily, one item per step of the caller's enumeration.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System;
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;

    /// <summary>
    /// Each property here has a same-named property on the library type except Id, which pairs with
    /// ID. Both Convert methods list all twenty-six, so a property added here must be added to
    /// both, or it is dropped in the direction that leaves it out.
    /// </summary>
    public class ErrorProfile
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public int ProcessSetID { get; set; }
        public string ProcessSetName { get; set; }
        /// <summary>
        /// FromDate and ToDate are copied as they stand whether or not UseFromDate and UseToDate
        /// are set; the flags travel alongside them as separate values.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>
        /// The twenty Use flags are independent booleans, and nothing here checks any combination
        /// of them.
        /// </summary>
        public bool UseClientEventCodeErrors { get; set; }
        public bool UseDestinationRuleErrors { get; set; }
        public bool UseEscalationActionErrors { get; set; }
        public bool UseEscalationRuleErrors { get; set; }
        public bool UseEventEscalationAction { get; set; }
        public bool UseEventEscalationRule { get; set; }
        public bool UseFromDate { get; set; }
        public bool UseIPCErrors { get; set; }
        public bool UsePrecedingRuleErrors { get; set; }
        public bool UseProcessEscalationAction { get; set; }
        public bool UseProcessEscalationRule { get; set; }
        public bool UseProcessFinishRule { get; set; }
        public bool UseProcessLineRuleErrors { get; set; }
        public bool UseProcessStartRule { get; set; }
        public bool UseServerEventCodeErrors { get; set; }
        public bool UseStartRuleErrors { get; set; }
        public bool UseSucceedingRuleErrors { get; set; }
        public bool UseToDate { get; set; }
        public bool UseFinishRuleErrors { get; set; }
        public bool UseThresholdRuleErrors { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Null input yields null rather than an empty profile, so a null element in a sequence
        /// given to GetEnumerable comes out as a null element.
        /// </summary>
        internal static ErrorProfile Convert(STW.ErrorProfile errorProfile) =>
            errorProfile == null
            ? null
            : new ErrorProfile
            {
                FromDate = errorProfile.FromDate,
                Id = errorProfile.ID,
                Name = errorProfile.Name,
                ProcessSetID = errorProfile.ProcessSetID,
                ProcessSetName = errorProfile.ProcessSetName,
                ToDate = errorProfile.ToDate,
                UseClientEventCodeErrors = errorProfile.UseClientEventCodeErrors,
                UseDestinationRuleErrors = errorProfile.UseDestinationRuleErrors,
                UseEscalationActionErrors = errorProfile.UseEscalationActionErrors,
                UseEscalationRuleErrors = errorProfile.UseEscalationRuleErrors,
                UseEventEscalationAction = errorProfile.UseEventEscalationAction,
                UseEventEscalationRule = errorProfile.UseEventEscalationRule,
                UseFromDate = errorProfile.UseFromDate,
                UseIPCErrors = errorProfile.UseIPCErrors,
                UsePrecedingRuleErrors = errorProfile.UsePrecedingRuleErrors,
                UseProcessEscalationAction = errorProfile.UseProcessEscalationAction,
                UseProcessEscalationRule = errorProfile.UseProcessEscalationRule,
                UseProcessFinishRule = errorProfile.UseProcessFinishRule,
                UseProcessLineRuleErrors = errorProfile.UseProcessLineRuleErrors,
                UseProcessStartRule = errorProfile.UseProcessStartRule,
                UseServerEventCodeErrors = errorProfile.UseServerEventCodeErrors,
                UseStartRuleErrors = errorProfile.UseStartRuleErrors,
                UseSucceedingRuleErrors = errorProfile.UseSucceedingRuleErrors,
                UseToDate = errorProfile.UseToDate,
                UseFinishRuleErrors = errorProfile.UseFinishRuleErrors,
                UseThresholdRuleErrors = errorProfile.UseThresholdRuleErrors
            };

        /// <summary>
        /// This direction has no null branch: the argument is dereferenced at once, so callers must
        /// hand in a profile. A fresh library object is built on each call, so later edits to the
        /// result do not reach the source.
        /// </summary>
        internal static STW.ErrorProfile Convert(ErrorProfile errorProfile) =>
            new STW.ErrorProfile
            {
                FromDate = errorProfile.FromDate,
                ID = errorProfile.Id,
                Name = errorProfile.Name,
                ProcessSetID = errorProfile.ProcessSetID,
                ProcessSetName = errorProfile.ProcessSetName,
                ToDate = errorProfile.ToDate,
                UseClientEventCodeErrors = errorProfile.UseClientEventCodeErrors,
                UseDestinationRuleErrors = errorProfile.UseDestinationRuleErrors,
                UseEscalationActionErrors = errorProfile.UseEscalationActionErrors,
                UseEscalationRuleErrors = errorProfile.UseEscalationRuleErrors,
                UseEventEscalationAction = errorProfile.UseEventEscalationAction,
                UseEventEscalationRule = errorProfile.UseEventEscalationRule,
                UseFromDate = errorProfile.UseFromDate,
                UseIPCErrors = errorProfile.UseIPCErrors,
                UsePrecedingRuleErrors = errorProfile.UsePrecedingRuleErrors,
                UseProcessEscalationAction = errorProfile.UseProcessEscalationAction,
                UseProcessEscalationRule = errorProfile.UseProcessEscalationRule,
                UseProcessFinishRule = errorProfile.UseProcessFinishRule,
                UseProcessLineRuleErrors = errorProfile.UseProcessLineRuleErrors,
                UseProcessStartRule = errorProfile.UseProcessStartRule,
                UseServerEventCodeErrors = errorProfile.UseServerEventCodeErrors,
                UseStartRuleErrors = errorProfile.UseStartRuleErrors,
                UseSucceedingRuleErrors = errorProfile.UseSucceedingRuleErrors,
                UseToDate = errorProfile.UseToDate,
                UseFinishRuleErrors = errorProfile.UseFinishRuleErrors,
                UseThresholdRuleErrors = errorProfile.UseThresholdRuleErrors
            };

        /// <summary>
        /// Uses yield return, so nothing is converted until the result is enumerated, and
        /// enumerating it twice converts the source twice into distinct objects.
        /// </summary>
        internal static IEnumerable<ErrorProfile> GetEnumerable(IEnumerable<STW.ErrorProfile> values)
        {
            // The source goes through EmptyIfNull before the loop, and each element, including a
            // null one, goes through the null-aware Convert above.
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }

        #endregion
    }
}
