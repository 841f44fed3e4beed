#region Using Directives

using SourceCode.EnvironmentLibrary.Management;
using SourceCode.Forms.AppFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion Using Directives

namespace SourceCode.Forms.AppStudio
{
	public class AboutDialog : BasePage
	{
		internal List<ServerUpdate> updateHistoryList;
		protected SourceCode.Forms.Web.Controls.Panel AboutDialogPanel;

		protected void Page_Load(object sender, EventArgs e)
		{
			// This path-info route returns the CSV download instead of rendering the page.
			if(Request.PathInfo == "/GetFullDownloadHistory")
			{
				GetFullHistory();
				return;
			}

			var elManager = ConnectionClass.GetEnvironmentSettingsManagementInstance();
			// Grouping keeps the first entry per UpdateName in the order returned, so each is the
			// latest only if the server lists newest first.
			using(elManager.Connection)
			{
				//Filter the results to have the last time there was an update of each type.
				updateHistoryList = elManager.GetServerUpdateHistoryInfoFiltered().GroupBy(x => x.UpdateName).Select(y => y.First()).ToList();
			}
		}

		/// <summary>
		/// Retrieves the UpdateName of the first item to be displayed as the most recent update.
		/// Updates names longer than 25 characters will be trimmed and appended with "..."
		/// </summary>
		/// <param name="hover">True if retrieving the full name to be displayed on mouseover</param>
		public string getLatestUpdateName(bool hover)
		{
			// Needs at least one update in the list from Page_Load; First throws on an empty list.
			string latestUpdateName = updateHistoryList.First().UpdateName;

			// Only the shown text is shortened: a 30-character name becomes its first 25
			// characters plus "...", 28 in all.
			if(!hover)
				if(latestUpdateName.Length > 25)
					latestUpdateName = latestUpdateName.Remove(25).Insert(25, "...");

			return latestUpdateName;
		}

		/// <summary>
		/// Retrieves the date of the first update to be displayed as the most recent update.
		/// </summary>
		public string getLatestUpdateDate()
		{
			// Short date uses the current culture's format.
			string latestUpdateDate = updateHistoryList.First().DateImplemented.ToShortDateString();

			return latestUpdateDate;
		}


		/// <summary>
		/// Returns HTML table rows of all unique ServerUpdates to be displayed in the About Dialog.
		/// Note that only the first update of each type will be displayed.
		/// A Copy button is also provided for each update.
		/// </summary>
		public string getLatestUpdateList()
		{
			StringBuilder sb = new StringBuilder();
			// Numbering from 1 gives each row matching ids, such as aboutlatestupdaterow1,
			// copiedText1 and btnCopy1, for the client copy script.
			int i = 1;

			foreach(var update in this.updateHistoryList)
			{
				sb.Append("<tr>");
				sb.Append("<td class=\"about-update-cell\">");

				sb.Append("<div id=\"aboutlatestupdaterow" + i + "\" class=\"about-latest-update-date\">");
				// Update names are HTML-encoded before going into the markup.
				sb.Append(Server.HtmlEncode(update.DateImplemented.ToShortDateString() + " " + update.UpdateName.ToString()));
				sb.Append("</div>");

				sb.Append("</td>");

				sb.Append("<td>");

				sb.Append("<div id=\"copiedText" + i + "\" class=\"about-latest-update-copy-text\">");
				sb.Append("Copied");
				sb.Append("</div>");

				sb.Append("<div id=\"btnCopy" + i + "\" class=\"about-latest-update-copy\" onclick=\"return false; \" title=\"Copy\">");
				sb.Append("<div class=\"icon icon-size16 icon-set-toolbar ic-copy\">");
				sb.Append("</div>");

				sb.Append("</div>");

				sb.Append("</td>");
				sb.Append("</tr>");

				i++;
			}

			return sb.ToString();
		}

		private void GetFullHistory()
		{
			// Clears any buffered output so the download holds only CSV.
			Response.Clear();

			//Get Server Update History and settings instance
			List<ServerUpdate> updateHistoryList;
			var elManager = ConnectionClass.GetEnvironmentSettingsManagementInstance();

			//String builder
			StringBuilder sb = new StringBuilder();

			// Passing -1 asks for every update rather than one per type.
			using(elManager.Connection)
			{
				//Get all of the updates by setting the ID to -1
				updateHistoryList = elManager.GetServerUpdateHistoryInfoFiltered(-1);
			}

			//First row of the CSV is the header.
			string fileDetailsRow = string.Format("{0},{1},{2}",
					"Date Implemented", "Update Name", "Version of CALRELIO Patched");
			sb.AppendLine(fileDetailsRow);

			//For each update, build a row with the date implemented, the update name and the version patched.
			foreach(ServerUpdate update in updateHistoryList)
			{
				string updateName = update.UpdateName.ToString();
				string dateImplemented = update.DateImplemented.ToShortDateString();
				string versionOfK2Patched = update.VersionOfK2Patched.ToString();

				fileDetailsRow = string.Format("{0},{1},{2}", dateImplemented, updateName, versionOfK2Patched);
				sb.AppendLine(fileDetailsRow);
			}

			//Add headers to the response
			Response.AddHeader("Content-Disposition", "attachment;filename=K2UpdateHistory.csv");
			Response.ContentType = "Application/CSV";
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// Output is buffered so the headers above are sent with the body.
			Response.BufferOutput = true;

			//Write the response
			Response.Write(sb.ToString());
			// Ends the request here, so nothing from the page markup follows the CSV.
			Response.End();
		}

		public static string getCurrentFileVersion()
		{
			return ConnectionClass.GetCurrentFileVersion();
		}

		protected void runHelp()
		{
		}
	}
}
