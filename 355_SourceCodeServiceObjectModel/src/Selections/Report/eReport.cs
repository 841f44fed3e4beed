/*
 * Holds a report's name and variant, both null by default. eReportCommand pairs a command string
 * with three integer positions.
 */
using System;

namespace SourceCode.ServiceObjectModel.Selections.Report
{
	/// <summary>
	/// Summary description for Report.
	/// </summary>
	[Serializable]
	public class eReport
	{
		private string _Name = null;
		private string _Variant = null;

		public string Name
		{
			get { return _Name;}
			set { _Name = value; }
		}

		public string Variant
		{
			get { return _Variant;}
			set { _Variant = value;}
		}

		public eReport()
		{
		}

		public eReport(string Name, string Variant)
		{
			this.Name = Name;
			this.Variant = Variant;
		}
	}

	/// <summary>
	/// Carries a command plus list level, line number and row number. The two-argument-free
	/// constructor leaves the command null and all three numbers at 0.
	/// </summary>
	[Serializable]
	public class eReportCommand
	{
		private string _command = null;
		private int _listlevel = 0;
		private int _linenumber = 0;
		private int _rownumber = 0;

		public string Command
		{
			get { return _command;}
			set { _command = value;}
		}
		public int Listlevel
		{
			get { return _listlevel;}
			set { _listlevel = value;}
		}
		public int Linenumber
		{
			get { return _linenumber;}
			set { _linenumber = value;}
		}
		public int Rownumber
		{
			get { return _rownumber;}
			set { _rownumber = value;}
		}

		public eReportCommand()
		{
		}

		/// <summary>
		/// Writes the private fields directly instead of going through the setters, so a property
		/// override or setter logic added later would not run here.
		/// </summary>
		public eReportCommand(string Command, int Listlevel, int Linenumber, int Rownumber)
		{
			_command = Command;
			_listlevel = Listlevel;
			_linenumber = Linenumber;
			_rownumber = Rownumber;
		}
	}
}
