/*
 * Pairs a line number, which starts at 0, with its text, which starts as null.
 */
using System;

namespace SourceCode.ServiceObjectModel.Selections.Report
{
	/// <summary>
	/// Summary description for LineInfo.
	/// </summary>
	[Serializable]
	public class eReportLineInfo
	{
		private int _LineNumber=0;
		private string _Text = null;

		public int LineNumber
		{
			get { return _LineNumber;}
			set { _LineNumber = value;}
		}

		public string Text
		{
			get{ return _Text;}
			set{ _Text = value;}
		}
	}
}
