using System;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// The UserWorkloadDetail object
    /// </summary>        
    public class UserWorkloadDetail
    {
        /// <summary>
        /// Gets the ActID property
        /// </summary>
        public int ActID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ProcInstID property
        /// </summary>
        public int ProcInstID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the UserName property
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the WorklistItem property
        /// </summary>
        public int WorklistItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Folio property
        /// </summary>
        public string Folio
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Status property
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the StartDate property
        /// </summary>
        public DateTime StartDate
        {
            // StartDate and FinishDate are not nullable, so a row with no finish date has to be
            // given some value.
            get;
            set;
        }

        /// <summary>
        /// Gets the FinishDate property
        /// </summary>
        public DateTime FinishDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the DateDiff property
        /// </summary>
        public decimal DateDiff
        {
            // DateDiff is stored as a decimal, so it can hold part of a unit.
            get;
            set;
        }

        /// <summary>
        /// UserWorkloadDetail constructor
        /// </summary>
        public UserWorkloadDetail()
        {
        }
    }
}
