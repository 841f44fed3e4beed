using System;
using System.Data;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// Carries the result table, success flag and messages from one call, plus the paging and bulk
    /// input options for it.
    /// </summary>
    public sealed class ServicePackage : MarshalByRefObject
    {
		public ServicePackage()
		{
			IsSuccessful = true;
			ServiceMessages = new ServiceMessages();
			ResultTable = null;
			AllowFallbackToSelf = true;
		}
		#region Properties

		private DataTable _resultTbl;
		public DataTable ResultTable
		{
			get { return _resultTbl; }
			set { _resultTbl = value; }
		}

		private bool _isSuccessful;
		public bool IsSuccessful
		{
			get { return _isSuccessful; }
			set { _isSuccessful = value; }
		}

		private ServiceMessages _messages;
		public ServiceMessages ServiceMessages
		{
			get { return _messages; }
			set { _messages = value; }
		}

		public Boolean AllowFallbackToSelf { get; set; }

		private DataTable _bulkInputTable;

		/// <summary>
		/// To specify whether an input table has been set for this operation.
		/// </summary>
		private bool _hasBulkInputTable;

		public DataTable BulkInputTable
		{
			get
			{
				return _bulkInputTable;
			}
			set
			{
				_bulkInputTable = value;

				// The flag is only ever raised: setting null or an empty table later does not
				// reset it.
				if (_bulkInputTable != null && _bulkInputTable.Rows.Count > 0)
				{
					_hasBulkInputTable = true;
				}
			}
		}

		public bool HasBulkInputTable
		{
			get
			{
				return _hasBulkInputTable;
			}
		}

		public int PageNumber { get; set; }
		public int PageSize { get; set; }
		public int StartRecord { get; set; }
		public int MaxRecords { get; set; }
		public Dictionary<string,string> OrderBy { get; set; }
		public bool IncludeTotalRecordCount { get; set; }
		#endregion
		#region Methods

		/// <summary>
		/// 	<para>When the services framework gets hold of a service package, it will always get hold of the ResultTable it self. This method is then used to return the datatable. Its a read-only property.</para>
		///		<para>Please Note: This method has been deprecated. Please use the property ResultTable instead.</para>
		/// </summary>
		public DataTable GetResultTable()
		{
			return _resultTbl;
		}

		/// <summary>
		/// 	<para>If this method is called with a DataTable object, it will define an input table for the called method. It will also set HasBulkInputTable to true.</para>
		///		<para>Please Note: This method has been deprecated. Please use the property BulkInputTable instead to set/get the bulk input table.</para>
		/// </summary>
		public void SetBulkInputTable(DataTable value)
		{
			BulkInputTable = value;
		}

		/// <summary>
		///		<para>If you for instance have used an input table, especially a big input table, and don't have any more use for this table, you can call this method to clear the resources used by that input table.</para>
		/// </summary>
		public void ClearInputTable()
		{
			// Clears the rows and disposes the table, but the property still refers to it and
			// HasBulkInputTable stays true.
			if (BulkInputTable != null)
			{
				BulkInputTable.Clear();
				using (BulkInputTable)
				{
				}
			}
		}
		#endregion
    }
}
