/*
 * Holds one code item record as five plain get/set properties over private fields, with no checks.
 * ErrorLog gets an instance back from a remote GetCodeItem call and keeps it in its CodeItem
 * property.
 */
using System;

namespace SourceCode.Workflow.Management
{
	/// <summary>
	/// [Serializable] lets the runtime serializers copy all five fields, including the raw int
	/// CodeType, which nothing here maps to named values.
	/// </summary>
	[Serializable()]
	public class CodeItem
	{
		private string _codeName;
		private string _codeText;
		private int _codeType;
		private int _id;
		private int _procId;

        public int ProcID
        {
            get { return _procId; }
            set { _procId = value; }
        }
	
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	
        public int CodeType
        {
            get { return _codeType; }
            set { _codeType = value; }
        }
	
        public string CodeText
        {
            get { return _codeText; }
            set { _codeText = value; }
        }
	
        public string CodeName
        {
            get { return _codeName; }
            set { _codeName = value; }
        }
	
        public CodeItem()
        {
        }
    }
}
