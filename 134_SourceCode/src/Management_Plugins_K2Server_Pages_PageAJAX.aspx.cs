	/*
	 * Builds HTML fragments for AJAX calls on a workflow management page and writes them to the
	 * response. Posted form values drive calls on the API member, which redirect worklist items,
	 * add, edit or delete string table entries, or read process data and XML fields. Results are
	 * loaded into a DataTable and handed to GenerateDataSet together with one of the ItemDataBound
	 * handlers, which rewrites each cell into a div, checkbox, radio button or text area with an
	 * id such as "status_3". The handlers share _gridCounter: each data row reads it for its ids
	 * and then increments it, so ids stay unique within one rendering.
	 */
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Security.Principal;
	using SourceCode.Management.Plugins;
	using SourceCode.SmartObjects.Management;
    using SourceCode.EnvironmentSettings.Client;
	using SourceCode.EnvironmentLibrary.Management;
	using SourceCode.EnvironmentSettings;
    using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Workflow.Management;
    using System.Xml.Serialization;
	using SourceCode.Data.SmartObjectsClient ;

	public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page {

        #region worklist

        #region ItemDataBound
        /// <summary>
        /// Runs once per grid item and expects at least 15 cells. The header gets localized
        /// captions in columns 1 to 7 and blank text in 0 and 8 to 14. Each data row gets one
        /// element per cell, all suffixed with the current _gridCounter. For example, the sixth
        /// data row yields chkSelected_5 and procInstId_5 when the counter started at 0, so client
        /// script can read a row's ids by index.
        /// </summary>
        private void worklistDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e) {
			int itemCells = e.Item.Cells.Count;
            DataGridItem dgItem = e.Item;

			#region HeaderItem
			if (e.Item.ItemType == ListItemType.Header) {				
				// Column 0 holds the selection checkbox, so its header has no caption.
				dgItem.Cells[0].Text = "";
				dgItem.Cells[0].Font.Bold = false;
				dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Center;

				dgItem.Cells[1].Text = Resources.Management.hdrProcess;
				dgItem.Cells[1].Font.Bold = false;
				dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[2].Text = Resources.Management.hdrActivity;
				dgItem.Cells[2].Font.Bold = false;
				dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[3].Text = Resources.Management.hdrEvent;
				dgItem.Cells[3].Font.Bold = false;
				dgItem.Cells[3].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[4].Text = Resources.Management.hdrFolio;
				dgItem.Cells[4].Font.Bold = false;
				dgItem.Cells[4].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[5].Text = Resources.Management.hdrDestination;
				dgItem.Cells[5].Font.Bold = false;
				dgItem.Cells[5].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[6].Text = Resources.Management.hdrStartDate;
				dgItem.Cells[6].Font.Bold = false;
				dgItem.Cells[6].HorizontalAlign = HorizontalAlign.Left;

				dgItem.Cells[7].Text = Resources.Management.hdrStatus;
				dgItem.Cells[7].Font.Bold = false;
				dgItem.Cells[7].HorizontalAlign = HorizontalAlign.Left;

				// Columns 8 to 14 carry ids that are hidden in data rows, so their headers are
				// blanked as well.
				dgItem.Cells[8].Text = string.Empty;
				dgItem.Cells[9].Text = string.Empty;
				dgItem.Cells[10].Text = string.Empty;
				dgItem.Cells[11].Text = string.Empty;
				dgItem.Cells[12].Text = string.Empty;
				dgItem.Cells[13].Text = string.Empty;
				dgItem.Cells[14].Text = string.Empty;
			}
			#endregion HeaderItem

			#region ItemAndSelectionItem

			// Only these three item types get controls; footer, pager, separator and edit items
			// pass through unchanged.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem
				|| e.Item.ItemType == ListItemType.SelectedItem) {
                //for columns- Process, Activity, Event, Folio, Destination, StartDate, Status

				dgItem.ID = "row_" + _gridCounter;
				#region Selected
                //column index 0- Selected
                HtmlInputCheckBox chkSelect = new HtmlInputCheckBox();
                // The id is set as a raw attribute rather than through the ID property, so the
                // rendered id stays exactly "chkSelected_n" and matches the other ids in the row.
                chkSelect.Attributes.Add("id", "chkSelected_" + _gridCounter);
                // Every checkbox calls the same client function, which receives no row index.
                chkSelect.Attributes.Add("onclick", "javascript:changeButton();");

				dgItem.Cells[0].Controls.Add(chkSelect);
				dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Center;
				dgItem.Cells[0].Width = Unit.Pixel(10);

                // The cell still holds the bound Boolean as text such as "True" or "False", which
                // bool.Parse accepts in any letter case. Any other text, such as the "&nbsp;" that
                // an empty value renders as, makes it throw FormatException.
                chkSelect.Checked = bool.Parse(dgItem.Cells[0].Text); //mark if selected in the dgItem
				#endregion Selected

				#region Process
                //column index 1- Process
                HtmlGenericControl divProcName = new HtmlGenericControl();
                divProcName.TagName = "div";
                divProcName.Attributes.Add("id", "processName_" + _gridCounter);

                // Once a cell has child controls it renders them instead of its Text. The bound
                // text can therefore still be read below, but only the div is shown.
                dgItem.Cells[1].Controls.Add(divProcName);
				dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;
				// The visible percentage widths are 18, 10, 10, 15, 22, 15 and 6, which add up to
				// 96 percent, next to the 10 pixel checkbox column.
				dgItem.Cells[1].Width = Unit.Percentage(18);
				dgItem.Cells[1].Wrap = true;

                // DataGrid renders an empty or null value as "&nbsp;", which is mapped back to an
                // empty string so that the div text stays blank.
                divProcName.InnerText = dgItem.Cells[1].Text != "&nbsp;" ? dgItem.Cells[1].Text : "";
				#endregion Process

				#region Activity
				//column index 2- Activity
                HtmlGenericControl divActName = new HtmlGenericControl();
                divActName.TagName = "div";
                divActName.Attributes.Add("id", "actName_" + _gridCounter);

                dgItem.Cells[2].Controls.Add(divActName);
				dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;
				dgItem.Cells[2].Width = Unit.Percentage(10);
				dgItem.Cells[2].Wrap = true;
				
                divActName.InnerText = dgItem.Cells[2].Text != "&nbsp;" ? dgItem.Cells[2].Text : "";
				#endregion Activity

				#region Event
				//column index 3- Event
                HtmlGenericControl divEvent = new HtmlGenericControl();
                divEvent.TagName = "div";
                divEvent.Attributes.Add("id", "eventName_" + _gridCounter);

                dgItem.Cells[3].Controls.Add(divEvent);
				dgItem.Cells[3].HorizontalAlign = HorizontalAlign.Left;
				dgItem.Cells[3].Width = Unit.Percentage(10);
				dgItem.Cells[3].Wrap = true;
				
                divEvent.InnerText = dgItem.Cells[3].Text != "&nbsp;" ? dgItem.Cells[3].Text : "";
				#endregion Event

				#region Folio
				//column index 4- Folio
                HtmlGenericControl divFolio = new HtmlGenericControl();
                divFolio.TagName = "div";
                divFolio.Attributes.Add("id", "folio_" + _gridCounter);

                dgItem.Cells[4].Controls.Add(divFolio);
				dgItem.Cells[4].HorizontalAlign = HorizontalAlign.Left;
				dgItem.Cells[4].Width = Unit.Percentage(15);
				dgItem.Cells[4].Wrap = true;
				
                divFolio.InnerText = dgItem.Cells[4].Text != "&nbsp;" ? dgItem.Cells[4].Text : "";
				#endregion Folio

                #region Destination
                //column index 5- Destination
                HtmlGenericControl divDest = new HtmlGenericControl();
                divDest.TagName = "div";
                divDest.Attributes.Add("id", "destination_" + _gridCounter);

                dgItem.Cells[5].Controls.Add(divDest);
                dgItem.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[5].Width = Unit.Percentage(22);
                dgItem.Cells[5].Wrap = true;
				
                divDest.InnerText = dgItem.Cells[5].Text != "&nbsp;" ? dgItem.Cells[5].Text : "";
                #endregion Destination

                #region StartDate
                //column index 6- StartDate
                HtmlGenericControl divStart = new HtmlGenericControl();
                divStart.TagName = "div";
                divStart.Attributes.Add("id", "startDate_" + _gridCounter);

                dgItem.Cells[6].Controls.Add(divStart);
                dgItem.Cells[6].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[6].Width = Unit.Percentage(15);
                dgItem.Cells[6].Wrap = true;
				
                divStart.InnerText = dgItem.Cells[6].Text != "&nbsp;" ? dgItem.Cells[6].Text : "";
                #endregion StartDate

                #region Status
                //column index 7- Status
                HtmlGenericControl divStatus = new HtmlGenericControl();
                divStatus.TagName = "div";
                divStatus.Attributes.Add("id", "status_" + _gridCounter);

                dgItem.Cells[7].Controls.Add(divStatus);
                dgItem.Cells[7].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[7].Width = Unit.Percentage(6);
                dgItem.Cells[7].Wrap = true;
				
                divStatus.InnerText = dgItem.Cells[7].Text != "&nbsp;" ? dgItem.Cells[7].Text : "";
                #endregion Status

                #region procInstId
                //hidden column index 8- procInstId
                HtmlGenericControl divProcInstID = new HtmlGenericControl();
                divProcInstID.TagName = "div";
                divProcInstID.Attributes.Add("id", "procInstId_" + _gridCounter);
                // Display none and zero width keep the id values in the page for script without
                // showing them. The same pattern repeats for columns 9 to 14.
                divProcInstID.Style.Add(HtmlTextWriterStyle.Display, "none");
                divProcInstID.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[8].Controls.Add(divProcInstID);
                dgItem.Cells[8].Width = Unit.Percentage(0);
				
                divProcInstID.InnerText = dgItem.Cells[8].Text != "&nbsp;" ? dgItem.Cells[8].Text : "";
                #endregion procInstID

                #region activityId
                //hidden column index 9- activityId
                HtmlGenericControl divActID = new HtmlGenericControl();
                divActID.TagName = "div";
                divActID.Attributes.Add("id", "actId_" + _gridCounter);
                divActID.Style.Add(HtmlTextWriterStyle.Display, "none");
                divActID.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[9].Controls.Add(divActID);
                dgItem.Cells[9].Width = Unit.Percentage(0);
				
                divActID.InnerText = dgItem.Cells[9].Text != "&nbsp;" ? dgItem.Cells[9].Text : "";
                #endregion activityId

                #region activityInstanceId
                //hidden column index 10- activityInstanceId
                HtmlGenericControl divActInstID = new HtmlGenericControl();
                divActInstID.TagName = "div";
                divActInstID.Attributes.Add("id", "actInstId_" + _gridCounter);
                divActInstID.Style.Add(HtmlTextWriterStyle.Display, "none");
                divActInstID.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[10].Controls.Add(divActInstID);
                dgItem.Cells[10].Width = Unit.Percentage(0);
				
                divActInstID.InnerText = dgItem.Cells[10].Text != "&nbsp;" ? dgItem.Cells[10].Text : "";
                #endregion activityInstanceId

                #region activityInstanceDestinationId
                //hidden column index 11- activityInstanceDestinationId
                HtmlGenericControl divActInstDestID = new HtmlGenericControl();
                divActInstDestID.TagName = "div";
                divActInstDestID.Attributes.Add("id", "actInstDestId_" + _gridCounter);
                divActInstDestID.Style.Add(HtmlTextWriterStyle.Display, "none");
                divActInstDestID.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[11].Controls.Add(divActInstDestID);
                dgItem.Cells[11].Width = Unit.Percentage(0);
				
                divActInstDestID.InnerText = dgItem.Cells[11].Text != "&nbsp;" ? dgItem.Cells[11].Text : "";
                #endregion activityInstanceDestinationId

                #region eventId
                //hidden column index 12- eventId
                HtmlGenericControl divEventID = new HtmlGenericControl();
                divEventID.TagName = "div";
                divEventID.Attributes.Add("id", "eventId_" + _gridCounter);
                divEventID.Style.Add(HtmlTextWriterStyle.Display, "none");
                divEventID.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[12].Controls.Add(divEventID);
                dgItem.Cells[12].Width = Unit.Percentage(0);
				
                divEventID.InnerText = dgItem.Cells[12].Text != "&nbsp;" ? dgItem.Cells[12].Text : "";
                #endregion eventId

                #region actionName
                //hidden column index 13- actionName
                HtmlGenericControl divActionName = new HtmlGenericControl();
                divActionName.TagName = "div";
                divActionName.Attributes.Add("id", "actionName_" + _gridCounter);
                divActionName.Style.Add(HtmlTextWriterStyle.Display, "none");
                divActionName.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[13].Controls.Add(divActionName);
                dgItem.Cells[13].Width = Unit.Percentage(0);
				
                divActionName.InnerText = dgItem.Cells[13].Text != "&nbsp;" ? dgItem.Cells[13].Text : "";
                #endregion actionName

                #region procInstStatus
                //hidden column index 14- procInstStatus
                HtmlGenericControl divPstatus = new HtmlGenericControl();
                divPstatus.TagName = "div";
                divPstatus.Attributes.Add("id", "pinstStatus_" + _gridCounter);
                divPstatus.Style.Add(HtmlTextWriterStyle.Display, "none");
                divPstatus.Style.Add(HtmlTextWriterStyle.Width, "0px");

                dgItem.Cells[14].Controls.Add(divPstatus);
                dgItem.Cells[14].Width = Unit.Percentage(0);
				
                divPstatus.InnerText = dgItem.Cells[14].Text != "&nbsp;" ? dgItem.Cells[14].Text : "";
                #endregion procInstStatus

                // The counter moves only for data rows, so the header does not use up an index.
                _gridCounter++;
            }
			 #endregion ItemAndSelectionItem
        }
        #endregion ItemDataBound

        #region redirectWorkitems
        /// <summary>
        /// have to redirect only marked items in DataGrid
        /// </summary>
        private void RedirWorklistItems() {
            // The posted fields are parallel lists split on ';': index i in every array refers to
            // the same checked row. Every field must be present, because a missing one makes Split
            // throw on null.
            string[] proc = (Request.Form["Process"]).Split(";".ToCharArray());
            string[] act = (Request.Form["Activity"]).Split(";".ToCharArray());
            string[] evt = (Request.Form["Event"]).Split(";".ToCharArray());
            string[] dest = (Request.Form["Destination"]).Split(";".ToCharArray());
            string[] origDest = (Request.Form["OriginalDestination"]).Split(";".ToCharArray());
            string[] piFolio = (Request.Form["Folio"]).Split(";".ToCharArray());
            string[] piId = (Request.Form["ProcInstID"]).Split(";".ToCharArray());
            string[] aiId = (Request.Form["ActInstID"]).Split(";".ToCharArray());
            string[] actId = (Request.Form["ActID"]).Split(";".ToCharArray());
            string[] aiDestId = (Request.Form["ActInstDestID"]).Split(";".ToCharArray());
            string[] evtId = (Request.Form["EventID"]).Split(";".ToCharArray());
            string Username = (Request.Form["User"]);

            //for each checked item in worklistDataGrid..
            for (int i = 0; i < proc.Length-1; i++) {
                // Each id is parsed with int.Parse, so non-numeric text throws FormatException.
                // The filter is built from the row's ids and its original destination, and the
                // server returns every item that matches it.
                WorklistItems wlItem = API.GetWorklistItems(ProvideWorklistFilter(int.Parse(piId[i]),
                    int.Parse(aiId[i]), int.Parse(aiDestId[i]), int.Parse(evtId[i]), int.Parse(actId[i]),
                    origDest[i]));

                foreach (WorklistItem a in wlItem) {
                    // A user actioner is handled as a single destination. A role actioner is
                    // handled per user in its Users list.
                    if (a.Actioner.ActionerType == ActionerType.User) { //has single user destination...
                            // The security label is prepended at most once, and the
                            // case-insensitive check stops a second prefix. For example, with
                            // label "X:" and User "u1", Username becomes "X:u1" on the first match
                            // and then stays that way for every later item and row.
                            if (!Username.ToUpper().Contains(SecurityLabel.ToUpper())) {
                                Username = SecurityLabel + Username;
                            }
                            // Completed items are left alone. Otherwise the item ID is passed on,
                            // and a zero ID is passed as 0.
                            if (a.Status != WorklistItem.WorklistStatus.Completed) { //item not completed yet
								int id = 0;
								if (a.ID != 0) {
									id = a.ID;
								} else if (a.ID == 0 && a.Status == WorklistItem.WorklistStatus.Allocated) id = 0;

								// The item is redirected only if every id and the actioner name,
								// compared without regard to case, match the checked row. This
								// keeps other items returned by the filter untouched.
								if (a.ActID == int.Parse(actId[i]) && a.ActInstDestID == int.Parse(aiDestId[i]) //redirect marked items only
                                    && a.ActInstID == int.Parse(aiId[i]) && a.EventID == int.Parse(evtId[i])
                                    && a.ProcInstID == int.Parse(piId[i]) && a.Actioner.Name.ToLower() == dest[i].ToLower()) {
                                    API.RedirectWorklistItem(a.Actioner.Name, Username, a.ProcInstID,
                                a.ActInstDestID, id);
                                }
                            }
                    } else if (a.Actioner.ActionerType == ActionerType.Role) { //for role destination(there could be more than one user in a role)..
                        foreach (WorklistUser b in a.Users) {
                            if (!Username.ToUpper().Contains(SecurityLabel.ToUpper())) {
                                Username = SecurityLabel + Username;
                            }
                            if (b.Status != WorklistItem.WorklistStatus.Completed) { //user does not have completed item only

								int id = 0;
								if (b.WorklistItemID != 0) {
									id= b.WorklistItemID;
								} else if (b.WorklistItemID == 0 && b.Status == WorklistItem.WorklistStatus.Allocated) id = 0;

								if (a.ActID == int.Parse(actId[i]) && a.ActInstDestID == int.Parse(aiDestId[i]) //redirect marked items only
                                && a.ActInstID == int.Parse(aiId[i]) && a.EventID == int.Parse(evtId[i])
                                && a.ProcInstID == int.Parse(piId[i]) && b.UserName.ToLower() == dest[i].ToLower()) {
                                    API.RedirectWorklistItem(b.UserName, Username, a.ProcInstID, a.ActInstDestID, id);
                                }
                            }
                        }
                    }
                }
            }
			// The refreshed list is written only after all rows are processed. An exception part
			// way through leaves the earlier redirects done and writes no list.
			Response.Write(SetPagedListView());
        }

        #endregion redirectWorkitems

        #region redirectWorklistItems

        /// <summary>
        /// to render String Table Employee data - returns string
        /// </summary>
        /// <returns></returns>
        private string GetWorklistItemRedirectUsers() {
            // Builds a one-row user table from the posted UserName and Email and renders it as the
            // "tbSoumUsers" grid.
            string html = string.Empty;
            DataTable dtAdUsers = GenerateUsersDataTable(true);
            AddUserDataToTable(ref dtAdUsers, "", "", Request.Form["UserName"], "", Request.Form["Email"], "",true);
            // isRadioButton is true only while GenerateDataSet runs and is reset afterwards, so
            // later renderings in the same request see false unless the call throws.
            isRadioButton = true;
            html = GenerateDataSet(dtAdUsers, new DataGridItemEventHandler(soumDataGrid_ItemDataBound), "tbSoumUsers", Unit.Percentage(100));
            isRadioButton = false;
            
            return html;
        }

        #endregion redirectWorklistItems

        #endregion worklist

        #region StringTable

        #region deleteStringTable

        /// <summary>
        /// for String Table deletion
        /// </summary>
        private void DeleteStringTable() {
			// Removes the entry named by STName from the table named by StringTableName, then
			// writes the refreshed table.
			this.API.DeleteStringTableEntry( Request.Form["StringTableName"], Request.Form["STName"]);
			GetStringTable(); 
        }

        #endregion deleteStringTable

        #region updateStringTable

        /// <summary>
        /// Adds an entry when isUpdate is false and edits one when it is true. Both paths then call
        /// GetStringTable, so the response always carries the updated listing or an exception.
        /// </summary>
        private void SetStringTable(bool isUpdate) {
            try {
				if (object.Equals(isUpdate, false)) {
                    StringTable ST = null;
					StringTables StringTables = API.GetStringTables();
                    foreach (StringTable stringTable in StringTables) {
                        if (string.Equals(stringTable.PrimaryFolder, Request.Form["StringTableName"], StringComparison.InvariantCultureIgnoreCase)) {
                            ST = API.GetStringTable(stringTable.PrimaryFolder);
                            break;
                        }
                    }

                    // The marker characters ☺ and ☻ in the posted name and value are turned back
                    // into '|' and '~' before the entry is stored.
                    API.AddStringTableEntry(Request.Form["StringTableName"], Request.Form["STName"].Replace('☺', '|').Replace('☻', '~'), Request.Form["STValue"].Replace('☺', '|').Replace('☻', '~'));
				} else {
					// Request.Form.ToString gives the url-encoded "key=value&key=value" text,
					// which is parsed here by hand. STValue must be among the keys, or the
					// ToString call below throws on null.
					System.Collections.Hashtable htRequestForm = SeparteRequestString(Request.Form.ToString());
					// InitName identifies the existing entry. The new name comes from STName and
					// the value from the hand-parsed map, URL-decoded here and then
					// marker-replaced like the name.
					API.EditStringTableEntry(Request.Form["StringTableName"], Request.Form["InitName"], Request.Form["STName"].Replace('☺', '|').Replace('☻', '~'), HttpUtility.UrlDecode(htRequestForm["STValue"].ToString()).Replace('☺', '|').Replace('☻', '~'));
				}
				GetStringTable(); 
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Takes a normal query string as an input and returns a Hashtable with keys as received in the query string and values  Decoded.
        /// </summary>
        /// <param name="RequestInput"></param>
        /// <returns></returns>
        public System.Collections.Hashtable SeparteRequestString(string RequestInput) {
            // Only the text before the first '?' is parsed. A segment without '=' joins an earlier
            // value: in "a=1&b=x&y&c=2", "y" turns b into "x&y". Values are stored still encoded.
            // A duplicate key makes Hashtable.Add throw, and anything after a second '=' in one
            // pair is dropped.
            string[] splitQS = RequestInput.Split('?');
            string[] splitNVP = splitQS[0].Split('&');
			System.Collections.Hashtable htReturnMap = new System.Collections.Hashtable();
			string K = ""; string KV = "";
            for (int i = 0; i < splitNVP.Length; i++) {
                if (splitNVP[i].Contains("=")) {
                    string[] temp = splitNVP[i].Split('=');
                    htReturnMap.Add(temp[0], temp[1]);
                } else {
                    // A fragment at index 0 has nothing before it and is ignored.
                    if (i > 0) {
                        // KV is the continued value built so far. While it is empty the fragment
                        // is glued to the previous segment, otherwise to KV, so "b=x&y&z" ends
                        // with b = "x&y&z" after two passes.
                        if (KV == "") {
                            splitNVP[i - 1] = splitNVP[i - 1] + "&" + splitNVP[i];
                        } else {
                            splitNVP[i - 1] = KV + "&" + splitNVP[i];
                        }
                        string[] temp = splitNVP[i - 1].Split('=');
                        // On the first pass the glued text still begins with "key=", so its key is
                        // found and the value is replaced. K and KV remember it for the next pass.
                        if (htReturnMap.ContainsKey(temp[0])) {
                            K = temp[0].ToString();
                            KV = temp[1];
                            htReturnMap.Remove(temp[0]);
                            htReturnMap.Add(temp[0], temp[1]);
                        } else {
                            // On a later pass the glued text has no key of its own, so it is
                            // stored whole under the remembered key K.
                            KV = splitNVP[i - 1];
                            htReturnMap.Remove(K);
                            htReturnMap.Add(K, splitNVP[i - 1]);
                        }
                    }
                }
            }
            return htReturnMap;
        }

        #endregion updateStringTable

        #region getStringTable

        /// <summary>
        /// to render String Table data
        /// </summary>
        private void GetStringTable() {
			//Get the specified String Table
			StringTable objSTable = null;
			// Looks up the table whose PrimaryFolder matches StringTableName regardless of case
			// and writes it as a grid. If no tables exist at all it throws. If tables exist but
			// none matches, nothing is written.
			StringTables strTables = this.API.GetStringTables();

			if (strTables.Count > 0) {
				foreach (StringTable st in strTables) {

					if (string.Equals(st.PrimaryFolder, Request.Form["StringTableName"], StringComparison.InvariantCultureIgnoreCase)) {
						objSTable = this.API.GetStringTable(st.PrimaryFolder);
						break;
					}
				}

				if (objSTable != null) {

                    DataTable dtStringTable = GenerateStringTableDataTable();
                    foreach (StringTableEntry stableEntry in objSTable) {
                        AddStringTabletoDataTable(ref dtStringTable, stableEntry.Name, stableEntry.Value);
                    }
                    string html = GenerateDataSet(dtStringTable, new DataGridItemEventHandler(stringtableDetailsDataGrid_ItemDataBound), "tbStringTable", Unit.Percentage(100));
                    Response.Write(html);
                }
			} else {
				// The "INFORMATION:" prefix is part of the exception message text.
				throw new Exception("INFORMATION:" + Resources.Management.ex_NoStringTableEntries);
			}
        }

        /// <summary>
        /// to generate datatable for String Table data
        /// </summary>
        /// <returns></returns>
        private DataTable GenerateStringTableDataTable() {
            // Column order Selected, Name, ReplaceWith must match both AddStringTabletoDataTable
            // and the cell indices in stringtableDetailsDataGrid_ItemDataBound. Only Selected is
            // typed Boolean, and the rest default to string.
            DataTable dtST = new DataTable();
            dtST.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
            dtST.Columns.Add("Name");
            dtST.Columns.Add("ReplaceWith");

            return dtST;
        }

        /// <summary>
        /// to add rows to data Table - for String Table
        /// </summary>
        /// <param name="dtStringTable"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void AddStringTabletoDataTable(ref DataTable dtStringTable, string name, string value) {
            // Values are set by position, so they depend on the column order above. Every row
            // starts unselected.
            DataRow dr = dtStringTable.NewRow();
            dr[0] = false;
            dr[1] = name;
            dr[2] = value;

            dtStringTable.Rows.Add(dr);
        }

        #endregion getStringTable

        #region stringtabledetailsDataHandler

        /// <summary>
        /// The header columns are 15 pixels, 48 percent and 48 percent wide. Each data row replaces
        /// the bound Selected text with a radio button and wraps Name and Value in divs named
        /// name_n and value_n, with n taken from _gridCounter.
        /// </summary>
        private void stringtableDetailsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e) {
            int itemCells = e.Item.Cells.Count;
            DataGridItem dgItem = e.Item;

            #region HeaderItem

            if (e.Item.ItemType == ListItemType.Header) {
                dgItem.Cells[0].Text = "";
                dgItem.Cells[0].Font.Bold = false;
                dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Center;
                dgItem.Cells[0].Width = Unit.Pixel(15);

                dgItem.Cells[1].Text = Resources.Management.hdrName;
                dgItem.Cells[1].Font.Bold = false;
                dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[1].Width = Unit.Percentage(48);

                dgItem.Cells[2].Text = Resources.Management.hdrReplaceWith;
                dgItem.Cells[2].Font.Bold = false;
                dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[2].Width = Unit.Percentage(48);
            }

            #endregion HeaderItem
            #region ItemAndSelectionItem

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem
                || e.Item.ItemType == ListItemType.SelectedItem) {
                //for columns-Selected Name Value

                string radio = "<input type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" onclick=\"javascript:EnableButtons();\" />";
                #region Selected

                //column index 0- Selected
                dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Center;
                dgItem.Cells[0].Width = Unit.Pixel(15);
                // Every radio button shares the name "stable", so the browser allows only one row
                // to be selected at a time. Its id carries the row index for script.
                dgItem.Cells[0].Text = radio;

                #endregion Selected

                #region Name
                //column index 1- Name

                HtmlGenericControl divName = new HtmlGenericControl();
                divName.TagName = "div";
                divName.Attributes.Add("id", "name_" + _gridCounter);

                dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[1].Controls.Add(divName);
                divName.InnerText = dgItem.Cells[1].Text;

                #endregion Name

                #region Value
                //column index 2- Value
                HtmlGenericControl divValue = new HtmlGenericControl();
                divValue.TagName = "div";
                divValue.Attributes.Add("id", "value_" + _gridCounter);

                dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[2].Controls.Add(divValue);
                divValue.InnerText = dgItem.Cells[2].Text;

                #endregion Value

                _gridCounter++;
            }


            #endregion ItemAndSelectionItem
        }

        #endregion stringtabledetailsDataHandler

        #endregion StringTable

        #region fields

        #region getFields

        /// <summary>
        /// for getProcInstFields of K2
        /// </summary>
        private void GetDataFields() {
            // Opens a workflow client connection, creates a process instance object for
            // processFolder\processName and writes its data and XML fields as a grid. With
            // processFolder "F" and processName "P" the path is "F\P".
            WindowsImpersonationContext impersonationContext = null;
            SourceCode.Workflow.Client.Connection conn = new SourceCode.Workflow.Client.Connection();
            try {
                int port = 0;
                try {
                    // Any failure to read the configured port falls back to the fixed port 5252.
                    port = API.GetWorkflowServerPort();
                } catch {
                    port = 5252;
                }

                // The authenticationMode app setting is compared without regard to case. Any value
                // other than "forms" opens the connection under an impersonated identity at
                // "host:port", while "forms" takes the connection from GetClientConnection.
                if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"].ToLower() != "forms") {
                    try {
                        impersonationContext = Impersonate();
                        conn.Open(hostServerName + ":" + port);
                    } catch (Exception ex) {
                        throw ex;
                    }
                } else {
                    conn = GetClientConnection(hostServerName, port);
                }

                SourceCode.Workflow.Client.ProcessInstance instance = conn.CreateProcessInstance(processFolder + "\\" + processName);
                GetProcInstDataFields(conn, instance);
            } catch (Exception x) {
                throw x;
            } finally {
                // The connection is closed before the impersonation is undone, so the close still
                // runs under the impersonated identity.
                if (conn != null) conn.Close();
                if (impersonationContext != null) impersonationContext.Undo();
            }
        }

        /// <summary>
        /// returns procinst fields of K2
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="procInst"></param>
        private void GetProcInstDataFields(SourceCode.Workflow.Client.Connection conn, SourceCode.Workflow.Client.ProcessInstance procInst) {
            // Data fields are added before XML fields, and each group is sorted by name through a
            // SortedDictionary. A duplicate name within a group makes Add throw ArgumentException.
            // The grid is rendered at 99 percent width.
            DataTable dtFields = GenerateDataFieldsDataTable();
            SortedDictionary<string, object> sortedDictData = new SortedDictionary<string, object>();
            foreach (SourceCode.Workflow.Client.DataField df in procInst.DataFields) {
                sortedDictData.Add(df.Name, df.Value);
            }
            AddDataFieldsToDataTable(ref dtFields, Resources.Management.lblDataField, sortedDictData);

            SortedDictionary<string, object> sortedDictXml = new SortedDictionary<string, object>();
            foreach (SourceCode.Workflow.Client.XmlField xf in procInst.XmlFields) {
                sortedDictXml.Add(xf.Name, xf.Value);
            }
            AddDataFieldsToDataTable(ref dtFields, Resources.Management.lblXMLField, sortedDictXml);

            string html = GenerateDataSet(dtFields, new DataGridItemEventHandler(fieldsDataGrid_ItemDataBound), "tbDataFields", Unit.Percentage(99));
            Response.Write(html);
        }

        /// <summary>
        /// returns procinstance dataFields
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="procInstId"></param>
        private void GetProcInstDataFields(SourceCode.Workflow.Client.Connection conn, int procInstId) {
            // Fields are added in the order the instance returns them, unsorted, with data fields
            // first, and the grid is 100 percent wide.
            DataTable dtFields = GenerateDataFieldsDataTable();
            SourceCode.Workflow.Client.ProcessInstance instance = conn.OpenProcessInstance(procInstId);
            foreach (SourceCode.Workflow.Client.DataField df in instance.DataFields) {
                // This overload reads an existing instance by id. A null field value is shown as
                // an empty string.
                AddDataFieldsToDataTable(ref dtFields, Resources.Management.lblDataField, df.Name, Convert.ToString(df.Value));
            }
            foreach (SourceCode.Workflow.Client.XmlField xf in instance.XmlFields) {
                AddDataFieldsToDataTable(ref dtFields, Resources.Management.lblXMLField, xf.Name, Convert.ToString(xf.Value));
            }
            string html = GenerateDataSet(dtFields, new DataGridItemEventHandler(fieldsDataGrid_ItemDataBound), "tbDataFields", Unit.Percentage(100));
            Response.Write(html);
        }

        /// <summary>
        /// to add to datatable for Fields
        /// </summary>
        /// <param name="dtFields"></param>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void AddDataFieldsToDataTable(ref DataTable dtFields, string type, string name, string value) {
            // Name, value and type go into positions 0, 1 and 2. The type is a localized data or
            // XML label that the grid later keeps in a hidden column.
            DataRow dr = dtFields.NewRow();
            dr[0] = name;
            dr[1] = value;
            dr[2] = type;

            dtFields.Rows.Add(dr);
        }

        /// <summary>
        /// Adds one row per dictionary entry in key order, storing the value object as is.
        /// </summary>
        private void AddDataFieldsToDataTable(ref DataTable dtFields, string type, SortedDictionary<string, object> fields) {
            foreach (KeyValuePair<string, object> fld in fields) {
                DataRow dr = dtFields.NewRow();
                dr[0] = fld.Key;
                dr[1] = fld.Value;
                dr[2] = type;

                dtFields.Rows.Add(dr);
            }
        }

        /// <summary>
        /// to generate datatable for Fields
        /// </summary>
        /// <returns></returns>
        private DataTable GenerateDataFieldsDataTable() {
            // Column positions Name, Value, DataType match the cell indices used by
            // fieldsDataGrid_ItemDataBound.
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Value");
            dt.Columns.Add("DataType");

            return dt;
        }

        #endregion getFields

        #region fieldsDataHandler

        /// <summary>
        /// The header sets widths of 25 and 75 percent and hides the type column. Each data row
        /// shows the name in div fieldName_n and the value in text area fieldValue_n. It keeps the
        /// type label in a hidden div Type_n, so script can tell data fields from XML fields by
        /// index.
        /// </summary>
        private void fieldsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e) {
            int itemCells = e.Item.Cells.Count;
            DataGridItem dgItem = e.Item;

            #region HeaderItem

            if (e.Item.ItemType == ListItemType.Header) {
                dgItem.Cells[0].Text = Resources.Management.hdrName;
                dgItem.Cells[0].Font.Bold = false;
                dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[0].Width = Unit.Percentage(25);

                dgItem.Cells[1].Text = Resources.Management.hdrValue;
                dgItem.Cells[1].Font.Bold = false;
                dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[1].Width = Unit.Percentage(75);

                dgItem.Cells[2].Style.Add(HtmlTextWriterStyle.Display, "none");
            }

            #endregion HeaderItem
            #region ItemAndSelectionItem

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem
                || e.Item.ItemType == ListItemType.SelectedItem) {
                //for columns-Name Value

                #region Name

                //column index 0- Name

                HtmlGenericControl divName = new HtmlGenericControl();
                divName.TagName = "div";
                divName.Attributes.Add("id", "fieldName_" + _gridCounter);

                dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[0].Controls.Add(divName);
                dgItem.Cells[0].Width = Unit.Percentage(25);
                divName.InnerText = dgItem.Cells[0].Text;

                #endregion Name

                #region Value

                //column index 1- Value

                HtmlTextArea divValue = new HtmlTextArea();
                divValue.Attributes.Add("id", "fieldValue_" + _gridCounter);
                divValue.Style.Add(HtmlTextWriterStyle.Width, "99%");
                // The wordWrap attribute is added as markup, and width 99 percent keeps the text
                // area inside its cell.
                divValue.Attributes.Add("wordWrap", "soft");
                divValue.Attributes.Add("class", "controls");

                dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                dgItem.Cells[1].Controls.Add(divValue);
                dgItem.Cells[1].Wrap = true;
                dgItem.Cells[1].Width = Unit.Percentage(75);

                // An empty value arrives as "&nbsp;" and is shown as an empty text area.
                if (string.Equals(dgItem.Cells[1].Text, "&nbsp;", StringComparison.InvariantCultureIgnoreCase)) {
                    divValue.Value = "";
                } else
                    divValue.Value = dgItem.Cells[1].Text;

                #endregion Value

                #region Type

                //column index 2- (hidden) Type Data/xml
                HtmlGenericControl divType = new HtmlGenericControl();
                divType.TagName = "div";
                divType.Attributes.Add("id", "Type_" + _gridCounter);

                dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                // The type cell is hidden with display none but stays in the markup, so its div
                // can still be found by id.
                dgItem.Cells[2].Style.Add(HtmlTextWriterStyle.Display, "none");
                dgItem.Cells[2].Controls.Add(divType);
                divType.InnerText = dgItem.Cells[2].Text;

                #endregion Type

                // As in the other handlers, only data rows advance the counter.
                _gridCounter++;
            }


            #endregion ItemAndSelectionItem
        }

        #endregion fieldsDataHandler

        #endregion fields

    }
