/*
 * Describes one report page: page number, line and column counts, both 0 at first, and untyped
 * header and body lists that stay null until a caller assigns them.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Report
{
	/// <summary>
	/// Summary description for Page.
	/// </summary>
	[Serializable]
	public class eReportPage
	{
		private int _PageNumber = 0;
		private int _NumberOfLines = 0;
		private int _NumberOfColumns = 0;
		private ArrayList _Header = null;
		private ArrayList _Body = null;
		
		public int PageNumber 
		{
			get{ return _PageNumber;}
			set{ _PageNumber = value;}
		}
		
		public int NumberOfLines
		{
			get{ return _NumberOfLines;}
			set{ _NumberOfLines = value;}
		}

		public int NumberOfColumns
		{
			get{ return _NumberOfColumns;}
			set{ _NumberOfColumns = value;}
		}
		public ArrayList Header
		{
			get{ return _Header;}
			set{ _Header = value;}
		}

		public ArrayList Body
		{
			get{ return _Body;}
			set{ _Body = value;}
		}

	}
}
