/*
 * Renders the default site map as a category tree. After the permission check, only the first
 * Application is walked. ListCategories adds one visible row to CategoryTable holding a table in
 * which each category row, with its expand image, is followed directly by a hidden row of its
 * actions from ListActions and then by a dropcategory spacer. Actions are clickable rather than
 * draggable, and they carry their page name and category URL as attributes instead of a hidden URL
 * input. A category's row and its action row share an ID prefix, with spaces written as ~ and a
 * ☺row or ☺tbl suffix.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace SourceCode.WorkSpace.Web
{
	public partial class Administration_ApplicationStructure : BaseForm
	{
		SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework mnu = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
		private char separatorValue = '☺';

		protected void Page_Load(object sender, System.EventArgs e)
		{
			bool permitted = false;
			try
			{
				// This check sits in its own try: any failure is logged and treated as denied,
				// which sends the user to Error.aspx.
				permitted = mnu.ActionVerifyPermissions(Session["_globalUser"].ToString(),"","../Administration/ApplicationStructure.aspx");
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Application,"Report Landing","Verify Permissions",exc.Message,Logging.LogType.Error);
			}
			if(!permitted)
			{
				Response.Redirect("../Error.aspx",true);
			}

			TransformResourceToJSVar("Generic");

			ClientScriptManager css = this.Page.ClientScript;

			css.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);

			XmlDocument ApplicationList = new XmlDocument();
			// Unlike the owner site map, this call takes no user name.
			string mnuScript = mnu.GetApplicationDefaultSiteMap();
			if(mnuScript.Length>0)
			{
				ApplicationList.LoadXml(mnuScript);
				if(ApplicationList.ChildNodes.Count>0)
				{
					ListApplications(ApplicationList.GetElementsByTagName("Application"));
				}
			}
		}

		private void ListApplications(XmlNodeList ApplicationList)
		{
			try
			{
				int i=0;
				HtmlSelect hs = new HtmlSelect();
				bool ApplicationOwner=false;
				HtmlTableRow trApp= new HtmlTableRow();
				HtmlTableCell tdApp= new HtmlTableCell();

				trApp = new HtmlTableRow();
				HtmlTableCell tdAppEmpty = new HtmlTableCell();
				trApp.Cells.Add(tdAppEmpty);
				foreach(XmlNode dr in ApplicationList)
				{
					// Owner only when AppSiteMap has a second attribute other than "0"; the flag
					// is passed through to ListActions.
					if((dr.SelectSingleNode("AppSiteMap").Attributes.Count>1) && (dr.SelectSingleNode("AppSiteMap").Attributes.Item(1).Value.ToString() != "0") )
					{
						ApplicationOwner = true;
					}
					else
					{
						ApplicationOwner = false;
					}

					string AppSiteMapID =dr.SelectSingleNode("AppSiteMap").Attributes.Item(0).Value.ToString();
					trApp = new HtmlTableRow();
					tdApp= new HtmlTableCell();
					tdApp.ID="App"+ separatorValue.ToString()+ dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + AppSiteMapID ;
					tdApp.InnerHtml =dr.Attributes.Item(0).Value.ToString();

					if (dr.Attributes.Count > 2)
					{
						tdApp.Attributes.Add("description", dr.Attributes.Item(2).Value.ToString());
					}
					
                    if (dr.Attributes.Count > 3)
					{
						tdApp.Attributes.Add("published", dr.Attributes.Item(3).Value.ToString());
					}

					tdApp.Attributes.Add("class","normalItem");
					tdApp.Attributes.Add("onclick","selectApp(event);");
					trApp.Cells.Add(tdApp);

					trApp = new HtmlTableRow();
					tdAppEmpty = new HtmlTableCell();
					trApp.Cells.Add(tdAppEmpty);

					if(i==0)
						ListCategories(dr.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"),AppSiteMapID,dr.Attributes.Item(1).Value.ToString(),true,false,ApplicationOwner);
					else
						ListCategories(dr.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"),AppSiteMapID,dr.Attributes.Item(1).Value.ToString(),false,false,ApplicationOwner);
					i++;

					//display first application only
					break;
				}
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"Application","ListApplications",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
			}

		}

		/// <summary>
		/// Each category row has two cells, a 5px expand-image cell and the name cell. Every spacer
		/// row also gets two cells, a blank one and a dropcategory one, to keep the columns
		/// aligned.
		/// </summary>
		private void ListCategories(XmlNodeList CategoryList, string SMID, string ApplicationName,bool DisplayItem, bool DefaultCat, bool ApplicationOwner)
		{
			try
			{	
				HtmlGenericControl hgc=new HtmlGenericControl();
				hgc.TagName="Div";
				HtmlTableCell tdApp , tdEmpty;
				HtmlImage imgApp;
					
				string localCategory="";
				HtmlTable t = new HtmlTable();
				HtmlTableRow r = new HtmlTableRow();

				t.Width="100%";
				// First row: a blank cell under the image column and a dropcategory cell under the
				// name column.
				tdEmpty = new HtmlTableCell();

				r.Cells.Add(tdEmpty);
				tdEmpty = new HtmlTableCell();
				tdEmpty.Attributes.Add("dropstate","dropcategory");
				r.Cells.Add(tdEmpty);
				t.Rows.Add(r);

				foreach(XmlNode dr in CategoryList)
				{
					r = new HtmlTableRow();
					// Categories named home, in any letter case, are skipped along with their
					// actions.
					if(dr.Attributes.Item(0).Value.ToString().ToLower() != "home")
					{
						tdApp = new HtmlTableCell();
						imgApp = new HtmlImage();
						imgApp.Src="../Images/white-closed.png";
						// The image ID is the category ID plus _Image. Its onclick passes the
						// category ID with spaces intact, for example clickCategory('Sales☺7☺My
						// Reports').
						imgApp.ID=ApplicationName+separatorValue.ToString()+ dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString() + "_Image";
						imgApp.Attributes.Add("onclick","clickCategory('"+ ApplicationName + separatorValue.ToString() + dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString() + "');");
						tdApp.Controls.Add(imgApp);
						tdApp.Style.Add("width","5px");
						r.Cells.Add(tdApp);

						tdApp = new HtmlTableCell();
						tdApp.ID=ApplicationName+separatorValue.ToString()+ dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString();
						tdApp.InnerHtml =dr.Attributes.Item(0).Value.ToString();
						tdApp.Attributes.Add("class","normalItem");
						r.Cells.Add(tdApp);
						// For example, the row ID is Sales☺7☺My~Reports☺row, which shares its
						// prefix with the action row that ListActions names
						// Sales☺7☺My~Reports☺tbl.
						r.ID=tdApp.ID.Replace(' ','~') + separatorValue.ToString() + "row";// Tilde is used instead of space
						t.Rows.Add(r);
                      
						r = new HtmlTableRow();
						tdEmpty = new HtmlTableCell();
						r.Cells.Add(tdEmpty);

						// Called before the spacer row r is added, so the hidden action row lands
						// directly under its category row and the spacer follows it. Each category
						// therefore yields category, actions, spacer.
						ListActions(dr.SelectNodes("Action"),tdApp.ID,ApplicationOwner,t);
						localCategory =  dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString()+ "|";									

						tdEmpty = new HtmlTableCell();
						tdEmpty.Attributes.Add("dropstate","dropcategory");
						r.Cells.Add(tdEmpty);
						t.Rows.Add(r);
					}
				}

				hgc.Controls.Add(t);

				HtmlTableRow tr = new HtmlTableRow();
				HtmlTableCell td = new HtmlTableCell();
				td.Controls.Add(hgc);

				tr.Cells.Add(td);
				// Unlike the application page, this container row is not hidden, so the tree shows
				// as soon as the page loads.
				tr.ID=ApplicationName+separatorValue.ToString()+ SMID;
				CategoryTable.Rows.Add(tr);
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"Application","ListCategories",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Appends to the caller's category table instead of a page-level table, so each category's
		/// actions sit right beside it. Each action needs name, id and desc attributes, and actions
		/// named XXX are skipped.
		/// </summary>
		private void ListActions(XmlNodeList ActionList, string CategoryName, bool ApplicationOwner, HtmlTable CurrentCategoryTable)
		{
			try
			{					
				HtmlTable t = new HtmlTable();
				t.Width="100%";

				HtmlGenericControl hgc=new HtmlGenericControl();
				HtmlTableRow tr= new HtmlTableRow();
				HtmlTableCell td = new HtmlTableCell();
				HtmlTableCell tdEmpty = new HtmlTableCell();

				string ActionID = "0";
				string ActionName = "";
				
				// Spaces become ~ so action IDs and the block row ID match the category row's ~
				// form.
				CategoryName = CategoryName.Replace(" ","~");

				tr = new HtmlTableRow();
				tdEmpty = new HtmlTableCell();
				tdEmpty.Attributes.Add("dropstate","dropaction");
				tr.Cells.Add(tdEmpty);
				t.Rows.Add(tr);
				foreach(XmlNode dr in ActionList)
				{
					ActionName = dr.Attributes.GetNamedItem("name").Value.ToString();
					if(ActionName != "XXX")
					{
					if(dr.Attributes.GetNamedItem("id").Value != null)
					{
						ActionID= dr.Attributes.GetNamedItem("id").Value.ToString() + separatorValue.ToString() + CategoryName;
					}

					tr = new HtmlTableRow();
					td = new HtmlTableCell();
					
					td = new HtmlTableCell();
					td.ID = ActionID;
					td.Style.Add("width","50%");
					td.InnerHtml =ActionName;
					
					if(dr.Attributes.GetNamedItem("Private") != null)
					{
						td.Attributes.Add("Private",dr.Attributes.GetNamedItem("Private").Value.ToString());
					}
					td.Attributes.Add("alt",dr.Attributes.GetNamedItem("desc").Value.ToString());
					td.Attributes.Add("class","normalItem");
					td.Attributes.Add("onclick","clickAction(event);");
					
					// Only the first Page child is read. pagename is added only when present,
					// while categoryurl is always added and is empty when the Page child or its
					// attribute is missing.
					XmlNode PageDetails = dr.SelectNodes("Page").Item(0);
					if(PageDetails != null)
					{
						if (PageDetails.Attributes.GetNamedItem("pagename") != null)
						{
							string PageName = PageDetails.Attributes.GetNamedItem("pagename").Value.ToString();
							td.Attributes.Add("pagename",PageName);
						}
					}

					string categoryUrl="";
					if(PageDetails != null)
					{
						if (PageDetails.Attributes.GetNamedItem("categoryurl") != null)
						{
							categoryUrl= PageDetails.Attributes.GetNamedItem("categoryurl").Value.ToString();
						}

					}
					td.Attributes.Add("categoryurl",categoryUrl);

					tr.Cells.Add(td);
					t.Rows.Add(tr);
					tr = new HtmlTableRow();
					tdEmpty = new HtmlTableCell();
					tdEmpty.Attributes.Add("dropstate","dropaction");
					tr.Cells.Add(tdEmpty);
					t.Rows.Add(tr);
					}
				}
				td = new HtmlTableCell();
				tr = new HtmlTableRow();
				tdEmpty = new HtmlTableCell();

				// This 5px blank cell sits under the expand-image column, so the action table
				// lines up under the category name.
				tdEmpty.Style.Add("width","5px");
				tr.Cells.Add(tdEmpty);
				td.Controls.Add(t);
				tr.Cells.Add(td);
				tr.Style.Add("display","none");
				// The row starts hidden, with an ID such as Sales☺7☺My~Reports☺tbl built from the
				// ~ form of the category ID.
				tr.ID=CategoryName + separatorValue.ToString() + "tbl";
				CurrentCategoryTable.Rows.Add(tr);
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"Application","ListActions",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
			}
		}
	}
}
