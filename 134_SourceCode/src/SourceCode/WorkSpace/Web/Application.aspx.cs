/*
 * Builds the application administration view from the session user's site map XML.
 * ListApplications adds a clickable row per Application to ApplicationTable, ListCategories adds a
 * hidden block of draggable category cells per application to CategoryTable, and ListActions adds
 * a hidden block of draggable action cells per category to ActionTable. The three tables are
 * linked only through element IDs built by joining XML values with separatorValue, so changing an
 * ID format here changes what the page's script receives. Spacer rows marked dropcategory or
 * dropaction sit before the first item and after every item. Each method logs its exception under
 * its own name and rethrows it, so one failure is logged at each level it passes through.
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
	public partial class Administration_Application : BaseForm
	{
		SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework mnu = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
		/// <summary>
		/// Joins the parts of every generated ID. For example, an application whose second
		/// attribute is Sales and whose AppSiteMap ID is 3 gets the cell ID App☺Sales☺3.
		/// </summary>
		private char separatorValue = '☺';

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Response.Redirect("ApplicationWizard.aspx",true);

			try
			{
				ClientScriptManager css = this.Page.ClientScript;

				css.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);
				css.RegisterClientScriptInclude("ApplicationAdmin", "../Script/ApplicationAdmin.js?v=" + Common.FileVersion);

				TransformResourceToJSVar("Generic");

				XmlDocument ApplicationList = new XmlDocument();
				// Needs a user name in session; a missing entry throws here and is logged and
				// rethrown. An empty site map string skips all listing, so no rows are generated.
				string mnuScript = mnu.GetOwnerApplicationSiteMap(Session["_globalUser"].ToString());
				if(mnuScript.Length>0)
				{
					ApplicationList.LoadXml(mnuScript);
					if(ApplicationList.ChildNodes.Count>0)
					{
						// GetElementsByTagName collects Application elements at any depth, not
						// only direct children of the root.
						ListApplications(ApplicationList.GetElementsByTagName("Application"));
					}
				}
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"Application","Page_Load",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Reads Application attributes by position, not by name. Item 0 is the displayed text,
		/// item 1 is the application key used in every ID, and items 2 and 3, when present, become
		/// the description and published attributes. The first AppSiteMap child supplies the site
		/// map ID in attribute 0 and the owner flag in attribute 1.
		/// </summary>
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
				// Leading blank row before the first application; each application row is then
				// followed by its own blank row.
				ApplicationTable.Rows.Add(trApp);
				foreach(XmlNode dr in ApplicationList)
				{
					// Owner only when AppSiteMap has a second attribute whose value is anything
					// other than "0". An Application with no AppSiteMap child throws here and ends
					// the whole listing through the catch.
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
					// The part after App☺ matches the ID that ListCategories gives this
					// application's hidden CategoryTable row, which is key☺siteMapID.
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
					ApplicationTable.Rows.Add(trApp);


					trApp = new HtmlTableRow();
					tdAppEmpty = new HtmlTableCell();
					trApp.Cells.Add(tdAppEmpty);
					ApplicationTable.Rows.Add(trApp);
					if(i==0)
						ListCategories(dr.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"),AppSiteMapID,dr.Attributes.Item(1).Value.ToString(),true,false,ApplicationOwner);
					else
						ListCategories(dr.SelectNodes("AppSiteMap/Sitemapxml/SiteMap/Category"),AppSiteMapID,dr.Attributes.Item(1).Value.ToString(),false,false,ApplicationOwner);
					i++;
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
		/// Adds one hidden row to CategoryTable holding a nested table: a dropcategory spacer, then
		/// a draggable cell and another spacer for each category, so N categories give 2N+1 rows.
		/// </summary>
		private void ListCategories(XmlNodeList CategoryList, string SMID, string ApplicationName,bool DisplayItem, bool DefaultCat, bool ApplicationOwner)
		{
			try
			{	
				HtmlGenericControl hgc=new HtmlGenericControl();
				hgc.TagName="Div";
				HtmlTableCell tdApp , tdDrop;	
				string localCategory="";
				HtmlTable t = new HtmlTable();
				HtmlTableRow r = new HtmlTableRow();
				t.Width="100%";
				tdDrop = new HtmlTableCell();
				tdDrop.Attributes.Add("dropstate","dropcategory");
				r.Cells.Add(tdDrop);
				t.Rows.Add(r);

				foreach(XmlNode dr in CategoryList)
				{
					r = new HtmlTableRow();
					// Categories whose first attribute is home, in any letter case, are left out
					// together with their actions.
					if(dr.Attributes.Item(0).Value.ToString().ToLower() != "home")
					{
						tdApp = new HtmlTableCell();
						// Category cell ID is appKey☺attr1☺name, for example Sales☺7☺My Reports.
						// It keeps its spaces, while ListActions turns them into ~ in its own IDs.
						tdApp.ID=ApplicationName+separatorValue.ToString()+ dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString();
						tdApp.InnerHtml =dr.Attributes.Item(0).Value.ToString();
						tdApp.Attributes.Add("class","normalItem");
						tdApp.Attributes.Add("onmousedown","startDragCategory(event);");
						tdApp.Attributes.Add("dropstate","movecategory");
						r.Cells.Add(tdApp);
						t.Rows.Add(r);

						r = new HtmlTableRow();
						tdDrop = new HtmlTableCell();
						tdDrop.Attributes.Add("dropstate","dropcategory");
						r.Cells.Add(tdDrop);
						t.Rows.Add(r);

						// Called after the category cell ID is set, because that ID is the prefix
						// of every action ID and of the action block's row ID.
						ListActions(dr.SelectNodes("Action"),tdApp.ID,ApplicationOwner);
                        localCategory =  dr.Attributes.Item(1).Value.ToString() + separatorValue.ToString() + dr.Attributes.Item(0).Value.ToString()+ "|";									
					}
				}
				hgc.Controls.Add(t);

				HtmlTableRow tr = new HtmlTableRow();
				HtmlTableCell td = new HtmlTableCell();
				td.Controls.Add(hgc);
				tr.Cells.Add(td);
				// This is the same key☺siteMapID pair that ListApplications puts after App☺ in the
				// application cell ID.
				tr.ID=ApplicationName+separatorValue.ToString()+ SMID;
				tr.Style.Add("display","none");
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
		/// Adds one hidden row per category to ActionTable. The row holds a nested table of action
		/// cells interleaved with dropaction spacers, and each action has a hidden input with its
		/// target URL.
		/// </summary>
		private void ListActions(XmlNodeList ActionList, string CategoryName, bool ApplicationOwner)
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
				
				// Spaces become ~ in every ID built here. Sales☺7☺My Reports gives the block row
				// ID Sales☺7☺My~Reports☺tbl, and action id 12 gives the cell ID
				// 12☺Sales☺7☺My~Reports.
				CategoryName = CategoryName.Replace(" ","~");

				tr = new HtmlTableRow();
				tdEmpty = new HtmlTableCell();
				tdEmpty.Attributes.Add("dropstate","dropaction");
				tr.Cells.Add(tdEmpty);
				t.Rows.Add(tr);
				foreach(XmlNode dr in ActionList)
				{
					// Each listed action needs name, id and desc attributes; Private is optional
					// and is copied only when present.
					ActionName = dr.Attributes.GetNamedItem("name").Value.ToString();
					// An action named XXX gets no cell, no spacer and no URL input.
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
					td.InnerHtml =ActionName;
					if(dr.Attributes.GetNamedItem("Private") != null)
					{
						td.Attributes.Add("Private",dr.Attributes.GetNamedItem("Private").Value.ToString());
					}
					td.Attributes.Add("alt",dr.Attributes.GetNamedItem("desc").Value.ToString());
					td.Attributes.Add("class","normalItem");
					td.Attributes.Add("onmousedown","startDragAction(event);");

					tr.Cells.Add(td);
					td = new HtmlTableCell();
					
					HtmlInputHidden hd = new HtmlInputHidden();
					XmlNode urlVal= dr.Attributes.GetNamedItem("url");
					// The hidden input's ID is the action ID plus ☺ActtblURL, which ties it to the
					// action cell in the same row.
					hd.ID=ActionID+ separatorValue.ToString() +"ActtblURL";																																			
					string siteURL= "../PageDesigner/PageDesigner.aspx?PageID=";		
					// A non-empty url attribute wins. Otherwise pageid is appended to the page
					// designer URL. With neither attribute, the designer URL keeps an empty
					// PageID.
					if (urlVal != null && urlVal.Value.Length > 0)
					{
						siteURL =  urlVal.Value.ToString();
					}
					else
					{
						if (dr.Attributes.GetNamedItem("pageid") != null)
						{
							siteURL = siteURL+ dr.Attributes.GetNamedItem("pageid").Value;
						}
					}
					// UrlPathEncode escapes characters such as spaces, so ../My Page.aspx becomes
					// ../My%20Page.aspx.
					hd.Value =Server.UrlPathEncode(siteURL); 
					td.Controls.Add(hd);      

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
				td.Controls.Add(t);
				
				tr.Cells.Add(td);
				tr.Style.Add("display","none");
				tr.ID=CategoryName + separatorValue.ToString() + "tbl";
				ActionTable.Rows.Add(tr);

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
