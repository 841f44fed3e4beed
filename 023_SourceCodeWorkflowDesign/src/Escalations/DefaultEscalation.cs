/*
 * Escalation type with no behaviour of its own. Its load, save, contained-list and dispose
 * overrides each pass straight to the base Escalation, so persisted content, children and disposal
 * follow the base class exactly.
 */
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Escalations 
{
    public class DefaultEscalation : Escalation
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultEscalation"/> class.
		/// </summary>
        public DefaultEscalation()
        { }

        #region Load/Save
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }
        #endregion

        /// <summary>
        /// Returns the base enumeration unchanged, so no extra children are added here.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                return base.ContainedList;
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
		}
    }
}
