/*
 * Plain data holding two GUIDs, an action GUID, three flags and an event name. The only
 * constructor sets all of them at once, and every property stays writable afterwards.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class SubItem
    {
        #region Constructors
        /// <summary>
        /// The actionID argument is stored in ActionGUID; every other argument goes to the property
        /// with the matching name.
        /// </summary>
        public SubItem(Guid guid, Guid subID, Guid actionID, bool isForm, bool isReference, bool isInherited, string eventName)
        {
            Guid = guid;
            SubID = subID;
            ActionGUID = actionID;
            IsForm = isForm;
            IsReference = isReference;
            IsInherited = isInherited;
            EventName = eventName;
        }
        #endregion

        #region Public Properties
        public Guid Guid { get; set; }

        public Guid SubID { get; set; }

        public Guid ActionGUID { get; set; }

        public bool IsForm { get; set; }

        public bool IsReference { get; set; }

        public bool IsInherited { get; set; }

        public string EventName { get; set; }
        #endregion
    }
}
