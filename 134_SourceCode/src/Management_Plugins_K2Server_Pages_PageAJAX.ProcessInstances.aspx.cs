/*
 * Handles the AJAX actions of a workflow management page: it creates, starts, stops and deletes
 * process instances, lists them in grids, and lists or sets process versions. Each action reads
 * its inputs from Request.Form and writes an HTML fragment to the response, usually by re-running
 * the grid query through TopQueryBuilder.SetQueryGrid and GetFilterList. Creating or starting a
 * new instance opens a workflow client connection, under Windows impersonation unless the
 * authenticationMode setting is forms, and finally blocks close it and undo the impersonation. The
 * DataTable builders fix a column order that the ItemDataBound handlers read back by cell
 * position, and both handlers number each row's elements from the shared _gridCounter field. The
 * _folio field keeps a date-generated folio so that PopulateProcInstances can filter on the same
 * text.
 */
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.SmartObjects.Management;
using ProcessInstance = SourceCode.Workflow.Management.ProcessInstance;
using System.Security.Principal;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
	#region Process Instances

	/// <summary>
	/// Creates an instance of the process named by processFolder and processName, sets its folio
	/// and its data and XML fields from the form, starts it, and then writes the refreshed paged
	/// grid to the response.
	/// </summary>
	private void CreateProcessInstance()
	{
		// Stays null in forms mode, so the finally block undoes an impersonation only when one was
		// made.
		WindowsImpersonationContext ctx = null;
		Connection wfclient = new Connection();
		try
		{
			int hostport = API.GetWorkflowServerPort();
			string folio = Request.Form["Folio"];
			// The authenticationMode app setting must be present, because ToLower is called on it
			// directly; any value other than "forms" takes the impersonation path.
			if (ConfigurationManager.AppSettings["authenticationMode"].ToLower() != "forms")
			{
				try
				{
					ctx = Impersonate();
					wfclient.Open(hostServerName + ":" + hostport);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
			else
			{
				// In forms mode the connection comes from GetClientConnection, which replaces the
				// Connection created above.
				wfclient = GetClientConnection(hostServerName, hostport);
			}

			// Create a process instance
			SourceCode.Workflow.Client.ProcessInstance procinst = wfclient.CreateProcessInstance(processFolder + "\\" + processName);
			// The folio "usedate", in any letter case, is replaced by the current short date and
			// time, for example "3/4/2024 10:15 AM" in a US culture.
			if (string.Equals(folio, "usedate", StringComparison.InvariantCultureIgnoreCase))
			{
				folio = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
				// Kept in the field so PopulateProcInstances can filter on the same generated text
				// when the form's Folio is still "usedate".
				_folio = folio;
			}
			// Modify process instance's folio name
			procinst.Folio = folio;

			// Set process instance's data fields
			object[] dataframe = Request.Form["DataFields"].Split("☻".ToCharArray());
			object[] xmlfieldsValues = Request.Form["XMLFields"].Split("☻".ToCharArray());
			// Fields arrive as name☺value entries, each ending in ☻. For example
			// "Amount☺5☻Name☺Bob☻" splits into three parts, the last one empty, so the loop stops
			// one element before the end and sets two fields.
			for (int i = 0; i < dataframe.Length - 1; i++)
			{
				object[] pairs = dataframe[i].ToString().Split("☺".ToCharArray());
				string fieldname = pairs[0].ToString();
				object fieldvalue = pairs[1];
				try
				{
					// A field that cannot be set is logged and skipped, so the other fields are
					// still set and the instance still starts.
					procinst.DataFields[fieldname].Value = fieldvalue;
				}
				catch (Exception ex)
				{
					Logging.WriteToLog(Logging.CategoryType.Application, "Error loading DataFields: " + ex.Message, Logging.LogType.Error);

				}
			}

			// XML fields use the same separators and the same trailing entry, but they have no try
			// block, so a bad field name here aborts the whole creation.
			for (int i = 0; i < xmlfieldsValues.Length - 1; i++)
			{
				string[] pairs = xmlfieldsValues[i].ToString().Split("☺".ToCharArray());
				string fieldname = pairs[0];
				string fieldvalue = pairs[1];
				procinst.XmlFields[fieldname].Value = fieldvalue;
			}

			// Process instance's startup options
			bool startsync = bool.Parse(Request.Form["Sync"]);

			// Start the process instance
			wfclient.StartProcessInstance(procinst, startsync);

			// Build output page with newly generated process instance grid
			Response.Write(SetPagedListView());
		}
		catch (Exception ex)
		{
			// When the failure message contains the resource text ex_AdminCompare, it is replaced
			// by the ex_AdminRights message, formatted with the name of the current Windows
			// identity, which is the impersonated account on that path.
			if (ex.Message.Contains(Resources.Management.ex_AdminCompare))
			{
				throw new Exception(string.Format(Resources.Management.ex_AdminRights, WindowsIdentity.GetCurrent().Name));
			}
			else
			{
				throw ex;
			}
		}
		finally
		{
			// The connection is closed and the impersonation undone on every path, including
			// failures while opening the connection or starting the run.
			try
			{
				// The nested finally makes sure the impersonation is undone even when Close itself
				// throws.
				wfclient.Close();
			}
			finally
			{
				if (ctx != null)
				{
					ctx.Undo();
				}
			}
		}
	}

	/// <summary>
	/// Stops every process instance whose ID is listed in the form, then writes the refreshed
	/// instance grid. Nothing happens when API is null.
	/// </summary>
	private void StopProcessInstance()
	{
		if (API != null)
		{
			string[] listProcInstID = Request.Form["ProcInstID"].Split(";".ToCharArray());
			// IDs must each end in ';'. For example "12;34;" splits into "12", "34" and "", and
			// the loop covers the first two. An entry that is not a number makes Convert.ToInt32
			// throw and ends the loop.
			for (int i = 0; i < listProcInstID.Length - 1; i++)
			{
				int procInstId = Convert.ToInt32(listProcInstID[i]);
				bool success = API.StopProcessInstances(procInstId);
			}
			// Either value of FindAll leads to the same refresh through GetProcessInstances(true).
			if (Request.Form["FindAll"] == "true")
			{
				GetProcessInstances(true);
			}
			else
			{
				GetProcessInstances(true);
			}
		}
	}

	/// <summary>
	/// Deletes every process instance listed in ProcInstID, using the same "id;" format as
	/// StopProcessInstance, then writes the refreshed grid.
	/// </summary>
	private void DeleteProcessInstance()
	{
		if (API != null)
		{
			string[] listProcInstID = Request.Form["ProcInstID"].Split(";".ToCharArray());
			for (int i = 0; i < listProcInstID.Length - 1; i++)
			{
				int procInstId = Convert.ToInt32(listProcInstID[i]);
				bool success = false;
				// An ID of 0 is skipped without a call to the API.
				if (procInstId != 0)
				{
					// DeleteLogEntries is parsed for each ID, so it must be "true" or "false" in
					// any letter case whenever at least one nonzero ID is listed.
					success = API.DeleteProcessInstances(procInstId, Boolean.Parse(Request.Form["DeleteLogEntries"]));
				}
			}
			if (Request.Form["FindAll"] == "true")
			{
				GetProcessInstances(true);
			}
			else
			{
				GetProcessInstances(true);
			}
		}
	}

	/// <summary>
	/// With no ProcInstID in the form, it starts a new instance of the current process with a
	/// date-and-time folio and writes nothing. Otherwise it passes each listed ID to
	/// API.StartProcessInstances and writes the refreshed grid.
	/// </summary>
	private void StartProcessInstance()
	{
		try
		{
			// A missing or empty ProcInstID selects the new-instance path, which connects the same
			// way as CreateProcessInstance.
			if (string.IsNullOrEmpty(Request.Form["ProcInstID"]))
			{
				Connection wfclient = new Connection();
				int hostport = API.GetWorkflowServerPort();
				WindowsImpersonationContext ctx = null;
				try
				{
				if (ConfigurationManager.AppSettings["authenticationMode"].ToLower() != "forms")
				{
					try
					{
						ctx = Impersonate();
						wfclient.Open(hostServerName + ":" + hostport);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				else
				{
					wfclient = GetClientConnection(hostServerName, hostport);
				}
				// Create a process instance
				SourceCode.Workflow.Client.ProcessInstance procinst = wfclient.CreateProcessInstance(processFolder + "\\" + processName);

				// Modify process instance's folio name
				procinst.Folio = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

				// Process instance's startup options
				bool startsync = bool.Parse(Request.Form["Sync"]);

				// Start the process instance
				wfclient.StartProcessInstance(procinst, startsync);
				}
				finally
				{
				// The connection is closed and the impersonation undone on every path, including
				// failures while opening the connection or starting the run.
				try
				{
					wfclient.Close();
				}
				finally
				{
				if (ctx != null)
				{
					ctx.Undo();
				}
				}
				}
			}
			else
			{
				if (API != null)
				{
					string[] listProcInstID = Request.Form["ProcInstID"].Split(";".ToCharArray());
					// Same "id;" list format as in StopProcessInstance: the last split element,
					// which is expected to be empty, is never parsed.
					for (int i = 0; i < listProcInstID.Length - 1; i++)
					{
						int procInstId = Convert.ToInt32(listProcInstID[i]);
						bool success = API.StartProcessInstances(procInstId);
					}
					if (Request.Form["FindAll"] == "true")
					{
						GetProcessInstances(true);
					}
					else
					{
						GetProcessInstances(true);
					}
				}
			}
		}
		catch (Exception ex)
		{
			throw ex;
		}
	}

	/// <summary>
	/// Writes either the filtered instance list built from the grid query, or an empty string when
	/// populateData is false. The result count returned by GetFilterList is not used here.
	/// </summary>
	private void GetProcessInstances(bool populateData)
	{
		if (populateData.Equals(true))
		{
			CriteriaFilter filter = TopQueryBuilder.SetQueryGrid();
			int resultCount = 0;
			Response.Write(GetFilterList(filter, out resultCount));
		}
		else
		{
			// Empty string output in order to hide the div generated from the paged view
			Response.Write("");
		}
	}

	/// <summary>
	/// Fills dtProcInstances with the instances of the process set named by the form's ProcSetId.
	/// The rows follow the column layout of GenerateProcInstanceDataTable, and the delete flag
	/// drops the Folio and Originator filters.
	/// </summary>
	private void PopulateProcInstances(ref DataTable dtProcInstances, bool delete)
	{
		string folio = string.Empty;
		string originator = string.Empty;
		// A FindFolio value takes priority: the Folio field below is read only when FindFolio is
		// absent, and FindFolio is used even when delete is true.
		if (Request.Form["FindFolio"] != null)
		{
			folio = Request.Form["FindFolio"];
		}
		if (!delete)
		{
			// After a create request the Folio field is used as the filter; "usedate" maps back to
			// the folio stored in _folio during creation.
			if (!string.IsNullOrEmpty(Request.Form["Folio"]) && Request.Form["FindFolio"] == null)
			{
				if (string.Equals(Request.Form["Folio"], "usedate", StringComparison.InvariantCultureIgnoreCase))
				{
					folio = _folio;
				}
				else
				{
					// Wildcards typed with '*' are turned into '%', so "Order*" is sent as
					// "Order%".
					folio = Request.Form["Folio"].Replace("*", "%");
				}
			}
			if (!string.IsNullOrEmpty(Request.Form["Originator"])) originator = Request.Form["Originator"].Replace("*", "%");
		}

		// building filtering query
		ProcessInstances instances;
		// Any filter that is empty is passed as an empty string, so the branches differ only in
		// which of folio and originator are supplied.
		if (string.IsNullOrEmpty(folio) && string.IsNullOrEmpty(originator))
		{
			instances = API.GetProcessInstancesProcSet(int.Parse(Request.Form["ProcSetId"]), "", "", null, null);
		}
		else if (!string.IsNullOrEmpty(folio) && string.IsNullOrEmpty(originator))
		{
			instances = API.GetProcessInstancesProcSet(int.Parse(Request.Form["ProcSetId"]), folio, "", null, null);
		}
		else if (string.IsNullOrEmpty(folio) && !string.IsNullOrEmpty(originator))
		{
			instances = API.GetProcessInstancesProcSet(int.Parse(Request.Form["ProcSetId"]), "", originator, null, null);
		}
		else if (!string.IsNullOrEmpty(folio) && !string.IsNullOrEmpty(originator))
		{
			instances = API.GetProcessInstancesProcSet(int.Parse(Request.Form["ProcSetId"]), folio, originator, null, null);
		}
		else
		{
			instances = API.GetProcessInstancesProcSet(int.Parse(Request.Form["ProcSetId"]), "", "", null, null);
		}

		foreach (ProcessInstance procinst in instances)
		{
			DataRow dr = dtProcInstances.NewRow();
			dr["Selected"] = false;
			dr["ProcInstID"] = procinst.ID;
			dr["Folio"] = procinst.Folio;
			dr["StartDate"] = procinst.StartDate;
			dr["Status"] = procinst.Status;
			dr["Originator"] = procinst.Originator;
			bool isWebExport = false;
			// The API is asked for each row's process, and the row is marked as a web export when
			// its version label matches lblWebExportLabel, ignoring case.
			string label = API.GetProcess(procinst.ProcID).VersionLabel.ToString();
			if (string.Equals(label, Resources.Management.lblWebExportLabel, StringComparison.InvariantCultureIgnoreCase))
			{
				isWebExport = true;
			}
			dr["IsWebExport"] = isWebExport.ToString();
			// The status is parsed into the client Status enum, and only instances in error get
			// their error message, which later becomes the status cell's tooltip.
			if ((SourceCode.Workflow.Client.ProcessInstance.Status)Enum.Parse(typeof(SourceCode.Workflow.Client.ProcessInstance.Status), procinst.Status) == SourceCode.Workflow.Client.ProcessInstance.Status.Error)
			{
				string message = API.GetError(procinst.ProcID, procinst.ID);
				dr["Error"] = message;
			}
			dr["ExecutingProcID"] = procinst.ExecutingProcID;
			dtProcInstances.Rows.Add(dr);
		}
	}

	/// <summary>
	/// Fills dt with instances from every process set, filtered by folio, originator and process
	/// full name, each with '*' turned into '%'. Absent form fields become empty strings. The rows
	/// follow the column layout of GenerateProcInstanceAllDataTable.
	/// </summary>
	private void PopulateProcInstancesAll(ref DataTable dt)
	{
		string folio = string.Empty, originator = string.Empty, pFullName = string.Empty;

		if (Request.Form["Folio"] != null) folio = Request.Form["Folio"];
		if (Request.Form["Originator"] != null) originator = Request.Form["Originator"];
		if (Request.Form["ProcFullName"] != null) pFullName = Request.Form["ProcFullName"];

		if (!string.IsNullOrEmpty(folio))
		{
			folio = folio.Replace("*", "%");
		}
		if (!string.IsNullOrEmpty(originator))
		{
			originator = originator.Replace("*", "%");
		}
		if (!string.IsNullOrEmpty(pFullName))
		{
			pFullName = pFullName.Replace("*", "%");
		}

		ProcessInstances instances = null;

		// All three filters are always passed together, and empty strings are passed for any that
		// were not supplied.
		instances = API.GetProcessInstancesAll(pFullName, folio, originator);


		foreach (ProcessInstance procinst in instances)
		{
			DataRow dr = dt.NewRow();
			dr["Selected"] = false;
			dr["ProcFullName"] = procinst.ProcSetFullName;
			dr["ProcInstID"] = procinst.ID;
			dr["Folio"] = procinst.Folio;
			dr["StartDate"] = procinst.StartDate;
			dr["Status"] = procinst.Status;
			dr["Originator"] = procinst.Originator;
			dr["ProcSetID"] = procinst.ProcSetID;
			dr["ProcID"] = procinst.ProcID;

			bool isWebExport = false;
			string label = API.GetProcess(procinst.ProcID).VersionLabel.ToString();
			if (string.Equals(label, Resources.Management.lblWebExportLabel, StringComparison.InvariantCultureIgnoreCase))
			{
				isWebExport = true;
			}
			dr["IsWebExport"] = isWebExport.ToString();

			if ((SourceCode.Workflow.Client.ProcessInstance.Status)Enum.Parse(typeof(SourceCode.Workflow.Client.ProcessInstance.Status), procinst.Status) == SourceCode.Workflow.Client.ProcessInstance.Status.Error)
			{
				string message = API.GetError(procinst.ProcID, procinst.ID);
				dr["Error"] = message;
			}
			dr["ExecutingProcID"] = procinst.ExecutingProcID;
			dt.Rows.Add(dr);
		}
	}

	/// <summary>
	/// The column order is fixed because procInstanceAllDataGrid_ItemDataBound reads cells by
	/// position: 0 Selected, 1 ProcInstID, 2 ProcFullName, and so on up to 10 Error and 11
	/// ExecutingProcID.
	/// </summary>
	private DataTable GenerateProcInstanceAllDataTable()
	{
		DataTable dataTable = new DataTable();

		dataTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
		dataTable.Columns.Add("ProcInstID");
		dataTable.Columns.Add("ProcFullName");
		dataTable.Columns.Add("Folio");
		dataTable.Columns.Add("StartDate");
		dataTable.Columns.Add("Status");
		dataTable.Columns.Add("Originator");
		dataTable.Columns.Add("ProcSetID");
		dataTable.Columns.Add("ProcID");
		dataTable.Columns.Add("IsWebExport");
		dataTable.Columns.Add("Error");
		dataTable.Columns.Add("ExecutingProcID");

		return dataTable;
	}

	/// <summary>
	/// The positions used by procInstanceDataGrid_ItemDataBound follow this order. Error is at 6
	/// and IsWebExport at 7, which is the reverse of their order in the all-instances table.
	/// </summary>
	private DataTable GenerateProcInstanceDataTable()
	{
		DataTable dataTable = new DataTable();

		dataTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
		dataTable.Columns.Add("ProcInstID");
		dataTable.Columns.Add("Folio");
		dataTable.Columns.Add("StartDate");
		dataTable.Columns.Add("Status");
		dataTable.Columns.Add("Originator");
		dataTable.Columns.Add("Error");
		dataTable.Columns.Add("IsWebExport");
		dataTable.Columns.Add("ExecutingProcID");

		return dataTable;
	}

	/// <summary>
	/// Formats each row of the single-process instance grid. The header row gets label texts and
	/// widths, and each data row wraps its cell values in elements whose ids end in the same
	/// _gridCounter number, so the checkbox, ID, folio, status and hidden values of one row can be
	/// matched to each other.
	/// </summary>
	private void procInstanceDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{

		int numberOfCells = e.Item.Cells.Count;
		DataGridItem item = e.Item;

		if (e.Item.ItemType == ListItemType.Header)
		{
			// The checkbox and ID headers are blank, and the ID column is given a width of 0%.
			item.Cells[0].Text = "";
			item.Cells[0].Font.Bold = false;
			item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			item.Cells[0].Width = Unit.Pixel(10);

			item.Cells[1].Text = "";
			item.Cells[1].Font.Bold = false;
			item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[1].Width = Unit.Percentage(0);

			item.Cells[2].Text = Resources.Management.hdrFolio;
			item.Cells[2].Font.Bold = false;
			item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[3].Text = Resources.Management.hdrStartDate;
			item.Cells[3].Font.Bold = false;
			item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[4].Text = Resources.Management.hdrStatus;
			item.Cells[4].Font.Bold = false;
			item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[4].Width = Unit.Pixel(75);

			item.Cells[5].Text = Resources.Management.hdrOriginator;
			item.Cells[5].Font.Bold = false;
			item.Cells[5].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[6].Text = "";
			item.Cells[6].Font.Bold = false;
			item.Cells[6].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[7].Text = "";
			item.Cells[7].Font.Bold = false;
			item.Cells[7].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[8].Text = "";
			// The header of the ExecutingProcID column is hidden so that it lines up with the data
			// cells of that column.
			item.Cells[8].Visible = false;
			item.Cells[8].Font.Bold = false;
		}
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
		{

			// Cell 0 -- Selection boxes
			HtmlInputCheckBox chkBox = new HtmlInputCheckBox();
			// For example the third data row gets ids chkSelected_2, procinstid_2, folioType_2,
			// status_2, webExport_2 and executingProcId_2.
			chkBox.Attributes.Add("id", "chkSelected_" + _gridCounter);
			chkBox.Attributes.Add("onclick", "javascript:EnableProcInstButtons();");

			item.Cells[0].Controls.Add(chkBox);
			item.Cells[0].Width = Unit.Pixel(10);
			item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			// The cell text still holds the bound Selected value ("False" for every row the
			// populate methods add), so it must parse as a Boolean.
			chkBox.Checked = Boolean.Parse(item.Cells[0].Text);

			// Cell 1 - Process Instance ID
			HtmlGenericControl procinstid = new HtmlGenericControl();
			procinstid.TagName = "div";
			procinstid.Attributes.Add("id", "procinstid_" + _gridCounter);
			procinstid.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[1].Controls.Add(procinstid);
			procinstid.InnerText = item.Cells[1].Text;

			// Cell 2 - Folio
			HtmlGenericControl folio = new HtmlGenericControl();
			folio.TagName = "div";
			folio.Attributes.Add("id", "folioType_" + _gridCounter);

			item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[2].Controls.Add(folio);
			// The grid renders an empty value as "&nbsp;", so that text is treated as an empty
			// folio.
			folio.InnerText = (item.Cells[2].Text != "&nbsp;") ? item.Cells[2].Text : "";

			// Cell 3 - Start Date
			item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

			// Cell 4 - Status
			HtmlGenericControl status = new HtmlGenericControl();
			status.TagName = "div";
			status.Attributes.Add("id", "status_" + _gridCounter);

			// Numeric status codes 0 to 5 are replaced by localized labels; any other number keeps
			// its raw text. The cell text must be a whole number or int.Parse throws.
			switch (int.Parse(item.Cells[4].Text))
			{
				case 0:
					item.Cells[4].Text = Resources.Management.status_Error;
					item.Cells[4].ForeColor = Color.Red;
					// ItemArray index 6 is the Error column of GenerateProcInstanceDataTable, so
					// hovering an error status shows the stored error message.
					status.Attributes.Add("title", ((DataRowView)item.DataItem).Row.ItemArray[6].ToString());
					break;
				case 1:
					item.Cells[4].Text = Resources.Management.status_Running;
					break;
				case 2:
					item.Cells[4].Text = Resources.Management.status_Active;
					break;
				case 3:
					item.Cells[4].Text = Resources.Management.status_Complete;
					break;
				case 4:
					item.Cells[4].Text = Resources.Management.status_Stopped;
					break;
				case 5:
					item.Cells[4].Text = Resources.Management.status_Deleted;
					break;
			}


			item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[4].Controls.Add(status);
			status.InnerText = item.Cells[4].Text;

			// Cell 5 - Originator

			// Cell 6 - Error Hidden column
			item.Cells[6].Visible = false;

			// Cell 7 - Web Export
			HtmlGenericControl webexport = new HtmlGenericControl();
			webexport.TagName = "div";
			webexport.Attributes.Add("id", "webExport_" + _gridCounter);
			webexport.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[7].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[7].Controls.Add(webexport);
			webexport.InnerText = item.Cells[7].Text;

			// Cell 8 - Executing Proc ID
			HtmlGenericControl executingProcId = new HtmlGenericControl();
			executingProcId.TagName = "div";
			executingProcId.Attributes.Add("id", "executingProcId_" + _gridCounter);
			executingProcId.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[8].Controls.Add(executingProcId);
			executingProcId.InnerText = item.Cells[8].Text;

			// The counter is advanced only for data rows, so the numbering starts at the value the
			// field holds before binding, which is not reset here.
			_gridCounter++;
		}
	}

	/// <summary>
	/// Formats the all-instances grid in the same way as procInstanceDataGrid_ItemDataBound,
	/// shifted by the extra ProcFullName column. ProcSetID, ProcID and ExecutingProcID are carried
	/// in hidden elements.
	/// </summary>
	private void procInstanceAllDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int numberOfCells = e.Item.Cells.Count;
		DataGridItem item = e.Item;

		if (e.Item.ItemType == ListItemType.Header)
		{
			item.Cells[0].Text = "";
			item.Cells[0].Font.Bold = false;
			item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			item.Cells[0].Width = Unit.Pixel(15);

			item.Cells[1].Text = "";
			item.Cells[1].Font.Bold = false;
			item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[1].Width = Unit.Percentage(0);

			item.Cells[2].Text = Resources.Management.hdrProcFullName;
			item.Cells[2].Font.Bold = false;
			item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[3].Text = Resources.Management.hdrFolio;
			item.Cells[3].Font.Bold = false;
			item.Cells[3].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[4].Text = Resources.Management.hdrStartDate;
			item.Cells[4].Font.Bold = false;
			item.Cells[4].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[5].Text = Resources.Management.hdrStatus;
			item.Cells[5].Font.Bold = false;
			item.Cells[5].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[6].Text = Resources.Management.hdrOriginator;
			item.Cells[6].Font.Bold = false;
			item.Cells[6].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[7].Text = "";
			item.Cells[7].Visible = false;
			item.Cells[7].Font.Bold = false;

			item.Cells[8].Text = "";
			item.Cells[8].Visible = false;
			item.Cells[8].Font.Bold = false;

			item.Cells[9].Text = "";
			item.Cells[9].Font.Bold = false;
			item.Cells[9].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[10].Text = "";
			item.Cells[10].Font.Bold = false;
			item.Cells[10].HorizontalAlign = HorizontalAlign.Left;

			item.Cells[11].Text = "";
			item.Cells[11].Visible = false;
			item.Cells[11].Font.Bold = false;
		}
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
		{
			// Cell 0 -- Selection boxes
			HtmlInputCheckBox chkBox = new HtmlInputCheckBox();
			chkBox.Attributes.Add("id", "chkSelected_" + _gridCounter);
			chkBox.Attributes.Add("onclick", "javascript:EnableProcInstButtons();");

			item.Cells[0].Controls.Add(chkBox);
			item.Cells[0].Width = Unit.Pixel(10);
			item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			chkBox.Checked = Boolean.Parse(item.Cells[0].Text);

			// Cell 1 - Process Instance ID
			HtmlGenericControl procinstid = new HtmlGenericControl();
			procinstid.TagName = "div";
			procinstid.Attributes.Add("id", "procinstid_" + _gridCounter);
			procinstid.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[1].Controls.Add(procinstid);
			procinstid.InnerText = item.Cells[1].Text;

			// Cell 2 - Proc Full Name
			HtmlGenericControl fullName = new HtmlGenericControl();
			fullName.TagName = "div";
			fullName.Attributes.Add("id", "fullName_" + _gridCounter);

			item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[2].Controls.Add(fullName);
			fullName.InnerText = item.Cells[2].Text;

			// Cell 3 - Folio
			HtmlGenericControl folio = new HtmlGenericControl();
			folio.TagName = "div";
			folio.Attributes.Add("id", "folioType_" + _gridCounter);

			item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[3].Controls.Add(folio);
			folio.InnerText = (item.Cells[3].Text != "&nbsp;") ? item.Cells[3].Text : "";

			// Cell 4 - Start Date
			item.Cells[4].HorizontalAlign = HorizontalAlign.Left;

			// Cell 5 - Status
			HtmlGenericControl status = new HtmlGenericControl();
			status.TagName = "div";
			status.Attributes.Add("id", "status_" + _gridCounter);

			switch (int.Parse(item.Cells[5].Text))
			{
				case 0:
					item.Cells[5].Text = Resources.Management.status_Error;
					item.Cells[5].ForeColor = Color.Red;
					// Index 10 is the Error column of GenerateProcInstanceAllDataTable.
					status.Attributes.Add("title", ((DataRowView)item.DataItem).Row.ItemArray[10].ToString());
					break;
				case 1:
					item.Cells[5].Text = Resources.Management.status_Running;
					break;
				case 2:
					item.Cells[5].Text = Resources.Management.status_Active;
					break;
				case 3:
					item.Cells[5].Text = Resources.Management.status_Complete;
					break;
				case 4:
					item.Cells[5].Text = Resources.Management.status_Stopped;
					break;
				case 5:
					item.Cells[5].Text = Resources.Management.status_Deleted;
					break;
			}

			item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[5].Controls.Add(status);
			status.InnerText = item.Cells[5].Text;

			// Cell 6 - Originator

			// Cell 7 - ProcSet ID
			HtmlGenericControl procSetID = new HtmlGenericControl();
			procSetID.TagName = "div";
			procSetID.Attributes.Add("id", "procSetID_" + _gridCounter);
			procSetID.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[7].Controls.Add(procSetID);
			procSetID.InnerText = item.Cells[7].Text;

			// Cell 8 - Proc ID
			HtmlGenericControl procId = new HtmlGenericControl();
			procId.TagName = "div";
			procId.Attributes.Add("id", "procId_" + _gridCounter);
			procId.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[8].Controls.Add(procId);
			procId.InnerText = item.Cells[8].Text;

			// Cell 9 - Web Export
			HtmlGenericControl webexport = new HtmlGenericControl();
			webexport.TagName = "div";
			webexport.Attributes.Add("id", "webExport_" + _gridCounter);
			webexport.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[9].HorizontalAlign = HorizontalAlign.Left;
			item.Cells[9].Controls.Add(webexport);
			webexport.InnerText = item.Cells[9].Text;

			// Cell 10 - Error Hidden column
			item.Cells[10].Visible = false;

			// Cell 11 - Executing Proc ID
			HtmlGenericControl executingProcId = new HtmlGenericControl();
			executingProcId.TagName = "div";
			executingProcId.Attributes.Add("id", "executingProcId_" + _gridCounter);
			executingProcId.Style.Add(HtmlTextWriterStyle.Display, "none");

			item.Cells[11].Controls.Add(executingProcId);
			executingProcId.InnerText = item.Cells[11].Text;

			_gridCounter++;
		}
	}

	/// <summary>
	/// Looks up the instances matching folio and returns the ID of the last one in the list, or 0
	/// when none match. The bool parameter only separates this overload from the other one.
	/// </summary>
	private int GetProcSetId(bool Sevr, string folio)
	{
		int Result = 0;
		ProcessInstances instances = API.GetProcessInstances(folio);
		foreach (ProcessInstance p in instances)
		{
			// Each pass overwrites Result, so with several matches the last one wins.
			Result = p.ID;
		}
		return Result;
	}

	/// <summary>
	/// Returns the ProcSetID of the first process set whose full name equals procName, ignoring
	/// case, or 0 when none match.
	/// </summary>
	private int GetProcSetId(string procName, bool Sevr)
	{
		int Result = 0;
		ProcessSets sets = API.GetProcSets();
		foreach (ProcessSet s in sets)
		{
			if (string.Equals(s.FullName, procName, StringComparison.InvariantCultureIgnoreCase))
			{
				Result = s.ProcSetID;
				break;
			}
		}
		return Result;
	}

	/// <summary>
	/// Makes the process version numbered by the form's Version the default for the current process
	/// set, then writes the refreshed instance grid.
	/// </summary>
	private void SetProcessVersion()
	{
		int procVersion = int.Parse(Request.Form["Version"]);
		Processes processes = API.GetProcesses(int.Parse(procSetId));
		foreach (SourceCode.Workflow.Management.Process process in processes)
		{
			// If no version has that number, the default is left unchanged and the grid is still
			// written.
			if (process.VersionNumber == procVersion)
			{
				// processFolder is URL-decoded before the path is built, unlike the path used for
				// creating instances.
				API.SetDefaultProcess(HttpUtility.UrlDecode(processFolder) + "\\" + processName, process.ProcID);
				break;
			}
		}
		CriteriaFilter filter = TopQueryBuilder.SetQueryGrid();
		int resultCount = 0;
		string result = GetFilterList(filter, out resultCount);
		Response.Write(result);
	}

	#endregion Process Instances

	#region Versioning

	/// <summary>
	/// Lists every version of the current process set in a grid named "tbVersions", with rows built
	/// by AddVersionsToDataTable and formatted by versionsDataGrid_ItemDataBound.
	/// </summary>
	private void GetProcesses()
	{
		Processes processes = API.GetProcesses(int.Parse(procSetId));
		DataTable dataTable = GenerateVersionsDataTable();
		foreach (SourceCode.Workflow.Management.Process process in processes)
		{
			string exportPath = null;
			byte[] source = process.Source;
			if (source != null)
			{
				exportPath = process.ProcID.ToString();
			}
			// The process ID, as a string, is what goes into the Source column.
			AddVersionsToDataTable(ref dataTable, process.VersionNumber, process.VersionLabel, process.VersionDesc, process.VersionDate, process.ExportUser, process.DefaultVersion, process.ProcID.ToString());
		}
		string result = GenerateDataSet(dataTable, versionsDataGrid_ItemDataBound, "tbVersions", Unit.Percentage(100));
		Response.Write(result);
	}

	/// <summary>
	/// AddVersionsToDataTable writes these columns by index, so their order must not change: 0
	/// Selected through 7 Default.
	/// </summary>
	private DataTable GenerateVersionsDataTable()
	{
		DataTable dataTable = new DataTable();

		dataTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
		dataTable.Columns.Add("Version");
		dataTable.Columns.Add("VersionLabel");
		dataTable.Columns.Add("VersionDesc");
		dataTable.Columns.Add("VersionDate");
		dataTable.Columns.Add("Source");
		dataTable.Columns.Add("ExportUser");
		dataTable.Columns.Add("Default");

		return dataTable;
	}

	/// <summary>
	/// Adds one unselected version row. The indices 0 to 7 match the columns built by
	/// GenerateVersionsDataTable.
	/// </summary>
	private void AddVersionsToDataTable(ref DataTable dtVersions, int versionNumber, string versionLabel, string versionDesc, DateTime versionDate, string exportUser, bool defaultVersion, string source)
	{
		DataRow datarow = dtVersions.NewRow();
		datarow[0] = false;
		datarow[1] = versionNumber;
		datarow[2] = versionLabel;
		datarow[3] = versionDesc;
		datarow[4] = versionDate;
		datarow[5] = source;
		datarow[6] = exportUser;
		// The default version is marked with "*" and every other version gets an empty string.
		if (defaultVersion)
		{
			datarow[7] = "*";
		}
		else datarow[7] = "";
		dtVersions.Rows.Add(datarow);
	}

	#endregion
}
