/*
 * Serves the SmartObject designer's AJAX requests. It reads a "method" value and runs one
 * SmartObjectDesigner operation for it, then writes the result as XML, or as plain text after a
 * save. The constructor sets up lazily created management, category, designer-client, framework
 * and designer wrappers around one shared management-server connection, and hands them to a data
 * helper that only the LoadData case uses. Each request opens a designer over that connection and
 * runs a single case. Any exception becomes an error payload. The finally block then releases the
 * management connection and disposes the data helper.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.SmartObjects.ObjectModel;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Management;
using BaseAPI = SourceCode.Hosting.Client.BaseAPI.BaseAPI;

namespace SourceCode.Forms.SmartObjects
{
  [Forms.Controls.Web.SDK.Attributes.ValidateAntiXSRFToken]
  [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
  public class AJAXcall : IHttpHandler
  {
    /// <summary>
    /// Created on first access to Value. The category helper and designer factories below also read
    /// it, so they all share one management-server connection, which ProcessRequest releases in its
    /// finally block.
    /// </summary>
    private readonly Lazy<ISmartObjectManager> _managementServer;
    private ISmartObjectDataHelper _smartObjectDataHelper;

    public AJAXcall()
    {
      _managementServer = new Lazy<ISmartObjectManager>(() => new ObjectModel.SmartObjectManager(ConnectionClass.GetSmartObjectManager()));
      // Builds the category helper on the shared management server's connection instead of opening
      // a new one, so forcing this Lazy also forces _managementServer.
      var categoryHelper = new Lazy<ICategoryHelper>(() => new ObjectModel.CategoryHelper(ConnectionClass.GetCategoryHelper(((BaseAPI)_managementServer.Value.ManagementServer).Connection)));
      var designerClient = new Lazy<IWebDesignerClient>(() => new ObjectModel.WebDesignerClient(ConnectionClass.GetWebDesignerClient()));
      var designerFramework = new Lazy<IDesignerFramework>(() => new ObjectModel.DesignerFramework(new AppFramework.DesignerFramework()));
      var smartObjecDesigner = new Lazy<ISmartObjectDesigner>(() => new ObjectModel.SmartObjectDesigner(new AppFramework.SmartObjectDesigner(_managementServer.Value.ManagementServer)));
      // None of these lazily built services exists yet; each connects only when the data helper
      // first reads its Value.
      _smartObjectDataHelper = new SmartObjectDataHelper(categoryHelper, _managementServer, designerClient, designerFramework, smartObjecDesigner);
    }

    /// <summary>
    /// Lets a caller supply the data helper directly; only _smartObjectDataHelper is assigned here.
    /// </summary>
    internal AJAXcall(ISmartObjectDataHelper smartObjectDataHelper)
    {
      _smartObjectDataHelper = smartObjectDataHelper;
    }

    public void ProcessRequest(HttpContext context)
    {
      string result = "";
      SmartObjectManagementServer management = null;

      // XML is the default type; saveSO switches to text/plain, and LoadData may set its own type
      // through its callback.
      context.Response.ContentType = "text/xml";
      try
      {
        // This first access opens the management-server connection that the finally block cleans
        // up.
        management = _managementServer.Value.ManagementServer;

        // create a new instance of the SmartObjectDesigner class
        using (AppFramework.SmartObjectDesigner sod = new AppFramework.SmartObjectDesigner(management))
        {
          // Each parameter is read from the posted form first, and from the query string only when
          // the form lacks it. A missing or unknown method matches no case, so result stays empty.
          string method = context.Request.Form["method"] != null ? context.Request.Form["method"] : context.Request.QueryString["method"];
          switch (method)
          {
            // gets all service instances and if an instance is set in the svcguid request paramater, it 
            // will load up the svc objects under that svc instance.
            case "loadSvcRoot":
              Guid? selSI = null;
              string sSI = context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"];
              // An empty or absent svcguid leaves selSI null, so only the bare instance list is
              // returned. A malformed value makes the Guid constructor throw into the catch below.
              if (!string.IsNullOrEmpty(sSI))
              {
                selSI = new Guid(sSI);
              }

              string selSvcObj = context.Request.Form["svcobj"] != null ? context.Request.Form["svcobj"] : context.Request.QueryString["svcobj"];
              string selMth = context.Request.Form["svcmtd"] != null ? context.Request.Form["svcmtd"] : context.Request.QueryString["svcmtd"];

              result = sod.GetServiceInstances();
              XmlDocument sir = XmlHelper.CreateXmlDocument(sod.GetServiceInstances());
              XmlNode sirnode;
              XmlDocument temp = new XmlDocument();
              if (selSI != null)
              {
                // The Guid is formatted by its default ToString (lower-case, hyphenated), so the
                // instance attribute must use that same form to match.
                sirnode = sir.SelectSingleNode("//node[@instance='" + selSI + "']");

                if (sirnode != null)
                {
                  XmlHelper.LoadXmlDocument(temp, sod.GetServiceObjects(selSI.Value));
                  if (!string.IsNullOrEmpty(selSvcObj))
                  {
                    // The instance is marked open only when a service object is also requested, so
                    // the tree expands toward the object being selected.
                    XmlAttribute open = sir.CreateAttribute("open");
                    open.Value = "true";
                    sirnode.Attributes.Append(open);
                  }

                  foreach (XmlNode node in temp.SelectNodes("//node"))
                  {
                    // Nodes in temp belong to another document, so they must be imported, deeply
                    // with their children, before they can be appended here.
                    sirnode.AppendChild(sirnode.OwnerDocument.ImportNode(node, true));
                  }
                }
              }

              if (selSI != null && !String.IsNullOrEmpty(selSvcObj))
              {
                // The encoded value goes in without surrounding quotes, so XPathParameterEncode
                // must produce a complete XPath string literal. The search covers the whole tree,
                // so the first node with that text is used.
                sirnode = sir.SelectSingleNode("//node[@text=" + XmlHelper.XPathParameterEncode(selSvcObj) + "]"); // This is in turn hooked onto the end of service object you just fetch above node
                if (sirnode != null)
                {
                  XmlHelper.LoadXmlDocument(temp, sod.GetServiceObjectMethod(selSI.Value, selSvcObj));
                  if (!string.IsNullOrEmpty(selMth))
                  {
                    XmlAttribute open = sir.CreateAttribute("open");
                    open.Value = "true";
                    sirnode.Attributes.Append(open);
                  }

                  foreach (XmlNode node in temp.SelectNodes("//node"))
                  {
                    sirnode.AppendChild(sirnode.OwnerDocument.ImportNode(node, true));
                  }
                }
              }

              XmlNode selectedNode;
              // Example: svcguid=G, svcobj=Orders, svcmtd=List marks the List node under Orders
              // under instance G. Without svcmtd, the Orders node is marked. Without svcobj,
              // nothing is marked selected.
              if (selSI != null && !String.IsNullOrEmpty(selSvcObj) && !String.IsNullOrEmpty(selMth))
              {
                selectedNode = sir.SelectSingleNode("//node[@instance='" + selSI + "']/node[@text=" + XmlHelper.XPathParameterEncode(selSvcObj) + "]/node[@text=" + XmlHelper.XPathParameterEncode(selMth) + "]");
              }
              else if (selSI != null && !String.IsNullOrEmpty(selSvcObj) && String.IsNullOrEmpty(selMth))
              {
                selectedNode = sir.SelectSingleNode("//node[@instance='" + selSI + "']/node[@text=" + XmlHelper.XPathParameterEncode(selSvcObj) + "]");
              }
              else
              {
                selectedNode = null;
              }

              if (selectedNode != null)
              {
                if (!String.IsNullOrEmpty(selSvcObj))
                {
                  XmlAttribute selected = sir.CreateAttribute("selected");
                  selected.Value = "true";
                  selectedNode.Attributes.Append(selected);
                }
              }
              // Only the root element's markup is returned, without any XML declaration.
              result = sir.DocumentElement.OuterXml;
              break;

            // gets the selected default object using the soname set in the soname request paramater.
            case "loadDefaultObject":
              string soname = context.Request.Form["soname"] != null ? context.Request.Form["soname"] : context.Request.QueryString["soname"];
              result = sod.GetDefaultObjects(soname);
              break;

            // gets all the service objects of that selected svc instance.
            case "loadSvcObjects":
              Guid svcinstance = new Guid(context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"]);
              // Convert.ToBoolean turns a missing value into false and accepts true or false in
              // any letter case. Any other text throws FormatException, which ends in the error
              // payload.
              bool updateParent = Convert.ToBoolean(context.Request.Form["updateParent"] != null ? context.Request.Form["updateParent"] : context.Request.QueryString["updateParent"]);
              result = sod.GetServiceObjects(svcinstance, updateParent);
              break;

            case "loadSvcFolders":
              Guid svcGuid = new Guid(context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"]);
              string folderName = context.Request.Form["folder"] != null ? context.Request.Form["folder"] : context.Request.QueryString["folder"];
              bool upParent = Convert.ToBoolean(context.Request.Form["updateParent"] != null ? context.Request.Form["updateParent"] : context.Request.QueryString["updateParent"]);
              result = sod.GetServiceFolderChildren(svcGuid, folderName, upParent);
              break;

            // gets the service methods, returns it in xml.
            case "loadSvcMethod":
              Guid soguid = new Guid(context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"]);
              string soobj = context.Request.Form["svcobj"] != null ? context.Request.Form["svcobj"] : context.Request.QueryString["svcobj"];
              bool updatePar = Convert.ToBoolean(context.Request.Form["updateParent"] != null ? context.Request.Form["updateParent"] : context.Request.QueryString["updateParent"]);
              result = sod.GetServiceObjectMethods(soguid, soobj, updatePar);
              break;

            case "loadSvcMethodDetails":
              string soguidD = context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"];
              string soobjD = context.Request.Form["svcobj"] != null ? context.Request.Form["svcobj"] : context.Request.QueryString["svcobj"];
              string somethod = context.Request.Form["svcmethod"] != null ? context.Request.Form["svcmethod"] : context.Request.QueryString["svcmethod"];
              result = sod.GetServiceMethodDetails(soguidD, soobjD, somethod);
              break;

            // get the details of the methods passed in the query string
            case "loadSvcMethodsDetails":
              string svcMethods = context.Request.Form["svcmethodsobj"] != null ? context.Request.Form["svcmethodsobj"] : context.Request.QueryString["svcmethodsobj"];

              result = sod.GetServiceMethodsDetails(svcMethods);
              break;

            // get a single service object, returns the Service Object xml
            case "loadSvcObjDetails":
              string svcguid = context.Request.Form["svcguid"] != null ? context.Request.Form["svcguid"] : context.Request.QueryString["svcguid"];
              string svcobj = context.Request.Form["svcobj"] != null ? context.Request.Form["svcobj"] : context.Request.QueryString["svcobj"];
              result = sod.GetServiceObjectDetails(svcguid, svcobj);
              break;

            // gets the smart box mappings containing all the methods and the parameter links.
            case "loadSmartBoxMappings":
              string svcmethodsmap = context.Request.Form["svcmethod"] != null ? context.Request.Form["svcmethod"] : context.Request.QueryString["svcmethod"];
              string props = context.Request.Form["props"] != null ? context.Request.Form["props"] : context.Request.QueryString["props"];

              result = sod.GetSmartBoxMappings(svcmethodsmap, props);
              break;

            // load associated smartobject
            case "loadAssocSO":
              // Reads guid from the form only. Guid.Parse throws on a missing or malformed value,
              // and that is reported through the catch block.
              result = sod.LoadAssocSo(Guid.Parse(context.Request.Form["guid"]));
              break;

            // gets all the properties of the selected Smartobject and creates the Smart Object. It uses the svc guid and the svc object
            // name of the selected svc object. It returns the guid@name@active? for use later.
            case "saveSO":
              // must have facility to update existing SMO
              var isEditing = context.Request.Form.GetValue<bool>("isEditing");
              var isSimpleSO = context.Request.Form.GetValue<bool>("isSimpleSO");
              var isProcessSO = context.Request.Form.GetValue<bool>("isProcessSO");
              var soGuid = context.Request.Form.GetValue<Guid>("guid");
              var soXml = context.Request.Form["soXml"];
              XmlDocument soDoc = new XmlDocument();
              XmlHelper.LoadXmlDocument(soDoc, soXml);
              // If the posted XML has no Category element and its oldCategory attribute is empty
              // or the literal text undefined, a Category is added. Its text is a fixed prefix
              // followed by the current user's identity name.
              XmlNode cat = soDoc.DocumentElement.SelectSingleNode("Category");
              if (cat == null && (string.IsNullOrEmpty(soDoc.DocumentElement.GetAttribute("oldCategory")) ||
                  soDoc.DocumentElement.GetAttribute("oldCategory") == "undefined"))
              {
                if (cat == null)
                {
                  cat = soDoc.CreateElement("Category");
                  soDoc.DocumentElement.AppendChild(cat);
                }

                cat.InnerText = String.Concat("Personal\\CALRELIO:", context.User.Identity.Name);
                // Re-serialising is needed because the create and update calls below take soXml,
                // not soDoc; without it the added category would be lost.
                soXml = soDoc.OuterXml;
              }
              else if (cat != null && !string.IsNullOrEmpty(cat.Attributes["Catid"].Value))
              {
                var df = new AppFramework.DesignerFramework();
                // A category that carries an id is recorded among the user's recent categories.
                // int.Parse throws on a non-numeric Catid.
                df.UpdateRecentUserCategories(int.Parse(cat.Attributes["Catid"].Value));
              }

              // isEditing chooses create or update, and isSimpleSO chooses simple or composite,
              // giving four possible calls. Only the two updates use the posted guid.
              if (isEditing == false)
              {
                if (isSimpleSO == true)
                {
                  result = sod.CreateSimpleSO(
                    soXml
                    );
                }
                else
                {
                  result = sod.CreateCompositeSO(
                    soXml,
                    null
                    );
                }
              }
              else if (isSimpleSO == true)
              {
                result = sod.UpdateSimpleSO(
                  soGuid,
                  soXml,
                  null
                  );
              }
              else
              {
                result = sod.UpdateCompositeSO(
                  soGuid,
                  soXml
                  );
              }
              WebDesignerManagementServer webDesigner = ConnectionClass.GetWebDesignerClient();
              try
              {
                string workflowUrl = context.Request.Url.Scheme + "://" + context.Request.Url.Authority.ToString() + "/" + context.Request.Url.LocalPath.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[0] + "/Workflow";
                string providerName = "SmartForms";
                if (result != null)
                {
                  // Only the first @-separated field is passed on, and the linking step is skipped
                  // when result is null.
                  string[] so = result.Split(new char[] { '@' });

                  // isProcessSO decides whether the saved SmartObject is linked to or unlinked
                  // from the SmartForms provider, so each save with a result brings the link in
                  // line with the flag.
                  if (isProcessSO == true)
                  {
                    webDesigner.LinkSmartObject(so[0], providerName);
                  }
                  else
                  {
                    webDesigner.UnLinkSmartObject(so[0], providerName);
                  }
                }
              }
              finally
              {
                // The web designer connection is released even if linking throws; the exception
                // still reaches the outer catch.
                ConnectionClass.Cleanup((BaseAPI) webDesigner);
              }

              // This is reached only after a successful save. If an exception occurs first, the
              // error is written with the text/xml type.
              context.Response.ContentType = "text/plain";
              break;

            case "GetSOCategoryID":
              Guid soid = context.Request.Form.GetValue<Guid>("soid");
              result = sod.GetSOCategoryID(soid).ToString();
              break;

            case "CloneSmartObject":
              Guid cloneSOID = context.Request.Form.GetValue<Guid>("SOID");
              string cloneSOName = context.Request.Form["SOName"];
              int cloneCatergoryID = context.Request.Form.GetValue<int>("CategoryID");
              sod.CloneSmartObject(cloneSOID, cloneSOName, null, cloneCatergoryID);

              // true is returned only when cloning did not throw; a failure produces the error
              // payload instead.
              result = "true";
              break;

            case "RenameSO":
              // Uses the posted SOID when present, otherwise parses it from the query string.
              Guid renameSOID = context.Request.Form["SOID"] != null ? context.Request.Form.GetValue<Guid>("SOID") : context.Request.QueryString.GetValue<Guid>("SOID");
              string renameSOName = context.Request.Form["SOName"] != null ? context.Request.Form["SOName"] : context.Request.QueryString["SOName"];
              sod.RenameSmartObject(renameSOID, renameSOName);
              result = "<success></success>";
              break;

            case "LoadData":
              // The helper gets callbacks rather than the context. It reads the guid and catid
              // form values, maps paths, sets the content type and fetches global resources only
              // when it invokes them.
              result = _smartObjectDataHelper.LoadData(
                () => context.Request.Form["guid"],
                () => context.Request.Form["catid"],
                path => context.Server.MapPath(path),
                contentType => context.Response.ContentType = contentType,
                (groupName, itemName) => HttpContext.GetGlobalResourceObject(groupName, itemName).ToString()
              );
              break;
          }
        }
      }
      catch (Exception ex)
      {
        // A failure in any case, including a bad Guid or boolean, replaces result with an error
        // built from the exception, so the caller still receives a body.
        result = ExceptionHandler.BuildError(ex);
      }
      finally
      {
        // Runs after every request, whether it succeeded or not. The data helper is disposed here
        // as well, which fits a handler that IsReusable marks as single-use.
        ConnectionClass.Cleanup((BaseAPI) management);
        management = null;
        _smartObjectDataHelper.Dispose();
      }
      // Set after the switch so that every response, error payloads included, is sent as
      // uncacheable.
      context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
      context.Response.Write(result);
    }

    /// <summary>
    /// Returning false tells ASP.NET not to reuse this instance for another request.
    /// </summary>
    public bool IsReusable
    {
      get { return false; }
    }

  }
}
