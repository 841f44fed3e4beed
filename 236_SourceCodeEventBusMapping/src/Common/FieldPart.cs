/*
 * Pairs a runtime data string with a display name; both start as empty strings, so a part from the
 * parameterless constructor reads back "" rather than null.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EventBus.Mapping.Common
{
    [Serializable]
    public class FieldPart
    {
        private string _runtimeData = "";
        private string _displayName = "";

        public FieldPart() { }

        /// <summary>
        /// Sets only RuntimeData; DisplayName stays empty, and a null argument is stored as is.
        /// </summary>
        public FieldPart(String runtimeData)
        {
            _runtimeData = runtimeData;
        }

        public String RuntimeData
        {
            get { return _runtimeData; }
            set { _runtimeData = value; }
        }

        public String DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
    }
}
