/*
 * Holds one string key and its string value. Both default to empty strings, and the parameterless
 * constructor chains to the two-argument one with empty values, so neither is null unless a caller
 * assigns null.
 */
using System.Web.UI.WebControls;

using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Workflow.TaskList.Modal
{
    /// <summary>
    /// A key and value pair
    /// </summary>
    public class ModalProperty
    {
        public ModalProperty() : this("", "")
        {
        }

        private string _key = string.Empty;
        private string _value = string.Empty;

        public ModalProperty(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
