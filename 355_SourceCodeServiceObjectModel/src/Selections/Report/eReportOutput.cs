/*
 * Describes report output as a list level, a line count and an untyped list of pages. Pages has no
 * initializer, so it is null until assigned.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Report
{
	/// <summary>
	/// Summary description for Output.
	/// </summary>
	[Serializable]
	public class eReportOutput
	{
		private int _Listlevel = 0;
		private int _NumberOfLines = 0;
		private ArrayList _Pages;

		public int Listlevel
		{
			get { return _Listlevel;}
			set { _Listlevel = value;}
		}

		public int NumberOfLines
		{
			get{ return _NumberOfLines;}
			set{ _NumberOfLines = value;}
		}
		public ArrayList Pages
		{
			get{ return _Pages;}
			set{ _Pages = value;}
		}
	}
}
