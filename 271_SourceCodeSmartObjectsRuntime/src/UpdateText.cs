/*
 * Pairs an original name with its replacement and an index: Text holds the original, NewName holds
 * the replacement, and ToString gives Index:Text:NewName, for example 5:Cust:Customer.
 */
using System;

namespace SourceCode.SmartObjects.Runtime
{
    class UpdateText : TextIndexedObject
    {
        public UpdateText(string orginalName, string newName, int index)
        {
            _newName = newName;
            Text = orginalName;
            Index = index;
        }

        #region Properties

        public string NewName { get { return _newName; } }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Index, Text, _newName);
        }

        #endregion

        #region Fields

        private string _newName;

        #endregion
    }
}
