/*
 * Holds the settings of an error profile: the process set it applies to, a date window, and a set
 * of boolean switches, one per kind of error source. Every value is a plain get/set property with
 * no validation and no interplay, so nothing stops ToDate from being earlier than FromDate.
 * FromDate and ToDate sit beside the UseFromDate and UseToDate flags because a DateTime cannot be
 * null. On a new instance, both dates are DateTime.MinValue, every switch is false, the strings
 * are null and the ids are 0.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable]
	public class ErrorProfile
	{
		/// <summary>
		/// FromDate and ToDate are set independently of UseFromDate and UseToDate; nothing in this
		/// class ties a date to its flag.
		/// </summary>
		private DateTime _fromDate;
		private int _id;
		private string _name;
		/// <summary>
		/// ProcessSetID and ProcessSetName are stored separately, and nothing here keeps them
		/// consistent with each other.
		/// </summary>
		private int _procSetID;
		private string _procSetName;
		private DateTime _toDate;
		/// <summary>
		/// Error-source switches: each is an independent flag that defaults to false, so a freshly
		/// built profile has every switch off.
		/// </summary>
		private bool _useClientEventCodeErrors;
		private bool _useDestinationRuleErrors;
		private bool _useEscalationRuleErrors;
		private bool _useEscalationActionErrors;
		private bool _useFromDate;
		private bool _useToDate;
		private bool _useIPCErrors;
		private bool _useProcessLineRuleErrors;
		private bool _usePrecedingRuleErrors;
		private bool _useServerEventCodeErrors;
		private bool _useStartRuleErrors;
		private bool _useSucceedingRuleErrors;
		/// <summary>
		/// These six process- and event-level switches each have their own field; none of them is
		/// derived from, or kept in step with, the *Errors switches around them.
		/// </summary>
		private bool _useProcessEscalationRule;
		private bool _useProcessEscalationAction;
		private bool _useProcessStartRule;
		private bool _useProcessFinishRule;
		private bool _useEventEscalationRule;
		private bool _useEventEscalationAction;
		/// <summary>
		/// FinishRuleErrors and ThresholdRuleErrors are separate from UseProcessFinishRule and the
		/// other process-level switches above; setting one changes no other.
		/// </summary>
		private bool _useFinishRuleErrors;
		private bool _useThresholdRuleErrors;

        public bool UseEventEscalationAction
        {
            get { return _useEventEscalationAction; }
            set { _useEventEscalationAction = value; }
        }
	

        public bool UseEventEscalationRule
        {
            get { return _useEventEscalationRule; }
            set { _useEventEscalationRule = value; }
        }

	

        public bool UseProcessFinishRule
        {
            get { return _useProcessFinishRule; }
            set { _useProcessFinishRule = value; }
        }
	

        public bool UseProcessStartRule
        {
            get { return _useProcessStartRule; }
            set { _useProcessStartRule = value; }
        }
	

        public bool UseProcessEscalationAction
        {
            get { return _useProcessEscalationAction; }
            set { _useProcessEscalationAction = value; }
        }
	

        public bool UseProcessEscalationRule
        {
            get { return _useProcessEscalationRule; }
            set { _useProcessEscalationRule = value; }
        }
	

        public bool UseSucceedingRuleErrors
        {
            get { return _useSucceedingRuleErrors; }
            set { _useSucceedingRuleErrors = value; }
        }

	

        public bool UseStartRuleErrors
        {
            get { return _useStartRuleErrors; }
            set { _useStartRuleErrors = value; }
        }
	
        public bool UseServerEventCodeErrors
        {
            get { return _useServerEventCodeErrors; }
            set { _useServerEventCodeErrors = value; }
        }	
        public bool UsePrecedingRuleErrors
        {
            get { return _usePrecedingRuleErrors; }
            set { _usePrecedingRuleErrors = value; }
        }
        public bool UseProcessLineRuleErrors
        {
            get { return _useProcessLineRuleErrors; }
            set { _useProcessLineRuleErrors = value; }
        }	

        /// <summary>
        /// UseIPCErrors is a flag only; the IPC detail objects themselves are fetched by ErrorLog,
        /// not here.
        /// </summary>
        public bool UseIPCErrors
        {
            get { return _useIPCErrors; }
            set { _useIPCErrors = value; }
        }

        public bool UseToDate
        {
            get { return _useToDate; }
            set { _useToDate = value; }
        }
	

        public bool UseFromDate
        {
            get { return _useFromDate; }
            set { _useFromDate = value; }
        }
	

        public bool UseEscalationActionErrors
        {
            get { return _useEscalationActionErrors; }
            set { _useEscalationActionErrors = value; }
        }
	

        public bool UseEscalationRuleErrors
        {
            get { return _useEscalationRuleErrors; }
            set { _useEscalationRuleErrors = value; }
        }


        public bool UseDestinationRuleErrors
        {
            get { return _useDestinationRuleErrors; }
            set { _useDestinationRuleErrors = value; }
        }
	

        public bool UseClientEventCodeErrors
        {
            get { return _useClientEventCodeErrors; }
            set { _useClientEventCodeErrors = value; }
        }

        /// <summary>
        /// ToDate is not checked against FromDate or UseToDate.
        /// </summary>
        public DateTime ToDate
        {
            get { return _toDate; }
            set { _toDate = value; }
        }
	

        public string ProcessSetName
        {
            get { return _procSetName; }
            set { _procSetName = value; }
        }
	

        /// <summary>
        /// Exposes _procSetID under the longer name ProcessSetID; ProcessSetName likewise exposes
        /// _procSetName.
        /// </summary>
        public int ProcessSetID
        {
            get { return _procSetID; }
            set { _procSetID = value; }
        }
	

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
	

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	
        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; }
        }

        public bool UseFinishRuleErrors
        {
            get { return _useFinishRuleErrors; }
            set { _useFinishRuleErrors = value; }
        }

	

        public bool UseThresholdRuleErrors
        {
            get { return _useThresholdRuleErrors; }
            set { _useThresholdRuleErrors = value; }
        }
	
	/// <summary>
	/// Leaves every field at its default, so callers must set the process set, any dates and the
	/// wanted switches through the properties.
	/// </summary>
	public ErrorProfile()
	{
		 
	}
	}
}
