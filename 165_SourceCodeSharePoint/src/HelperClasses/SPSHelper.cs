using System;
using System.Xml;
using System.Web;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.HelperClasses
{
	/// <summary>
	/// Summary description for SPSHelper.
	/// </summary>
	public class SPSHelper
	{
		#region Constructors
		private SPSHelper()
		{
		}
		#endregion

		#region Methods

		#region GetSiteURL
		/// <summary>
		/// Remove the Server portion of a Site URL and return the site URL as used in most SPS methods
		/// </summary>
		/// <param name="siteURL">The current site URL. This can be obtained by access SPWeb.ServerRelativeURL</param>
		/// <returns>The Site URL without the Server portion</returns>
		public static string GetSiteURL(string siteURL)
		{
			try
			{
				// Drops the first character, assumed to be the leading slash, so "/sites/a"
				// becomes "sites/a"; an empty string throws.
				siteURL = siteURL.Substring(1,siteURL.Length - 1);
				return siteURL.ToString();
			}
			catch (Exception ex)
			{
				ex.Message.ToString();
				throw;
			}
		}
		#endregion

		#region GetServerURLOnly
		/// <summary>
		/// Retrieves the Server URL from a fullSiteUrl
		/// Example: http://localhost/default.aspx results in http://localhost
		/// </summary>
		/// <param name="fullSiteUrl"></param>
		/// <returns></returns>
		public static string GetServerUrlOnly(string fullSiteUrl)
		{
			string returnURL;
			try
			{
				string[] urls = fullSiteUrl.Split('/');
				// Takes the host segment after "//" and always prefixes http, so an https address
				// comes back as http; a URL with fewer than three segments throws and is rewrapped
				// below.
				returnURL = HttpUtility.UrlDecode("http://" + urls.GetValue(2).ToString());
			}
			catch (Exception e)
			{
				throw new Exception("Method: GetServerUrlOnly; Error: " + e.Message);
			}
			return returnURL;
		}
		#endregion

		#region GetFileDetailsFromK2
		/// <summary>
		/// Create FileCollection from a XML string of documents added by K2 in the K2LinkDocument method
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static FileCollection GetFileDetailsFromK2(string xml, SPWeb spWeb)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// No resolver, so external DTDs and entities in the supplied XML are not fetched.
				xmlDoc.XmlResolver = null;
				SPFile spFile = null;
				xmlDoc.LoadXml(xml);
				// Every document element at any depth becomes a file; unknown child elements are
				// ignored and missing ones leave their fields null.
				XmlNodeList documentNodeList = xmlDoc.SelectNodes("//document");
				FileCollection files = new FileCollection();
				foreach (XmlNode documentNode in documentNodeList)
				{
					File file = new File();
					foreach(XmlNode childNode in documentNode.ChildNodes)
					{
						switch (childNode.Name.ToLower())
						{
							case "server":
								file.ServerUrl = childNode.InnerText;
								break;
							case "site":
								file.SiteUrl = childNode.InnerText;
								break;
							case "folder":
								file.Folder = childNode.InnerText;
								break;
							case "docname":
								file.FileName = childNode.InnerText;
								break;
							case "filefullurl":
								file.FileFullURL = childNode.InnerText;
								break;
						}
					}
					//Get image
					file.FolderAndFileURL = file.Folder + "/" + file.FileName;
					spFile = spWeb.GetFile(file.FolderAndFileURL);
					// IconUrl is read before the Exists check, so a missing file still gets an
					// icon.
					file.Image = spFile.IconUrl;

					//Retrieve the K2WorkflowData from list
					// Not implementing SPQuery due to a bug in SharePoint :((
					// When sorting on File Name and trying to cast SPListItem.File to SPFile a NullReferenceException occurs
					// Instead, need to loop trough items in the list
					
					if (spFile.Exists)
					{
						SPList list = spFile.Item.ParentList;
						// Scans every item in the library for the item whose file URL matches the
						// document, so same-named files in other folders are not taken.
						foreach (SPListItem currentItem in list.Items)
						{
							if (currentItem.File != null && currentItem.File.Url == spFile.Url)
							{
								spFile = currentItem.File;
								//Get the fields for the list item
								foreach (SPField field in currentItem.Fields)
								{
									// The field is checked by title but read by internal name;
									// both must be K2WorkflowData for the value to load.
									if (field.Title == "K2WorkflowData")
										if (currentItem["K2WorkflowData"] != null)
											file.WorkflowDataXml = HttpUtility.HtmlDecode(currentItem["K2WorkflowData"].ToString());
								}
								break;
							}
						}
					}
					// Add drops entries whose site, folder and name repeat an earlier document,
					// and throws if any of those three is null.
					files.Add(file);
				}
				return files;
			}
			catch (Exception e)
			{
				e.Message.ToString();
				throw;
			}
		}
		#endregion

		public static FileCollection GetFilesFromList(SPWeb spWeb, SPList spList)
		{
			try
			{
				FileCollection files = new FileCollection();
				SPFile spFile = null;

				foreach (SPListItem spListItem in spList.Items)
				{
					// Items without a file, such as folders, are skipped.
					if (spListItem.File != null)
					{
						spFile = spListItem.File;
						File file = new File();
						file.FileName = spFile.Name;
						file.FolderAndFileURL = spFile.Url;
                        // Every file gets the folder it is actually stored in, so same-named
                        // files in different subfolders stay separate entries in Add.
                        file.Folder = spFile.ParentFolder.Url;
						file.SiteUrl = GetSiteURL(spList.ParentWeb.ServerRelativeUrl);
						file.ServerUrl = GetServerUrlOnly(spList.ParentWeb.Url);
						file.FileFullURL = spList.ParentWeb.Url + "/" + spFile.Url;
						file.ID = spFile.Item.ID;

						//Determine if on the ReportViewer site viewing workflow report or help page
						//Then load specific SPList field
						//Not done this way globally, since should be able to save Workflow Report AND Workflow Data XML
						string dataStr = "";
						// Pages whose URL contains WorkflowReport.aspx load report data instead;
						// IndexOf > 0 excludes a match at position zero, which a full URL never
						// has.
						if (HttpContext.Current.Request.Url.ToString().IndexOf("WorkflowReport.aspx") > 0)
						{
							//From SharePoint Dashboard Site
							dataStr = "K2ReportData";
						}
						else
						{
							dataStr = "K2WorkflowData";
						}

						// Throws if the list lacks the chosen field, not just when the value is
						// empty.
						if (spListItem[dataStr] != null)
						{
							file.WorkflowDataXml = HttpUtility.HtmlDecode(spListItem[dataStr].ToString());
						}
						files.Add(file);
					}
				}
				return files;
			}
			catch (Exception e)
			{
				e.Message.ToString();
				throw;
			}
		}

		#endregion
	}
}
