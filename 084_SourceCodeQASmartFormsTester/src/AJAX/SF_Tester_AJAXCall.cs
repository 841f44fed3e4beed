/*
 * Serves AJAX requests from a SmartForms testing client. ProcessRequest reads a "method" name from
 * the form body or query string, passes it to one private handler, and writes that handler's
 * string back as the response body. Some handlers read form, view and control definitions through
 * ConnectionClass.GetFormsManager() and turn them into HTML option fragments; the client then
 * calls back with the guid or instance ID carried in those options. Other handlers read and write
 * tests, suites, plans and test cases as SmartObjects through PrepareSmartObject and the Execute
 * helpers, and each of those opens its own connection via GetServer. Export methods build XML
 * files that the import methods read back, matching suites and plans by display name rather than
 * by ID.
 */
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.QA.SmartFormsTester.Exceptions;
using SourceCode.QA.SmartFormsTester.Helpers;
using SourceCode.QA.SmartFormsTester.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using Frame = SourceCode.QA.SmartFormsTester.Objects.Frame;

namespace SourceCode.QA.SmartFormsTester.AJAX
{
  [ClientAjaxHandler("SFTester.handler")]
  public class SF_Tester_AJAXCall : IHttpHandler
  {
    /// <summary>
    /// Shared by every request this instance serves, since IsReusable returns true. It provides
    /// resource loading, HTML encoding, XPath literal escaping and character stripping to all the
    /// handlers below.
    /// </summary>
    Helper helper = new Helper();

    /// <summary>
    /// Control types left out of every control list. A control's Type attribute is lowercased and
    /// followed by ";" before it is looked up here, so "Label" becomes "label;" and is skipped,
    /// while a type not listed stays in the output.
    /// </summary>
    private const string filterControls = "cell; listtable; view; section; toolbartable; row; column; label; content; form; area; areaitem; radiobuttongroup;";
    /// <summary>
    /// Returns true, so the host may reuse one instance for many requests. Handlers keep their
    /// per-call data in locals, and the helper field is the only instance state.
    /// </summary>
    public bool IsReusable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Picks the parameter source by HTTP verb, dispatches on the lowercased method name, and
    /// writes either the handler's result or a formatted error. The error goes into the response
    /// body, so the client reads failures from the same text channel as results.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
      var request = context.Request;
      // Only POST and GET fill this, from the form body and the query string respectively.
      NameValueCollection parameters = null;
      switch (request.HttpMethod)
      {
        case "POST":
          parameters = request.Form;
          break;
        case "GET":
          parameters = request.QueryString;
          break;
        default:
          break;
      }
      var response = context.Response;
      // "guid" and "state" are read once here because many handlers share them: guid names the
      // form or view being inspected, and state picks a rule state for subform and subview
      // lookups.
      var method = parameters["method"];
      var sGuid = parameters["guid"];
      var sState = parameters["state"];

      // Every handler returns a string, whether an HTML option fragment, a JSON array or a bare
      // ID, so one content type is set for all of them.
      response.ContentType = "text";

      string output = "";

      try
      {
        // Matching is case-insensitive through ToLowerInvariant, so a client name such as
        // "getCustomViewControls" lands on the lowercase case label. Several names share one
        // handler; the custom and non-custom variants differ only on the client side.
        switch (method.ToLowerInvariant())
        {
          case "getcontrolproperties":
            output = GetControlProperties(parameters["type"]);
            break;
          case "getformname":
            output = GetFormName(sGuid);
            break;
          case "getviewcontrols":
          case "getcustomviewcontrols":
            output = GetViewControls(sGuid, parameters["context"]);
            break;
          case "getsubviewcontrols":
          case "getcustomviewsubviewcontrols":
          case "getcustomformsubviewcontrols":
            output = GetSubviewControls(sGuid);
            break;
          case "getsubformcontrols":
          case "getcustomviewsubformcontrols":
          case "getcustomformsubformcontrols":
          case "getassertionsubformcontrols":
          case "getformcontrols":
          case "getcustomformcontrols":
            output = GetFormControls(sGuid, parameters["context"]);
            break;
          case "getsubformviewcontrols":
          case "getcustomviewsubformviewcontrols":
          case "getcustomformsubformviewcontrols":
            output = GetSubformViewControls(sGuid, parameters["instanceID"]);
            break;
          case "gettestcases":
            output = GetTestCases(parameters["xml"], parameters["testPlan"], parameters["testSuite"]);
            break;
          case "gettestplans":
            output = GetTestPlans(parameters["xml"]);
            break;
          case "gettestcasesuites":
            output = GetTestCaseSuites(parameters["xml"], parameters["testPlan"]);
            break;
          case "gettests":
            output = GetTests(parameters["testSuiteID"], parameters["testID"]);
            break;
          case "gettestscript":
            output = GetTestScript(parameters["testID"]);
            break;
          case "gettestsuites":
            output = GetTestSuites();
            break;
          case "gettestxml":
            output = GetTestXml(parameters["id"]);
            break;
          case "passtestcase":
            output = PassTestCase(parameters["xml"], parameters["id"], parameters["testPlan"], parameters["testSuite"], parameters["url"]);
            break;
          case "failtestcase":
            output = FailTestCase(parameters["xml"], parameters["id"], parameters["testPlan"], parameters["testSuite"], parameters["url"]);
            break;
          case "createbug":
            output = CreateBug(parameters["xml"], parameters["title"], parameters["message"], parameters["link"]);
            break;
          case "saveastest":
            output = SaveAsTest(parameters["name"], parameters["description"], parameters["value"], parameters["script"], parameters["testSuite"]);
            break;
          case "savetest":
            output = SaveTest(parameters["name"], parameters["description"], parameters["value"], parameters["script"], parameters["testSuite"], parameters["id"]);
            break;
          case "deletetest":
            output = DeleteTest(parameters["id"]);
            break;
          case "getcontextoptions":
            output = GetContextOptions(sGuid, parameters["type"]);
            break;
          case "getmaincontextoptions":
            output = GetMainContextOptions(parameters["type"]);
            break;
          case "getcomparisonoptions":
            output = GetComparisonOptions(parameters["assertion"], parameters["type"]);
            break;
          case "getmainassertioncontexts":
            output = GetMainAssertionContexts(parameters["type"]);
            break;
          case "getassertioncontexts":
            output = GetAssertionContexts(sGuid, parameters["type"]);
            break;
          case "getsubviews":
          case "getcustomsubviews":
            output = GetSubviews(sGuid, "", sState);
            break;
          case "getsubviewsforassertions":
          case "getcustomsubviewsforassertions":
            output = GetSubviews(sGuid, "assertion", sState);
            break;
          case "getsubviewsforcontrols":
          case "getcustomsubviewsforcontrols":
            output = GetSubviews(sGuid, "control", sState);
            break;
          case "getformviewsforcontrols":
          case "getcustomformviewsforcontrols":
            output = GetFormViewsForControls(sGuid);
            break;
          case "getformviewsforassertions":
          case "getcustomformviewsforassertions":
          case "getsubformviewsforassertions":
          case "getcustomsubformviewsforassertions":
            output = GetFormViewsForAssertions(sGuid);
            break;
          case "getformviewsforsubviewcontrols":
          case "getcustomformviewsforsubviewcontrols":
            output = GetFormViewsForSubviewControls(sGuid);
            break;
          case "getformviews":
          case "getcustomformviews":
            output = GetFormViews(sGuid, parameters["context"]);
            break;
          case "getsubformsforviewcontrols":
          case "getcustomsubformsforviewcontrols":
            output = GetSubformsForViewControls(sGuid, sState);
            break;
          case "getsubformsforviews":
          case "getcustomsubformsforviews":
            output = GetSubformsForViews(sGuid, sState);
            break;
          case "getassertionsubviews":
            output = GetAssertionSubviews(sGuid, sState);
            break;
          case "getassertionsubformsforcontrols":
            output = GetAssertionSubforms(sGuid, "Controls", sState);
            break;
          case "getsubforms":
          case "getcustomsubforms":
          case "getsubformsforcontrols":
          case "getcustomviewsubformsforcontrols":
          case "getcustomsubformsforcontrols":
            output = GetSubformsForControls(sGuid, sState);
            break;
          case "getassertionsubformviews":
            output = GetAssertionSubFormViews(sGuid, sState);
            break;
          case "getassertionsubformsforviews":
            output = GetAssertionSubforms(sGuid, "Views", sState);
            break;
          case "getcontrolpropertymethod":
            // These cases read from the HttpRequest indexer rather than from parameters, and that
            // indexer searches the query string, form, cookies and server variables in turn.
            output = GetControlPropertyMethod(request["type"]);
            break;
          case "getcontrolvaluemethod":
            output = GetControlValueMethod(request["type"]);
            break;
          case "getcontrolsetvaluemethod":
            output = GetControlSetValueMethod(request["type"]);
            break;
          case "getparameters":
            output = GetParameters(sGuid);
            break;
          case "getbreakcontexts":
            output = GetBreakContexts(request["frames"]);
            break;
          case "getbreaksubcontexts":
            output = GetBreakSubContexts(sGuid, request["subID"], request["type"]);
            break;
          case "getrules":
            // Rules are built by RulesHelper from the "objects" and "frames" values, and its
            // string goes out unchanged.
            var rulesHelper = new RulesHelper();
            output = rulesHelper.GetRules(request["objects"], request["frames"]);
            break;
          case "export":
            output = ExportTests(request["tests"]);
            break;
          case "import":
            output = ImportTests(request["file"]);
            break;
          case "importexampletests":
            output = ImportExampleTests();
            break;
          case "importexampletestcases":
            output = ImportExampleTestCases();
            break;
          case "exporttestcases":
            output = ExportTestCases(request["testCases"]);
            break;
          case "importtestcases":
            output = ImportTestCases(request["file"], request["user"]);
            break;
          default:
            // Unknown names throw here and land in the catch below, so the client gets an error
            // text rather than an empty body.
            throw new Exception("Unable to resolve method '" + method + "'");
        }
        if (response != null)
        {
          // A null result is written as "+", so a successful call never sends an empty body.
          response.Write(output ?? "+");
        }
      }
      catch (Exception ex)
      {
        // ExceptionHandler.ParseException turns the exception into the text the client receives.
        // This also covers exceptions that handlers rethrow with their own messages, such as
        // "Unable to retrieve contexts (...)".
        output = ExceptionHandler.ParseException(ex, ex.Message);
        context.Response.Write(output);
      }
    }

    /// <summary>
    /// Imports the sample tests from the ExampleTests.xml text that helper.GetResourceTextFile
    /// supplies. Passing includeSystem=true makes ImportTests take the string as raw XML, keep
    /// tests marked IsSystem, and judge duplicates by Name.
    /// </summary>
    private string ImportExampleTests()
    {
      var xml = helper.GetResourceTextFile("ExampleTests.xml");
      return ImportTests(xml, true);
    }

    /// <summary>
    /// Same as ImportExampleTests for test cases from ExampleTestCases.xml. Created_By is recorded
    /// as "System", and the raw XML is used without base64 decoding.
    /// </summary>
    private string ImportExampleTestCases()
    {
      var xml = helper.GetResourceTextFile("ExampleTestCases.xml");
      return ImportTestCases(xml, "System", true);
    }

    /// <summary>
    /// Connects the environment settings, then opens a new SmartObjectClientServer connection on
    /// the same connection string. The caller owns the returned server and must close
    /// server.Connection; the Execute helpers do that in finally blocks.
    /// </summary>
    public SmartObjectClientServer GetServer()
    {
      EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
      settings.ConnectToServer(settings.ConnectionString);

      SmartObjectClientServer server = new SmartObjectClientServer();
      server.CreateConnection().Open(settings.ConnectionString);

      return server;
    }

    /// <summary>
    /// Loads the SmartObject definition on a short-lived connection that is closed before return,
    /// so the object comes back detached from any open connection. It sets the one identifier
    /// property only when a name is given, then names the method to run. The Execute helpers open a
    /// second connection to run it.
    /// </summary>
    private SmartObject PrepareSmartObject(Guid guid, string method, string identifier = "", string identifierValue = "")
    {
      var server = GetServer();
      var smartObject = server.GetSmartObject(guid);
      server.Connection.Close();

      if (!string.IsNullOrEmpty(identifier))
      {
        smartObject.Properties[identifier].Value = identifierValue;
      }

      smartObject.MethodToExecute = method;

      return smartObject;
    }

    /// <summary>
    /// Dictionary form of the overload above: every key is written as a property value, so a filter
    /// such as {"Test_Plan": "2", "Test_Suite": "5"} narrows a GetList on both properties.
    /// </summary>
    private SmartObject PrepareSmartObject(Guid guid, string method, Dictionary<string, string> properties)
    {
      var server = GetServer();
      var smartObject = server.GetSmartObject(guid);
      server.Connection.Close();

      foreach (var kvp in properties)
      {
        smartObject.Properties[kvp.Key].Value = kvp.Value;
      }

      smartObject.MethodToExecute = method;

      return smartObject;
    }

    /// <summary>
    /// Runs a list method on a fresh connection. The finally block closes the connection on both
    /// success and failure, and the returned SmartObjectsList is read by callers after the close.
    /// </summary>
    private SmartObjectCollection ExecuteSmartObjectList(Guid guid, string method, string identifier = "", string identifierValue = "")
    {
      var smartObject = PrepareSmartObject(guid, method, identifier, identifierValue);
      var server = GetServer();
      try { return server.ExecuteList(smartObject).SmartObjectsList; }
      finally { server.Connection.Close(); }
    }

    /// <summary>
    /// Same as the overload above, with a property dictionary instead of one identifier.
    /// </summary>
    private SmartObjectCollection ExecuteSmartObjectList(Guid guid, string method, Dictionary<string, string> properties)
    {
      var smartObject = PrepareSmartObject(guid, method, properties);
      var server = GetServer();
      try { return server.ExecuteList(smartObject).SmartObjectsList; }
      finally { server.Connection.Close(); }
    }

    /// <summary>
    /// Runs a single-row method such as Load, Create, Save or Delete and returns the resulting
    /// SmartObject. Callers read generated values, such as "ID" after a Create, from its
    /// Properties.
    /// </summary>
    private SmartObject ExecuteSmartObjectScalar(Guid guid, string method, string identifier = "", string identifierValue = "")
    {
      var smartObject = PrepareSmartObject(guid, method, identifier, identifierValue);
      var server = GetServer();
      try { return server.ExecuteScalar(smartObject); }
      finally { server.Connection.Close(); }
    }

    private SmartObject ExecuteSmartObjectScalar(Guid guid, string method, Dictionary<string, string> properties)
    {
      var smartObject = PrepareSmartObject(guid, method, properties);
      var server = GetServer();
      try { return server.ExecuteScalar(smartObject); }
      finally { server.Connection.Close(); }
    }

    /// <summary>
    /// Builds a Tests XML document from semicolon-separated repository IDs and returns it as a
    /// FileObject string. For example, "4;7" produces two Test elements, each holding one Property
    /// element per SmartObject property, with a Name attribute and a Value child.
    /// </summary>
    private string ExportTests(string sTests)
    {
      string[] tests = sTests.Split(';');
      XmlDocument document = XmlHelper.CreateXmlDocument("<Tests></Tests>");

      foreach (string test in tests)
      {
        // GetList is filtered by the single ID, so each pass normally yields one row.
        var smartObjectList = ExecuteSmartObjectList(TestRepository.SmartObjectGuid, "GetList", "ID", test);

        var e_test = document.CreateElement("Test");
        foreach (SmartObject so in smartObjectList)
        {
          foreach (SmartProperty prop in so.Properties)
          {
            var e_prop = document.CreateElement("Property");

            var a_propName = document.CreateAttribute("name");
            a_propName.Value = prop.Name;
            e_prop.Attributes.Append(a_propName);

            var e_propValue = document.CreateElement("Value");
            e_propValue.InnerText = prop.Value;
            e_prop.AppendChild(e_propValue);

            // Generate display value for export
            if (prop.Name == "Test_Suite")
            {
              var e_propDisplay = document.CreateElement("Display");
              var test_suite = ExecuteSmartObjectScalar(TestSuite.SmartObjectGuid, "Load", "ID", prop.Value);
              e_propDisplay.InnerText = test_suite.Properties["Name"].Value;
              e_prop.AppendChild(e_propDisplay);
            }

            e_test.AppendChild(e_prop);
          }
          // Only the first returned object is written. An ID with no match still appends an empty
          // Test element.
          break;
        }
        document.DocumentElement.AppendChild(e_test);
      }

      // export
      string xml = document.OuterXml;

      // Build export file
      string prefix = "SmartForms Test {0}_{1}.sftx";
      // The file name is the long date string with special characters removed, an underscore, and
      // a number from 1 to 99999 (Random.Next's upper bound is exclusive), ending in ".sftx".
      string sDate = helper.RemoveSpecialCharacters(DateTime.Now.ToLongDateString(), "");
      var rand = new Random();
      int randomNumber = rand.Next(1, 100000);
      string filename = string.Format(prefix, sDate, randomNumber.ToString());

      // The XML is encoded as UTF-8 bytes, and ToFilePropertyValue stores them as base64.
      byte[] content = Encoding.UTF8.GetBytes(xml);

      var file = new FileObject(ToFilePropertyValue("TestExport", filename, content).ToString());

      return file.ToString();
    }

    /// <summary>
    /// Reads a Tests document and creates repository entries for tests that are not system tests
    /// (unless includeSystem) and are not already present. Each imported test is mapped onto a
    /// local suite by name, gets a unique Name, and receives a new ID from the Create call.
    /// </summary>
    private string ImportTests(string sFile, bool includeSystem = false)
    {
      string xml = "";
      if (!includeSystem)
      {
        // An uploaded value arrives as "header,base64"; the part after the first comma is decoded
        // from base64 and then from UTF-8 into XML. A value with no comma makes index 1 throw.
        string file = sFile.Split(',')[1];
        xml = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(file));
      }
      else
      {
        xml = sFile;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(xml);
      XmlNodeList tests = document.SelectNodes("Tests/Test");

      string suite = "";
      string suiteID = "";
      foreach (XmlNode test in tests)
      {
        // Each test must carry an IsSystem property. A value of "true" (in any case) is skipped
        // unless includeSystem, and IsUnique then rules out tests already in the repository.
        if ((test.SelectSingleNode("Property[@name='IsSystem']").InnerText.ToLowerInvariant() != "true" || includeSystem) && IsUnique(test, includeSystem))
        {
          // Get suite ID or create if it doesn't exist yet
          suite = test.SelectSingleNode("Property[@name='Test_Suite']").SelectSingleNode("Display").InnerText;

          // The suite is found by Name; if several share it, the first one's ID is used.
          var suites = ExecuteSmartObjectList(TestSuite.SmartObjectGuid, "GetList", "Name", suite);
          if (suites.Count > 0)
          {
            suiteID = suites[0].Properties["ID"].Value;
          }
          else
          {
            var suiteProps = new Dictionary<string, string>();
            suiteProps.Add("Name", suite);
            // New suites are created under Parent_ID "1", the same ID that GetTestSuites leaves
            // out of its list.
            suiteProps.Add("Parent_ID", "1");

            var o = ExecuteSmartObjectScalar(TestSuite.SmartObjectGuid, "Create", suiteProps);
            suiteID = o.Properties["ID"].Value;
          }

          // Build list of properties
          var properties = test.SelectNodes("Property");

          var objectProperties = new Dictionary<string, string>();
          var propName = "";
          var propValue = "";
          foreach (XmlNode property in properties)
          {
            propName = property.Attributes["name"].Value;
            propValue = property.SelectSingleNode("Value").InnerText;
            switch (propName)
            {
              case "Name":
                // For example, "Login" with two existing tests of that name is stored as "Login
                // 2".
                objectProperties.Add(propName, GetUniqueName(propValue));
                break;
              case "Test_Suite":
                objectProperties.Add(propName, suiteID);
                break;
              // No ID is sent, so the Create call gives the imported test a new ID.
              case "ID":
                break;
              default:
                objectProperties.Add(propName, propValue);
                break;
            }
          }

          // Import object to repository
          ExecuteSmartObjectScalar(TestRepository.SmartObjectGuid, "Create", objectProperties);
        }
      }

      return "Completed";
    }

    /// <summary>
    /// Builds a TestCases XML file from semicolon-separated test case IDs, in the same shape
    /// ExportTests uses. Run-specific values are left out, and both the suite and the plan get
    /// Display names so ImportTestCases can map them by text.
    /// </summary>
    private string ExportTestCases(string sTestCases)
    {
      string[] tests = sTestCases.Split(';');
      XmlDocument document = XmlHelper.CreateXmlDocument("<TestCases></TestCases>");

      foreach (string test in tests)
      {
        var smartObjectList = ExecuteSmartObjectList(TestCase.SmartObjectGuid, "GetList", "ID", test);

        var e_test = document.CreateElement("TestCase");
        foreach (SmartObject so in smartObjectList)
        {
          foreach (SmartProperty prop in so.Properties)
          {
            // Test_URL and Last_Run_Date are never written, so an imported case carries no result
            // from the exporting system.
            if (prop.Name != "Test_URL" && prop.Name != "Last_Run_Date")
            {
              var e_prop = document.CreateElement("Property");

              var a_propName = document.CreateAttribute("name");
              a_propName.Value = prop.Name;
              e_prop.Attributes.Append(a_propName);

              var e_propValue = document.CreateElement("Value");
              e_propValue.InnerText = prop.Name == "State" ? "Active" : prop.Value; // Always export as active
              e_prop.AppendChild(e_propValue);

              // Generate display value for export
              if (prop.Name == "Test_Suite")
              {
                var e_propDisplay = document.CreateElement("Display");
                // The suite's display text is its Title from TestCaseSuite, while the plan's
                // display text below is the Name from TestPlan. ImportTestCases reads them back
                // under the same properties.
                var test_suite = ExecuteSmartObjectScalar(TestCaseSuite.SmartObjectGuid, "Load", "ID", prop.Value);
                e_propDisplay.InnerText = test_suite.Properties["Title"].Value;
                e_prop.AppendChild(e_propDisplay);
              }

              if (prop.Name == "Test_Plan")
              {
                var e_propDisplay = document.CreateElement("Display");
                var test_plan = ExecuteSmartObjectScalar(TestPlan.SmartObjectGuid, "Load", "ID", prop.Value);
                e_propDisplay.InnerText = test_plan.Properties["Name"].Value;
                e_prop.AppendChild(e_propDisplay);
              }

              e_test.AppendChild(e_prop);
            }
          }
          // Only the first matching object per ID is exported, as in ExportTests.
          break;
        }
        document.DocumentElement.AppendChild(e_test);
      }

      // export
      string xml = document.OuterXml;

      // Build export file
      string prefix = "SmartForms Test Cases {0}_{1}.sftc";
      // The name is built as in ExportTests but with the "SmartForms Test Cases" prefix and the
      // ".sftc" extension.
      string sDate = helper.RemoveSpecialCharacters(DateTime.Now.ToLongDateString(), "");
      var rand = new Random();
      int randomNumber = rand.Next(1, 100000);
      string filename = string.Format(prefix, sDate, randomNumber.ToString());

      byte[] content = Encoding.UTF8.GetBytes(xml);

      var file = new FileObject(ToFilePropertyValue("TestCaseExport", filename, content).ToString());

      return file.ToString();
    }

    /// <summary>
    /// Reads a TestCases document and creates test cases under local plans and suites found or
    /// created by display name. Cases flagged Is_System are skipped unless includeSystem, and so
    /// are cases whose plan, suite and title already exist together.
    /// </summary>
    private string ImportTestCases(string sFile, string user, bool includeSystem = false)
    {
      string xml = "";
      if (!includeSystem)
      {
        // The upload is decoded from "header,base64" exactly as in ImportTests.
        string file = sFile.Split(',')[1];
        xml = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(file));
      }
      else
      {
        xml = sFile;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(xml);
      XmlNodeList tests = document.SelectNodes("TestCases/TestCase");

      string suite = "";
      string suiteID = "";
      string plan = "";
      string planID = "";
      foreach (XmlNode test in tests)
      {
        // Test cases use the property name "Is_System", while tests use "IsSystem".
        // IsUniqueTestCase itself creates a missing plan and suite, so the lookups below find
        // them.
        if ((test.SelectSingleNode("Property[@name='Is_System']").InnerText.ToLowerInvariant() != "true" || includeSystem) && IsUniqueTestCase(test))
        {
          plan = test.SelectSingleNode("Property[@name='Test_Plan']").SelectSingleNode("Display").InnerText;
          // The plan is looked up by Name; a missing plan is created with that Name and the "Test
          // Plan" icon, and its ID is returned.
          planID = GetOrCreateFieldValue(TestPlan.SmartObjectGuid, "GetList", "Create", "ID", "Name", plan,
            new Dictionary<string, string> {
                  { "Name", plan },
                  { "Icon", "Test Plan" }
                }
          );

          // Get suite ID or create if it doesn't exist yet
          suite = test.SelectSingleNode("Property[@name='Test_Suite']").SelectSingleNode("Display").InnerText;
          // The suite is looked up by Title alone. A new suite is created under the plan just
          // resolved, with the "Test Suite" icon.
          var suiteProperties = new Dictionary<string, string> {
            { "Title", suite },
            { "Test_Plan", planID },
            { "Icon", "Test Suite" }
          };

          suiteID = GetOrCreateFieldValue(TestCaseSuite.SmartObjectGuid, "GetList", 
            "Create", 
            "ID", 
            "Title", 
            suite,
            suiteProperties);

          // Build list of properties
          var properties = test.SelectNodes("Property");

          var objectProperties = new Dictionary<string, string>();
          var propName = "";
          var propValue = "";
          foreach (XmlNode property in properties)
          {
            propName = property.Attributes["name"].Value;
            propValue = property.SelectSingleNode("Value").InnerText;
            switch (propName)
            {
              case "Title":
                // Titles get the same count suffix as test names, e.g. "Submit order" becomes
                // "Submit order 1" when one case already has that title.
                objectProperties.Add(propName, GetUniqueTestCaseName(propValue));
                break;
              case "Test_Suite":
                objectProperties.Add(propName, suiteID);
                break;
              case "Test_Plan":
                objectProperties.Add(propName, planID);
                break;
              // Authorship is replaced with the importing user, and the created date below with
              // today's long date string, rather than keeping the exported values.
              case "Created_By":
                objectProperties.Add(propName, user);
                break;
              case "Created_Date":
                objectProperties.Add(propName, DateTime.Now.ToLongDateString());
                break;
              // ID is dropped so the Create call assigns a new one.
              case "ID":
                break;
              default:
                objectProperties.Add(propName, propValue);
                break;
            }
          }

          // Import object to repository
          ExecuteSmartObjectScalar(TestCase.SmartObjectGuid, "Create", objectProperties);
        }
      }

      return "Completed";
    }

    /// <summary>
    /// Returns returnProperty from the first row whose lookupProperty equals value, or creates a
    /// row from inputs and returns the same property from the result. For example, plan
    /// "Regression" with no match is created from {"Name": "Regression", "Icon": "Test Plan"}, and
    /// its new ID is returned. Callers put the looked-up value into inputs, so the next lookup
    /// finds the row just created.
    /// </summary>
    private string GetOrCreateFieldValue(Guid guid,
      string listMethod,
      string createMethod,
      string returnProperty, 
      string lookupProperty, 
      string value,
      Dictionary<string, string> inputs)
    {
      var list = ExecuteSmartObjectList(guid, listMethod, lookupProperty, value);
      if (list.Count > 0)
      {
        return list[0].Properties[returnProperty].Value.ToString();
      }

      return ExecuteSmartObjectScalar(guid, createMethod, inputs).Properties[returnProperty].Value.ToString();
    }

    /// <summary>
    /// Appends the count of repository tests that already have this Name, so with three matches
    /// "Login" becomes "Login 3". With no match the name is returned unchanged.
    /// </summary>
    private string GetUniqueName(string name)
    {
      var list = ExecuteSmartObjectList(TestRepository.SmartObjectGuid, "GetList", "Name", name);
      if (list.Count > 0)
      {
        name = name + " " + list.Count;
      }

      return name;
    }

    /// <summary>
    /// Same as GetUniqueName, but it counts test cases with an equal Title.
    /// </summary>
    private string GetUniqueTestCaseName(string name)
    {
      var list = ExecuteSmartObjectList(TestCase.SmartObjectGuid, "GetList", "Title", name);
      if (list.Count > 0)
      {
        name = name + " " + list.Count;
      }

      return name;
    }

    /// <summary>
    /// For uploaded files, a test counts as a duplicate when any repository test has the same
    /// Script. For the bundled examples (includeSystem), the comparison uses Name instead. The test
    /// is unique only when the filtered GetList returns nothing.
    /// </summary>
    private bool IsUnique(XmlNode test, bool includeSystem = false)
    {
      SmartObjectCollection testSuiteList;
      if (!includeSystem)
      {
        string script = test.SelectSingleNode("Property[@name='Script']").SelectSingleNode("Value").InnerText;
        testSuiteList = ExecuteSmartObjectList(TestRepository.SmartObjectGuid, "GetList", "Script", script);
      }
      else
      {
        string name = test.SelectSingleNode("Property[@name='Name']").SelectSingleNode("Value").InnerText;
        testSuiteList = ExecuteSmartObjectList(TestRepository.SmartObjectGuid, "GetList", "Name", name);
      }

      return testSuiteList.Count == 0;
    }

    /// <summary>
    /// Resolves the plan and suite IDs from their Display texts, creating either one if missing,
    /// then searches for a test case with that plan, suite and Title together. Because of the
    /// create step, this check leaves the plan and suite in place even when it returns false.
    /// </summary>
    private bool IsUniqueTestCase(XmlNode testCase)
    {
      string plan = testCase.SelectSingleNode("Property[@name='Test_Plan']").SelectSingleNode("Display").InnerText;
      string suite = testCase.SelectSingleNode("Property[@name='Test_Suite']").SelectSingleNode("Display").InnerText;
      string title = testCase.SelectSingleNode("Property[@name='Title']").SelectSingleNode("Value").InnerText;

      var planProperties = new Dictionary<string, string> {
        { "Name", plan },
        { "Icon", "Test Plan" }
      };
      string planID = GetOrCreateFieldValue(TestPlan.SmartObjectGuid, "GetList",
        "Create",
        "ID",
        "Name",
        plan,
        planProperties);

      var suiteProperties = new Dictionary<string, string> {
        { "Title", suite },
        { "Test_Plan", planID },
        { "Icon", "Test Suite" }
      };
      string suiteID = GetOrCreateFieldValue(TestCaseSuite.SmartObjectGuid, "GetList",
        "Create",
        "ID",
        "Title",
        suite,
        suiteProperties);

      var properties = new Dictionary<string, string>() {
        { "Test_Plan", planID },
        { "Test_Suite", suiteID },
        { "Title", title }
      };

      return ExecuteSmartObjectList(TestCase.SmartObjectGuid, "GetList", properties).Count == 0;
    }

    /// <summary>
    /// Wraps the bytes as a FileProperty named propName with empty MetaData and the content in
    /// base64, and returns its Value. The export methods pass its string form to FileObject.
    /// </summary>
    public static object ToFilePropertyValue(string propName, string filename, byte[] content)
    {
      return new FileProperty(propName, new MetaData(), filename, Convert.ToBase64String(content)).Value;
    }

    /// <summary>
    /// Returns comma-separated option elements for the suites of one test plan. With no xml, the
    /// built-in TestCaseSuite list is used, with ID as the value and Title as the text. With xml,
    /// the document describes the SmartObject, method, mappings and property names to use instead.
    /// </summary>
    private string GetTestCaseSuites(string xml, string testPlanID)
    {
      string output = "";
      string identifier = "";
      string description = "";
      string option = "";

      SmartObjectCollection list = null;

      if (string.IsNullOrEmpty(xml))
      {
        // Get test suites
        list = ExecuteSmartObjectList(TestCaseSuite.SmartObjectGuid, "GetList", "Test_Plan", testPlanID);
        identifier = "ID";
        description = "Title";
      }
      else
      {
        // Convert the xml to a smart object
        XmlDocument document = XmlHelper.CreateXmlDocument(xml);
        if (ControlHelper.ObfuscateMethodNames)
        {
          // When the ControlHelper flag is set, Decrypt reparses the xml and rewrites Method/Name
          // through ControlHelper.DecryptSmartObjectMethodName before the method is run.
          document = Decrypt(xml);
        }

        EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
        settings.ConnectToServer(settings.ConnectionString);
        SmartObjectClientServer server = new SmartObjectClientServer();
        server.CreateConnection().Open(settings.ConnectionString);

        SmartObject smartObject = server.GetSmartObject(Guid.Parse(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

        // Add required smart object parameters
        foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
        {
          // Each mapping presets a property before the method runs, and the plan ID is written
          // afterwards into the property named by Method/TestPlan.
          smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
        }
        smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;

        string testPlanParam = document.SelectSingleNode("Method/TestPlan").InnerText;
        smartObject.Properties[testPlanParam].Value = testPlanID;

        // Get test suites
        list = server.ExecuteList(smartObject).SmartObjectsList;

        // Set identifier and description
        identifier = document.SelectSingleNode("Method/Identifier").InnerText;
        description = document.SelectSingleNode("Method/Description").InnerText;
      }

      foreach (SmartObject so in list)
      {
        // The description is JSON-escaped and then HTML-encoded. Options are joined with commas,
        // e.g. "<option value=\"3\">Login</option>,<option value=\"4\">Checkout</option>".
        option = "<option value=\"{0}\">{1}</option>";
        option = string.Format(option,
          helper.HTMLEncodeString(so.Properties[identifier].Value),
          helper.HTMLEncodeString(EscapeForJson(so.Properties[description].Value)));

        output += output != "" ? "," + option : option;
      }

      return output;
    }

    /// <summary>
    /// Same two paths as GetTestCaseSuites, without a plan filter. The built-in path lists every
    /// TestPlan, with ID as the value and Name as the text; the xml path needs no Method/TestPlan
    /// element.
    /// </summary>
    private string GetTestPlans(string xml)
    {
      string output = "";
      string identifier = "";
      string description = "";
      string option = "";

      SmartObjectCollection list = null;

      if (string.IsNullOrEmpty(xml))
      {
        // Get test plans
        list = ExecuteSmartObjectList(TestPlan.SmartObjectGuid, "GetList");
        identifier = "ID";
        description = "Name";
      }
      else
      {
        // Convert the xml to a smart object
        XmlDocument document = XmlHelper.CreateXmlDocument(xml);
        if (ControlHelper.ObfuscateMethodNames)
        {
          document = Decrypt(xml);
        }

        EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
        settings.ConnectToServer(settings.ConnectionString);
        SmartObjectClientServer server = new SmartObjectClientServer();
        server.CreateConnection().Open(settings.ConnectionString);

        SmartObject smartObject = server.GetSmartObject(Guid.Parse(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

        // Add required smart object parameters
        foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
        {
          smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
        }
        smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;

        // Get test plans
        list = server.ExecuteList(smartObject).SmartObjectsList;

        // Set identifier and description
        identifier = document.SelectSingleNode("Method/Identifier").InnerText;
        description = document.SelectSingleNode("Method/Description").InnerText;
      }

      foreach (SmartObject so in list)
      {
        option = "<option value=\"{0}\">{1}</option>";
        option = string.Format(option,
          helper.HTMLEncodeString(so.Properties[identifier].Value),
          helper.HTMLEncodeString(EscapeForJson(so.Properties[description].Value)));

        output += output != "" ? "," + option : option;
      }

      return output;
    }

    /// <summary>
    /// Builds options for the sub-contexts of one context type read from BreakContexts.xml. Each
    /// option carries the frame's guid, plus its subID when one is given, so the client knows which
    /// frame the choice applies to.
    /// </summary>
    private string GetBreakSubContexts(string guid, string subID, string type)
    {
      try
      {
        string output = "";
        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("BreakContexts.xml"));

        var option = "<option data-templatecontrol=\"{1}\" data-context=\"{2}\" value=\"{3}\" data-type=\"{4}\" {5} data-default=\"{6}\">{0}</option>";
        string templateControl = "";
        string context = "";
        string optionValue = "";
        string optionText = "";
        string optionType = "";
        string optionIsDefault;
        string staticAttributes = "data-guid=\"{0}\"";
        string guidAttributes = "data-guid=\"{0}\" data-subid=\"{1}\"";
        // A non-empty subID adds data-subid next to data-guid, and both values are HTML-encoded.
        string attributes = !string.IsNullOrEmpty(subID)
          ? string.Format(guidAttributes, helper.HTMLEncodeString(guid), helper.HTMLEncodeString(subID))
          : string.Format(staticAttributes, helper.HTMLEncodeString(guid));

        // The type goes through XMLEscape before it is placed inside the quoted XPath literal.
        var elements = xmlDocument.SelectNodes("/Contexts/Context[@type='" + helper.XMLEscape(type) + "']/SubContexts/SubContext");
        foreach (XmlNode element in elements)
        {
          templateControl = element.SelectSingleNode("TemplateControl").InnerText;
          context = element.Attributes["context"].Value.ToString();
          optionValue = element.SelectSingleNode("Value").InnerText;
          optionText = element.SelectSingleNode("Text").InnerText;
          optionType = element.SelectSingleNode("Type").InnerText;
          // A sub-context without an isDefault attribute is written as data-default="false".
          optionIsDefault = element.Attributes["isDefault"] != null ? element.Attributes["isDefault"].Value.ToString() : "false";

          output += string.Format(option, optionText, templateControl, context, optionValue, optionType, attributes, optionIsDefault);
        }

        return output;
      }
      catch (Exception ex)
      {
        // Any failure is rethrown with the generic message, which keeps the inner message in
        // brackets.
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Takes a JSON array of Frame objects and returns one option per frame, followed by the fixed
    /// "custom" and "other" contexts from BreakContexts.xml. The last frame in the array is marked
    /// as the default.
    /// </summary>
    private string GetBreakContexts(string frames)
    {
      try
      {
        string output = "";

        var serializer = new JavaScriptSerializer();
        Frame[] deserializedFrames = serializer.Deserialize<Frame[]>(frames);

        string path = "/Contexts/Context[@type='custom' or @type='other']";

        XmlDocument elements = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("BreakContexts.xml"));

        var option = "<option data-type=\"{0}\" value=\"{1}\" data-default=\"{3}\" {4}>{2}</option>";

        string optionValue = "";
        string optionText = "";
        string optionType = "";
        string attributes = "";
        string name = "[{0}] {1}";

        SmartFormInfo info;
        bool isSubform = false;
        foreach (Frame frame in deserializedFrames)
        {
          info = GetFormInfo(frame.Guid);
          isSubform = !string.IsNullOrEmpty(frame.SubID);
          // A frame with a SubID is a subform or subview: "form" becomes "subform", which
          // ToTitleCase shows as "[Subform] Name".
          optionType = isSubform ? "sub" + info.type : info.type;

          TextInfo enUSTextInfo = CultureInfo.CurrentCulture.TextInfo;
          optionText = string.Format(name, enUSTextInfo.ToTitleCase(optionType), info.name);
          attributes = string.Format("data-guid=\"{0}\" ", frame.Guid);
          attributes += isSubform ? string.Format("data-subid=\"{0}\" ", helper.HTMLEncodeString(frame.SubID)) : "";

          optionValue = elements.SelectSingleNode("/Contexts/Context[@type='" + helper.XMLEscape(optionType) + "']").SelectSingleNode("Value").InnerText;
          // For subform frames the option value is the encoded SubID, and otherwise the frame
          // Guid. data-default is "true" only when Array.IndexOf finds the frame at the last
          // position.
          output += string.Format(option, optionType, isSubform ? helper.HTMLEncodeString(frame.SubID) : frame.Guid, optionText,
            Array.IndexOf(deserializedFrames, frame) == deserializedFrames.Length - 1 ? "true" : "false", attributes);
        }

        foreach (XmlNode element in elements.SelectNodes(path))
        {
          optionValue = element.SelectSingleNode("Value").InnerText;
          optionText = element.SelectSingleNode("Text").InnerText;
          optionType = element.Attributes["type"].Value.ToString();
          // The fixed contexts get no data-guid attributes and are never the default.
          output += string.Format(option, optionType, optionValue, optionText, "false", "");
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Lists a form's parameters, or a view's when the guid has no form definition. The XPath
    /// element is chosen to match, e.g. "//View/Parameters/Parameter". If neither definition
    /// exists, the result is empty.
    /// </summary>
    private string GetParameters(string guid)
    {
      string output = "";
      string type = "Form";
      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(Guid.Parse(guid));
      if (string.IsNullOrEmpty(definition))
      {
        definition = ConnectionClass.GetFormsManager().GetViewDefinition(Guid.Parse(guid));
        type = "View";
      }

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);

      var parameters = document.SelectNodes(string.Format("//{0}/Parameters/Parameter", type));

      var option = "<option data-token=\"{0}\" value=\"{0}\">{0}</option>";

      foreach (XmlNode parameter in parameters)
      {
        output += string.Format(option, parameter.SelectSingleNode("Name").InnerText);
      }

      return output;
    }

    /// <summary>
    /// Lists the properties of one control type from its Properties XML, with the Prop ID as both
    /// value and data-token and the friendlyname as the text. An unknown type throws from the
    /// ControlTypes lookup and reaches the generic error path.
    /// </summary>
    private string GetControlProperties(string type)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[type].Properties;

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);

      var properties = document.SelectNodes("/Properties/Prop");

      var option = "<option data-token=\"{0}\" value=\"{0}\">{1}</option>";

      foreach (XmlNode property in properties)
      {
        output += string.Format(option, property.Attributes["ID"].Value, property.Attributes["friendlyname"].Value);
      }

      return output;
    }

    /// <summary>
    /// Returns the GetPropertyMethod text stored on the control type; the value and set-value
    /// variants below read their matching fields the same way.
    /// </summary>
    private string GetControlPropertyMethod(string type)
    {
      return ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[type].GetPropertyMethod;
    }

    private string GetControlValueMethod(string type)
    {
      return ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[type].GetValueMethod;
    }

    private string GetControlSetValueMethod(string type)
    {
      return ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[type].SetValueMethod;
    }

    /// <summary>
    /// Lists each view placed on a form as one option, using the form item's ID as value and
    /// data-instanceID. Two placements of the same view therefore appear as separate options
    /// labelled "View display name (item name)". data-method="getViewControls" names the call the
    /// client makes next for the chosen view.
    /// </summary>
    private string GetFormViewsForControls(string guid)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var items = document.SelectNodes("//Panels/Panel/Areas/Area/Items/Item[@ViewID]");

      var option = "<option data-guid=\"{0}\" data-instanceID=\"{2}\" value=\"{2}\" data-method=\"getViewControls\">{1}</option>";

      string viewGuid = "";
      string viewName = "";
      string instanceID = "";

      foreach (XmlNode node in items)
      {
        viewGuid = node.Attributes["ViewID"] != null ? node.Attributes["ViewID"].Value : "";
        instanceID = node.Attributes["ID"].Value;

        if (viewGuid != "")
        {
          ViewInfo viewInfo = ConnectionClass.GetFormsManager().GetView(new Guid(viewGuid));

          viewName = helper.HTMLEncodeString(viewInfo.DisplayName) + " (" + helper.HTMLEncodeString(node.SelectSingleNode("Name").InnerText) + ")";
          output += string.Format(option, viewGuid, viewName, instanceID);
        }
      }

      return output;
    }

    /// <summary>
    /// Same listing as GetFormViewsForControls, but the chosen view leads to
    /// getSubviewsForControls.
    /// </summary>
    private string GetFormViewsForSubviewControls(string guid)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var items = document.SelectNodes("//Panels/Panel/Areas/Area/Items/Item[@ViewID]");

      var option = "<option data-guid=\"{0}\" data-instanceID=\"{2}\" value=\"{2}\" data-method=\"getSubviewsForControls\">{1}</option>";

      string viewGuid = "";
      string viewName = "";
      string instanceID = "";

      foreach (XmlNode node in items)
      {
        viewGuid = node.Attributes["ViewID"] != null ? node.Attributes["ViewID"].Value : "";
        instanceID = node.Attributes["ID"].Value;

        if (viewGuid != "")
        {
          ViewInfo viewInfo = ConnectionClass.GetFormsManager().GetView(new Guid(viewGuid));

          viewName = helper.HTMLEncodeString(viewInfo.DisplayName) + " (" + helper.HTMLEncodeString(node.SelectSingleNode("Name").InnerText) + ")";
          output += string.Format(option, viewGuid, viewName, instanceID);
        }
      }

      return output;
    }

    /// <summary>
    /// Same listing, marked with data-controlType="View" and data-parameters="Drop" instead of a
    /// follow-up method.
    /// </summary>
    private string GetFormViews(string guid, string context)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var items = document.SelectNodes("//Panels/Panel/Areas/Area/Items/Item[@ViewID]");

      var option = "<option data-guid=\"{0}\" data-instanceID=\"{2}\" value=\"{2}\" data-controlType=\"View\" data-parameters=\"Drop\">{1}</option>";

      string viewGuid = "";
      string viewName = "";
      string instanceID = "";

      foreach (XmlNode node in items)
      {
        viewGuid = node.Attributes["ViewID"] != null ? node.Attributes["ViewID"].Value : "";
        instanceID = node.Attributes["ID"].Value;

        if (viewGuid != "")
        {
          ViewInfo viewInfo = ConnectionClass.GetFormsManager().GetView(new Guid(viewGuid));

          viewName = helper.HTMLEncodeString(viewInfo.DisplayName) + " (" + helper.HTMLEncodeString(node.SelectSingleNode("Name").InnerText) + ")";
          output += string.Format(option, viewGuid, viewName, instanceID);
        }
      }

      return output;
    }

    /// <summary>
    /// Same listing for assertions: data-controlType is "View", with no data-method and no
    /// data-parameters.
    /// </summary>
    private string GetFormViewsForAssertions(string guid)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var items = document.SelectNodes("//Panels/Panel/Areas/Area/Items/Item[@ViewID]");

      var option = "<option data-guid=\"{0}\" data-instanceID=\"{2}\" value=\"{2}\" data-controlType=\"View\">{1}</option>";

      string viewGuid = "";
      string viewName = "";
      string instanceID = "";

      foreach (XmlNode node in items)
      {
        viewGuid = node.Attributes["ViewID"] != null ? node.Attributes["ViewID"].Value : "";
        instanceID = node.Attributes["ID"].Value;

        if (viewGuid != "")
        {
          ViewInfo viewInfo = ConnectionClass.GetFormsManager().GetView(new Guid(viewGuid));

          viewName = helper.HTMLEncodeString(viewInfo.DisplayName) + " (" + helper.HTMLEncodeString(node.SelectSingleNode("Name").InnerText) + ")";
          output += string.Format(option, viewGuid, viewName, instanceID);
        }
      }

      return output;
    }

    /// <summary>
    /// Walks every event, handler and action of one rule state on a form or view and collects the
    /// forms opened by Open actions and the views shown by Popup actions. The subform and subview
    /// listings below all build on this list.
    /// </summary>
    private static List<SubItem> GetSubItemsFromBase(IBaseNamedObject container, string sState)
    {
      // Build up list of all subforms and subviews
      if (container == null)
      {
        throw new ArgumentNullException();
      }

      var subItems = new List<SubItem>();

      SourceCode.Forms.Authoring.Eventing.State state;
      // RuleHelper is used here only to produce each event's friendly name for the option labels.
      var metaHelper = new RuleHelper(ConnectionClass.GetFormsManager().Connection, null);
      // The container must also implement IStateContainer; otherwise the cast throws.
      var stateContainer = (IStateContainer)container;

      if (!string.IsNullOrEmpty(sState))
      {
        // A named state is looked up by name; a null or empty name falls back to DefaultState.
        state = stateContainer.States[sState];
      }
      else
      {
        state = stateContainer.DefaultState;
      }

      foreach (Event e in state.Events)
      {
        foreach (Handler h in e.Handlers)
        {
          foreach (SourceCode.Forms.Authoring.Eventing.Action a in h.Actions)
          {
            // Only Open and Popup actions produce entries. Open reads FormID and marks the item as
            // a form, while Popup reads ViewID and leaves isForm false.
            if (a.ActionType == ActionType.Open ||
              a.ActionType == ActionType.Popup)
            {
              // Subform exists, create a new object from it
              bool isForm = false;
              Guid subFormGuid = Guid.Empty;

              if (a.ActionType == ActionType.Open)
              {
                isForm = true;
                subFormGuid = a.Properties.GetGuid("FormID", Guid.Empty);
              }
              else if (a.ActionType == ActionType.Popup)
              {
                subFormGuid = a.Properties.GetGuid("ViewID", Guid.Empty);
              }

              // An action without a target guid reads as Guid.Empty and is skipped.
              if (subFormGuid != Guid.Empty)
              {
                // SubID comes from the action's SubFormGuid. It tells apart two actions that open
                // the same form or view.
                SubItem subitem = new SubItem(subFormGuid, a.SubFormGuid, a.Guid, isForm, a.IsReference, a.IsInherited, metaHelper.GetEventFriendlyName(e, false));
                subItems.Add(subitem);
              }
            }
          }
        }
      }

      return subItems;
    }

    /// <summary>
    /// Lists the forms opened by Open actions of the given form or view, labelled "Form name -
    /// Event name". The method argument becomes data-method, naming the call the client makes for
    /// the chosen subform.
    /// </summary>
    private string GetSubforms(string sGuid, string state, string method)
    {
      string output = "";

      Guid guid = new Guid(sGuid);
      IBaseNamedObject baseObject = null;
      string definition = null;

      // The guid is tried as a view first; an empty view definition means it is treated as a form.
      definition = ConnectionClass.GetFormsManager().GetViewDefinition(guid);
      if (string.IsNullOrEmpty(definition))
      {
        definition = ConnectionClass.GetFormsManager().GetFormDefinition(guid);
        baseObject = new Form(definition);
      }
      else
      {
        baseObject = new View(definition);
      }

      List<SubItem> list = GetSubItemsFromBase(baseObject, state);

      var option = "<option data-guid=\"{0}\" data-subID=\"{2}\" data-controlType=\"Subform\" value=\"{0}\" data-method=\"{5}\" data-action=\"{3}\">{1} - {4}</option>";

      string subFormName = "";
      foreach (SubItem subform in list)
      {
        if (subform.IsForm)
        {
          FormInfo subFormInfo = ConnectionClass.GetFormsManager().GetForm(subform.Guid);
          subFormName = helper.HTMLEncodeString(subFormInfo.DisplayName);

          output += string.Format(option, subform.Guid, subFormName, subform.SubID, subform.ActionGUID, subform.EventName, method);
        }
      }

      return output;
    }

    /// <summary>
    /// Each of these three wrappers only selects the follow-up method the client calls for the
    /// chosen subform.
    /// </summary>
    private string GetSubformsForControls(string sGuid, string state)
    {
      return GetSubforms(sGuid, state, "getSubFormControls");
    }

    private string GetSubformsForViewControls(string sGuid, string state)
    {
      return GetSubforms(sGuid, state, "getFormViewsForControls");
    }

    private string GetSubformsForViews(string sGuid, string state)
    {
      return GetSubforms(sGuid, state, "getFormViews");
    }

    /// <summary>
    /// Lists the views shown by Popup actions, with SubID as the option value so repeated popups of
    /// one view stay distinct.
    /// </summary>
    private string GetSubviews(string sGuid, string context, string state)
    {
      string output = "";

      Guid guid = new Guid(sGuid);
      IBaseNamedObject baseObject = null;
      string definition = null;

      definition = ConnectionClass.GetFormsManager().GetViewDefinition(guid);
      bool isView = false;
      if (string.IsNullOrEmpty(definition))
      {
        definition = ConnectionClass.GetFormsManager().GetFormDefinition(guid);
        baseObject = new Form(definition);
      }
      else
      {
        baseObject = new View(definition);
        isView = true;
      }

      List<SubItem> list = GetSubItemsFromBase(baseObject, state);

      // Context "" adds data-parameters="Drop", "control" adds data-method="getViewControls", and
      // "assertion" adds neither.
      string addParameters = context == "" ? "data-parameters=\"Drop\" " : "";
      string addMethod = context == "control" ? "data-method=\"getViewControls\" " : "";
      var option = "<option " + addParameters + addMethod + "data-guid=\"{0}\" data-subID=\"{2}\" value=\"{2}\" data-action=\"{3}\" data-controlType=\"Subview\">{1} - {4}</option>";

      string subViewName = "";
      foreach (SubItem subview in list)
      {
        // On a view, inherited and referenced popups are left out; on a form, every popup view is
        // listed.
        if ((isView && !subview.IsForm && !subview.IsInherited && !subview.IsReference) ||
           (!isView && !subview.IsForm))
        {
          ViewInfo subViewInfo = ConnectionClass.GetFormsManager().GetView(subview.Guid);
          subViewName = helper.HTMLEncodeString(subViewInfo.DisplayName);

          output += string.Format(option, subview.Guid, subViewName, subview.SubID, subview.ActionGUID, subview.EventName);
        }
      }

      return output;
    }

    /// <summary>
    /// Same filtering as GetSubviews. Each option carries its follow-up query in data-parameters,
    /// e.g. "getSubViewControls&amp;guid=&lt;view guid&gt;", and uses SubID as data-token.
    /// </summary>
    private string GetAssertionSubviews(string sGuid, string state)
    {
      string output = "";

      Guid guid = new Guid(sGuid);
      IBaseNamedObject baseObject = null;
      string definition = null;

      definition = ConnectionClass.GetFormsManager().GetViewDefinition(guid);
      bool isView = false;
      if (string.IsNullOrEmpty(definition))
      {
        definition = ConnectionClass.GetFormsManager().GetFormDefinition(guid);
        baseObject = new Form(definition);
      }
      else
      {
        baseObject = new View(definition);
        isView = true;
      }

      List<SubItem> list = GetSubItemsFromBase(baseObject, state);

      var option = "<option data-parameters=\"getSubViewControls&guid={0}\" data-guid=\"{0}\" data-token=\"{2}\" value=\"{0}\" data-action=\"{3}\">{1} - {4}</option>";

      string subViewName = "";
      foreach (SubItem subview in list)
      {
        if ((isView && !subview.IsForm && !subview.IsInherited && !subview.IsReference) ||
           (!isView && !subview.IsForm))
        {
          ViewInfo subViewInfo = ConnectionClass.GetFormsManager().GetView(subview.Guid);
          subViewName = helper.HTMLEncodeString(subViewInfo.DisplayName);

          output += string.Format(option, subview.Guid, subViewName, subview.SubID, subview.ActionGUID, subview.EventName);
        }
      }

      return output;
    }

    /// <summary>
    /// Lists subforms for assertions. The context word is placed into the follow-up query, so
    /// "Controls" gives "getAssertionSubFormControls&amp;guid=..." and "Views" gives
    /// "getAssertionSubFormViews&amp;guid=...".
    /// </summary>
    private string GetAssertionSubforms(string sGuid, string context, string state)
    {
      string output = "";

      Guid guid = new Guid(sGuid);
      IBaseNamedObject baseObject = null;
      string definition = null;

      definition = ConnectionClass.GetFormsManager().GetViewDefinition(guid);
      if (string.IsNullOrEmpty(definition))
      {
        definition = ConnectionClass.GetFormsManager().GetFormDefinition(guid);
        baseObject = new Form(definition);
      }
      else
      {
        baseObject = new View(definition);
      }

      List<SubItem> list = GetSubItemsFromBase(baseObject, state);

      var option = "<option data-parameters=\"getAssertionSubForm{3}&guid={0}\" data-guid=\"{0}\" data-token=\"{2}\" value=\"{0}\" data-action=\"{4}\">{1} - {5}</option>";

      string subFormName = "";
      foreach (SubItem subform in list)
      {
        if (subform.IsForm)
        {
          FormInfo subFormInfo = ConnectionClass.GetFormsManager().GetForm(subform.Guid);
          subFormName = helper.HTMLEncodeString(subFormInfo.DisplayName);

          output += string.Format(option, subform.Guid, subFormName, subform.SubID, context, subform.ActionGUID, subform.EventName);
        }
      }

      return output;
    }

    /// <summary>
    /// Lists the views of a form for assertions, each carrying a follow-up query with the view guid
    /// and its instance ID on the form. The state argument is accepted for call symmetry and is not
    /// read.
    /// </summary>
    private string GetAssertionSubFormViews(string guid, string state)
    {
      string output = "";

      ViewExplorer viewExplorer = ConnectionClass.GetFormsManager().GetViewsForForm(new Guid(guid));

      if (viewExplorer == null || viewExplorer.Views.Count == 0)
      {
        return output;
      }

      var option = "<option data-parameters=\"getSubFormViewControls&guid={0}&instanceID={2}\" data-guid=\"{0}\" value=\"{0}\">{1}</option>";
      string instanceID = "";
      foreach (ViewInfo viewInfo in viewExplorer.Views)
      {
        // The form definition is parsed again for every view, and the instance ID comes from the
        // first Item whose ViewID matches that view.
        instanceID = XmlHelper.CreateXmlDocument(ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid)))
          .SelectSingleNode("//Panels/Panel/Areas/Area/Items/Item[@ViewID=\"" + viewInfo.Guid + "\"]").Attributes["ID"].Value;
        output += string.Format(option, viewInfo.Guid, helper.HTMLEncodeString(viewInfo.DisplayName), instanceID);
      }

      return output;
    }

    /// <summary>
    /// Returns "view;Display Name" when the guid loads as a view, or "form;Display Name" when it
    /// loads as a form. Any exception from the view lookup leads to the form lookup, and a second
    /// failure becomes the message below.
    /// </summary>
    private string GetFormName(string guid)
    {
      try
      {
        ViewInfo info = ConnectionClass.GetFormsManager().GetView(new Guid(guid));
        return "view;" + info.DisplayName;
      }
      catch (Exception)
      {
        try
        {
          FormInfo info = ConnectionClass.GetFormsManager().GetForm(new Guid(guid));
          return "form;" + info.DisplayName;
        }
        catch
        {
          throw new Exception("The SmartForm has either been removed or is not checked in");
        }
      }
    }

    /// <summary>
    /// Describes a guid for the context builders: its type ("form" when a form definition exists,
    /// otherwise "view"), its HTML-encoded name, and whether its default state opens any subviews
    /// or subforms.
    /// </summary>
    private SmartFormInfo GetFormInfo(string guid)
    {
      var output = new SmartFormInfo();
      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      output.type = string.IsNullOrEmpty(definition) ? "view" : "form";
      output.name = "";
      switch (output.type)
      {
        case "form":
          output.name = helper.HTMLEncodeString(ConnectionClass.GetFormsManager().GetForm(new Guid(guid)).DisplayName);
          break;
        case "view":
          output.name = helper.HTMLEncodeString(ConnectionClass.GetFormsManager().GetView(new Guid(guid)).DisplayName);
          break;
      }
      // Both flags come from running the full option builders with the default state and checking
      // for non-empty output, so an object whose only popups are inherited views counts as having
      // no subviews.
      output.hasSubviews = !string.IsNullOrEmpty(GetSubviews(guid, "", null));
      output.hasSubforms = !string.IsNullOrEmpty(GetSubformsForControls(guid, null));

      return output;
    }

    /// <summary>
    /// Builds the sub-context options for one context type from SFTesterContexts.xml, keeping only
    /// those that fit the guid's kind and its subviews and subforms. The filter rules are the same
    /// as in GetAssertionContexts.
    /// </summary>
    private string GetContextOptions(string guid, string type)
    {
      try
      {
        string output = "";
        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("SFTesterContexts.xml"));

        var option = "<option data-templatecontrol=\"{1}\" data-context=\"{2}\" value=\"{3}\" data-type=\"{4}\" {5} data-default=\"{6}\">{0}</option>";
        string templateControl = "";
        string context = "";
        string optionValue = "";
        string optionText = "";
        string optionType = "";
        string filter = "";
        bool show = false;
        string optionIsDefault = "";

        var elements = xmlDocument.SelectNodes("/Contexts/Context[@type='" + helper.XMLEscape(type) + "']/SubContexts/SubContext");
        SmartFormInfo info = GetFormInfo(guid);

        foreach (XmlNode element in elements)
        {
          XmlNode parentNode = element.ParentNode;

          // A sub-context is shown for views when isView is "true" and for forms when isForm is
          // "true". Both attributes must exist on every SubContext.
          show = (element.Attributes["isView"].Value == "true" && info.type == "view") || (element.Attributes["isForm"].Value == "true" && info.type == "form");
          if (parentNode.Attributes["checkSubviews"].Value == "true")
          {
            // When the parent Context sets checkSubviews, an object without subviews keeps only
            // entries whose hasSubview is "false". The subform check below works the same way,
            // e.g. a form with no subforms hides an entry marked hasSubform="true".
            show = info.hasSubviews ? show : show && element.Attributes["hasSubview"].Value == "false";
          }

          if (parentNode.Attributes["checkSubforms"].Value == "true")
          {
            show = info.hasSubforms ? show : show && element.Attributes["hasSubform"].Value == "false";
          }

          if (show)
          {
            templateControl = element.SelectSingleNode("TemplateControl").InnerText;
            context = element.Attributes["context"].Value.ToString();
            optionValue = element.SelectSingleNode("Value").InnerText;
            optionText = element.SelectSingleNode("Text").InnerText;
            optionType = element.SelectSingleNode("Type").InnerText;
            // The Filter element is optional and becomes a data-filter attribute when present.
            filter = element.SelectSingleNode("Filter") != null ? string.Format("data-filter=\"{0}\"", element.SelectSingleNode("Filter").InnerText) : "";
            optionIsDefault = element.Attributes["isDefault"] != null ? element.Attributes["isDefault"].Value.ToString() : "false";

            output += string.Format(option, optionText, templateControl, context, optionValue, optionType, filter, optionIsDefault);
          }
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Lists every top-level context from AssertionsContexts.xml and marks the one whose type
    /// equals the argument as data-default="true". An empty type returns "" before any file is
    /// read.
    /// </summary>
    private string GetMainAssertionContexts(string type)
    {
      if (string.IsNullOrEmpty(type))
      {
        return "";
      }

      try
      {
        string output = "";
        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("AssertionsContexts.xml"));

        var option = "<option data-type=\"{0}\" value=\"{1}\" data-default=\"{3}\">{2}</option>";
        string optionValue = "";
        string optionText = "";
        string optionType = "";

        var contexts = xmlDocument.SelectNodes("/Contexts/Context");
        foreach (XmlNode context in contexts)
        {
          optionValue = context.SelectSingleNode("Value").InnerText;
          optionText = context.SelectSingleNode("Text").InnerText;
          optionType = context.Attributes["type"].Value.ToString();

          output += string.Format(option, optionType, optionValue, optionText, (optionType == type ? "true" : "false"));
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Same as GetMainAssertionContexts, but it reads SFTesterContexts.xml.
    /// </summary>
    private string GetMainContextOptions(string type)
    {
      if (string.IsNullOrEmpty(type))
      {
        return "";
      }

      try
      {
        string output = "";
        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("SFTesterContexts.xml"));

        var option = "<option data-type=\"{0}\" value=\"{1}\" data-default=\"{3}\">{2}</option>";
        string optionValue = "";
        string optionText = "";
        string optionType = "";

        var contexts = xmlDocument.SelectNodes("/Contexts/Context");
        foreach (XmlNode context in contexts)
        {
          optionValue = context.SelectSingleNode("Value").InnerText;
          optionText = context.SelectSingleNode("Text").InnerText;
          optionType = context.Attributes["type"].Value.ToString();

          output += string.Format(option, optionType, optionValue, optionText, (optionType == type ? "true" : "false"));
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Lists the comparer names of one group in AssertionComparers.xml. The option value is the
    /// name lowercased with spaces turned into hyphens, so "Is Equal To" has the value
    /// "is-equal-to". The assertion argument is not read.
    /// </summary>
    private string GetComparisonOptions(string assertion, string type)
    {
      try
      {
        string output = "";

        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("AssertionComparers.xml"));

        var option = "<option value=\"{1}\">{0}</option>";
        string classPath = "/Comparers/Groups/Group[@type='" + helper.XMLEscape(type) + "']/Comparer";

        var comparers = xmlDocument.SelectNodes(classPath);

        foreach (XmlNode comparer in comparers)
        {
          output += string.Format(option, comparer.InnerText, comparer.InnerText.ToLower().Replace(" ", "-"));
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve comparers + (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Same selection rules as GetContextOptions, read from AssertionsContexts.xml, so assertion
    /// choices also depend on whether the guid is a form or a view and on its subviews and
    /// subforms.
    /// </summary>
    private string GetAssertionContexts(string guid, string type)
    {
      try
      {
        string output = "";
        XmlDocument xmlDocument = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("AssertionsContexts.xml"));

        var option = "<option data-templatecontrol=\"{1}\" data-context=\"{2}\" value=\"{3}\" data-type=\"{4}\" {5} data-default=\"{6}\">{0}</option>";
        string templateControl = "";
        string context = "";
        string optionValue = "";
        string optionText = "";
        string optionType = "";
        string filter = "";
        bool show = false;
        string optionIsDefault = "";

        var elements = xmlDocument.SelectNodes("/Contexts/Context[@type='" + helper.XMLEscape(type) + "']/SubContexts/SubContext");
        SmartFormInfo info = GetFormInfo(guid);

        foreach (XmlNode element in elements)
        {
          XmlNode parentNode = element.ParentNode;

          show = (element.Attributes["isView"].Value == "true" && info.type == "view") || (element.Attributes["isForm"].Value == "true" && info.type == "form");
          if (parentNode.Attributes["checkSubviews"].Value == "true")
          {
            show = info.hasSubviews ? show : show && element.Attributes["hasSubview"].Value == "false";
          }

          if (parentNode.Attributes["checkSubforms"].Value == "true")
          {
            show = info.hasSubforms ? show : show && element.Attributes["hasSubform"].Value == "false";
          }

          if (show)
          {
            templateControl = element.SelectSingleNode("TemplateControl").InnerText;
            context = element.Attributes["context"].Value.ToString();
            optionValue = element.SelectSingleNode("Value").InnerText;
            optionText = element.SelectSingleNode("Text").InnerText;
            optionType = element.SelectSingleNode("Type").InnerText;
            filter = element.SelectSingleNode("Filter") != null ? string.Format("data-filter=\"{0}\"", element.SelectSingleNode("Filter").InnerText) : "";
            optionIsDefault = element.Attributes["isDefault"] != null ? element.Attributes["isDefault"].Value.ToString() : "false";

            output += string.Format(option, optionText, templateControl, context, optionValue, optionType, filter, optionIsDefault);
          }
        }

        return output;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to retrieve contexts (" + ex.Message + ")");
      }
    }

    /// <summary>
    /// Lists a view's controls for subview use. data-controlType holds the lowercased type, and the
    /// token is Guid.Empty, an underscore and the control ID, the same "prefix_ID" shape
    /// GetSubformViewControls builds from an instance ID.
    /// </summary>
    private string GetSubviewControls(string guid)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetViewDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var elements = document.SelectNodes("//Controls/Control");
      var option = "<option data-controlType=\"{0}\" data-token=\"{1}\" value=\"{1}\" data-category=\"{3}\">{2}</option>";
      string type = "";
      string name = "";
      string id = "";
      string category = "";

      foreach (XmlNode element in elements)
      {
        // The category is read before the filter check, so every control's type must be known to
        // ControlTypes, including types that are filtered out.
        category = ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[element.Attributes["Type"].Value].Category.ToString();

        type = element.Attributes["Type"].Value.ToLower();
        if (!filterControls.Contains(type + ";"))
        {
          // The option text is the value of the control's ControlName property.
          name = element.SelectSingleNode("./Properties/Property[Name=\"ControlName\"]/Value").InnerText;
          id = Guid.Empty + "_" + element.Attributes["ID"].Value;
          output += string.Format(option, type, id, name, category);
        }
      }

      return output;
    }

    private static string EscapeForJson(string s)
    {
      if (s == null || s.Length == 0)
      {
        return "";
      }

      char c = '\0';
      int i;
      int len = s.Length;
      // The capacity of length plus 4 is only a starting size; the builder grows as escapes are
      // added.
      StringBuilder sb = new StringBuilder(len + 4);

      for (i = 0; i < len; i += 1)
      {
        c = s[i];
        switch (c)
        {
          case '\\':
          // Both characters are prefixed with a backslash, so "a/b" becomes "a\/b".
          case '/':
            sb.Append('\\');
            sb.Append(c);
            break;
          case '\b':
            sb.Append("\\b");
            break;
          case '\t':
            sb.Append("\\t");
            break;
          case '\n':
            sb.Append("\\n");
            break;
          case '\f':
            sb.Append("\\f");
            break;
          case '\r':
            sb.Append("\\r");
            break;
          default:
            if (c < ' ')
            {
              string t = "000" + ((int)c).ToString("X");
              sb.Append("\\u" + t.Substring(t.Length - 4));
            }
            else
            {
              sb.Append(c);
            }
            break;
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Returns a JSON array with one row per test case, each row holding two cells of display and
    /// value: the identifier first, then the JSON-escaped, HTML-encoded description. The built-in
    /// path filters TestCase by plan and suite; the xml path works as in GetTestCaseSuites and also
    /// needs Method/TestSuite.
    /// </summary>
    private string GetTestCases(string xml, string testPlan, string testSuite)
    {
      string output = "[{0}]";
      string rows = "";
      string cell = "";
      string identifier = "";
      string description = "";

      SmartObjectCollection list = null;

      if (string.IsNullOrEmpty(xml))
      {
        // Get test cases
        var filters = new Dictionary<string, string>();
        filters.Add("Test_Plan", testPlan);
        filters.Add("Test_Suite", testSuite);

        list = ExecuteSmartObjectList(TestCase.SmartObjectGuid, "GetList", filters);
        identifier = "ID";
        description = "Title";
      }
      else
      {
        // Convert the xml to a smart object
        XmlDocument document = XmlHelper.CreateXmlDocument(xml);
        if (ControlHelper.ObfuscateMethodNames)
        {
          document = Decrypt(xml);
        }

        EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
        settings.ConnectToServer(settings.ConnectionString);
        SmartObjectClientServer server = new SmartObjectClientServer();
        server.CreateConnection().Open(settings.ConnectionString);

        SmartObject smartObject = server.GetSmartObject(Guid.Parse(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

        // Add required smart object parameters
        foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
        {
          smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
        }
        smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;

        string testPlanParam = document.SelectSingleNode("Method/TestPlan").InnerText;
        string testSuiteParam = document.SelectSingleNode("Method/TestSuite").InnerText;

        smartObject.Properties[testPlanParam].Value = testPlan;
        smartObject.Properties[testSuiteParam].Value = testSuite;

        // Get test cases
        var smartObjectList = server.ExecuteList(smartObject);

        // Set identifier and description
        identifier = document.SelectSingleNode("Method/Identifier").InnerText;
        description = document.SelectSingleNode("Method/Description").InnerText;
        list = smartObjectList.SmartObjectsList;
      }

      foreach (SmartObject so in list)
      {
        // Doubled braces are literal braces for string.Format. ID 5 with title "Login" gives
        // [{"display":"5","value":"5"},{"display":"Login","value":"Login"}].
        cell = "[{{\"display\":\"{0}\",\"value\":\"{0}\"}},{{\"display\":\"{1}\",\"value\":\"{1}\"}}]";
        cell = string.Format(cell,
          helper.HTMLEncodeString(so.Properties[identifier].Value),
          helper.HTMLEncodeString(EscapeForJson(so.Properties[description].Value)));

        rows += rows != "" ? "," + cell : cell;
      }

      return string.Format(output, rows);
    }

    /// <summary>
    /// Loads one repository test by ID and returns its stored Test value, the content SaveTest
    /// writes from the "value" parameter.
    /// </summary>
    private string GetTestXml(string id)
    {
      var filter = new Dictionary<string, string>() { { "ID", id } };

      return ExecuteSmartObjectScalar(TestRepository.SmartObjectGuid, "Load", filter).Properties["Test"].Value;
    }

    /// <summary>
    /// Lists repository suites as options with ID as the value, skipping ID "1", the parent that
    /// ImportTests assigns to new suites.
    /// </summary>
    private string GetTestSuites()
    {
      var list = ExecuteSmartObjectList(TestSuite.SmartObjectGuid, "GetList");

      string output = "";
      string option = "";

      foreach (SmartObject so in list)
      {
        if (so.Properties["ID"].Value != "1")
        {
          option = "<option value=\"{0}\">{1}</option>";

          output += string.Format(option,
            so.Properties["ID"].Value,
            helper.HTMLEncodeString(so.Properties["Name"].Value));
        }
      }

      return output;
    }

    /// <summary>
    /// Loads one repository test by ID and returns its Script property.
    /// </summary>
    private string GetTestScript(string id)
    {
      var filter = new Dictionary<string, string>() { { "ID", id } };

      return ExecuteSmartObjectScalar(TestRepository.SmartObjectGuid, "Load", filter).Properties["Script"].Value;
    }

    /// <summary>
    /// Lists repository tests as a JSON array of three-cell rows: name with ID, description, and
    /// suite name with suite ID. The suite filter applies only when testSuiteID is neither empty
    /// nor "all", in any case; the ID filter applies when testID is not empty.
    /// </summary>
    private string GetTests(string testSuiteID, string testID)
    {
      EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
      settings.ConnectToServer(settings.ConnectionString);
      SmartObjectClientServer server = new SmartObjectClientServer();
      server.CreateConnection().Open(settings.ConnectionString);

      SmartObject smartObject = server.GetSmartObject(TestRepository.SmartObjectGuid);
      smartObject.MethodToExecute = "GetList";

      if (!string.IsNullOrEmpty(testSuiteID) && testSuiteID.ToLower() != "all")
      {
        smartObject.Properties["Test_Suite"].Value = testSuiteID;
      }

      if (!string.IsNullOrEmpty(testID))
      {
        smartObject.Properties["ID"].Value = testID;
      }

      SmartObjectList list = server.ExecuteList(smartObject);

      List<TestCell[]> tests = new List<TestCell[]>();

      // create the required TestCell[] items
      foreach (SmartObject so in list.SmartObjectsList)
      {
        TestCell tName = new TestCell();
        TestCell tDescription = new TestCell();
        TestCell tTestSuite = new TestCell();

        // Each row loads its suite separately to get the suite's Name, so one call is made per
        // listed test.
        var testSuite = ExecuteSmartObjectScalar(TestSuite.SmartObjectGuid, "Load", "ID", so.Properties["Test_Suite"].Value);

        tName.display = helper.HTMLEncodeString(so.Properties["Name"].Value);
        tName.value = helper.HTMLEncodeString(so.Properties["ID"].Value);
        tDescription.display = helper.HTMLEncodeString(so.Properties["Description"].Value);
        tDescription.value = helper.HTMLEncodeString(so.Properties["Description"].Value);
        tTestSuite.display = helper.HTMLEncodeString(testSuite.Properties["Name"].Value);
        tTestSuite.value = helper.HTMLEncodeString(so.Properties["Test_Suite"].Value);

        tests.Add(new TestCell[] { tName, tDescription, tTestSuite });
      }

      var serializer = new JavaScriptSerializer();
      // JavaScriptSerializer turns the list of TestCell arrays into nested JSON arrays of cell
      // objects.
      return serializer.Serialize(tests);
    }

    /// <summary>
    /// Returns a parsed copy of the xml with method names passed through
    /// ControlHelper.DecryptSmartObjectMethodName, keyed by each method's SmartObject name. It
    /// accepts either a single Method root or a Methods root that holds several Method elements.
    /// </summary>
    private XmlDocument Decrypt(string xml)
    {
      XmlDocument document = XmlHelper.CreateXmlDocument(xml);
      XmlNode node = document.SelectSingleNode("Method/Name");
      if (node != null)
      {
        // get sm and decrypt
        string smName = document.SelectSingleNode("Method/SmartObject/Name").InnerText;
        node.InnerText = ControlHelper.DecryptSmartObjectMethodName(node.InnerText, smName);
      }
      else
      {
        foreach (XmlNode method in document.SelectNodes("Methods/Method"))
        {
          // get sm and decrypt
          string smName = method.SelectSingleNode("SmartObject/Name").InnerText;
          node = method.SelectSingleNode("Name");
          node.InnerText = ControlHelper.DecryptSmartObjectMethodName(node.InnerText, smName);
        }
      }

      return document;
    }

    /// <summary>
    /// Records a passed run and returns the id. With no xml, the built-in TestCase Save sets State
    /// "Passed", the current UTC time and the run URL; with xml, the described method runs with its
    /// mappings, the identifier, and the plan and suite when given.
    /// </summary>
    private string PassTestCase(string xml, string id, string testPlan, string testSuite, string url)
    {
      if (string.IsNullOrEmpty(xml))
      {
        // Using default methods
        var filter = new Dictionary<string, string>();
        filter.Add("ID", id);
        // The UTC time is formatted with the server's current culture.
        filter.Add("Last_Run_Date", DateTime.UtcNow.ToString());
        filter.Add("State", "Passed");
        filter.Add("Test_URL", url);

        ExecuteSmartObjectScalar(TestCase.SmartObjectGuid, "Save", filter);
      }
      else
      {
        // Convert the xml to a smart object
        XmlDocument document = XmlHelper.CreateXmlDocument(xml);
        if (ControlHelper.ObfuscateMethodNames)
        {
          document = Decrypt(xml);
        }

        EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
        settings.ConnectToServer(settings.ConnectionString);
        SmartObjectClientServer server = new SmartObjectClientServer();
        server.CreateConnection().Open(settings.ConnectionString);

        SmartObject smartObject = server.GetSmartObject(new Guid(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

        // Add required smart object parameters
        foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
        {
          smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
        }

        // Set identifier
        string identifierParam = document.SelectSingleNode("Method/Identifier").InnerText;
        // The test case id goes into the property named by Method/Identifier, after the mappings,
        // so it replaces any mapped value for that property.
        smartObject.Properties[identifierParam].Value = id;

        // Method/TestPlan and, below, Method/TestSuite are only read when a value was supplied, so
        // those elements may be absent when the client sends none.
        if (!string.IsNullOrEmpty(testPlan))
        {
          string testPlanParam = document.SelectSingleNode("Method/TestPlan").InnerText;
          smartObject.Properties[testPlanParam].Value = testPlan;
        }

        if (!string.IsNullOrEmpty(testSuite))
        {
          string testSuiteParam = document.SelectSingleNode("Method/TestSuite").InnerText;
          smartObject.Properties[testSuiteParam].Value = testSuite;
        }

        // Finalise
        smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;
        server.ExecuteScalar(smartObject);
      }

      return id;
    }

    /// <summary>
    /// Same as PassTestCase but records State "Failed". The built-in path stores the URL as an HTML
    /// anchor whose href and text are the encoded URL, while PassTestCase stores the plain URL.
    /// </summary>
    private string FailTestCase(string xml, string id, string testPlan, string testSuite, string url)
    {
      if (string.IsNullOrEmpty(xml))
      {
        // Using default methods
        var filter = new Dictionary<string, string>();
        filter.Add("ID", id);
        filter.Add("Last_Run_Date", DateTime.UtcNow.ToString());
        filter.Add("State", "Failed");
        filter.Add("Test_URL", string.Format("<a href='{0}'>{0}</a>", HttpUtility.HtmlEncode(url)));

        ExecuteSmartObjectScalar(TestCase.SmartObjectGuid, "Save", filter);
      }
      else
      {
        // Convert the xml to a smart object
        XmlDocument document = XmlHelper.CreateXmlDocument(xml);
        if (ControlHelper.ObfuscateMethodNames)
        {
          document = Decrypt(xml);
        }

        EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
        settings.ConnectToServer(settings.ConnectionString);
        SmartObjectClientServer server = new SmartObjectClientServer();
        server.CreateConnection().Open(settings.ConnectionString);

        SmartObject smartObject = server.GetSmartObject(new Guid(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

        // Add required smart object parameters
        foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
        {
          smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
        }

        // Set identifier
        string identifierParam = document.SelectSingleNode("Method/Identifier").InnerText;
        smartObject.Properties[identifierParam].Value = id;

        if (!string.IsNullOrEmpty(testPlan))
        {
          string testPlanParam = document.SelectSingleNode("Method/TestPlan").InnerText;
          smartObject.Properties[testPlanParam].Value = testPlan;
        }


        if (!string.IsNullOrEmpty(testSuite))
        {
          string testSuiteParam = document.SelectSingleNode("Method/TestSuite").InnerText;
          smartObject.Properties[testSuiteParam].Value = testSuite;
        }

        // Finalise
        smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;
        server.ExecuteScalar(smartObject);
      }

      return id;
    }

    /// <summary>
    /// Creates a bug through the SmartObject method described by the xml, which has no built-in
    /// default. The mappings are applied first, then the title, message and link are written into
    /// the properties named by Method/Title, Method/Description and Method/Link. The new row's "ID"
    /// property is returned, whatever Method/Identifier names.
    /// </summary>
    private string CreateBug(string xml, string title, string messages, string link)
    {
      XmlDocument document = XmlHelper.CreateXmlDocument(xml);
      if (ControlHelper.ObfuscateMethodNames)
      {
        document = Decrypt(xml);
      }

      EnvironmentSettingsManager settings = ConnectionClass.GetEnvironmentSettingsManagerInstance();
      settings.ConnectToServer(settings.ConnectionString);
      SmartObjectClientServer server = new SmartObjectClientServer();
      server.CreateConnection().Open(settings.ConnectionString);

      SmartObject smartObject = server.GetSmartObject(new Guid(document.SelectSingleNode("Method/SmartObject/ID").InnerText));

      // Add required smart object parameters
      foreach (XmlNode node in document.SelectNodes("Method/Mappings/Mapping"))
      {
        smartObject.Properties[node.SelectSingleNode("Name").InnerText].Value = node.SelectSingleNode("Value").InnerText;
      }

      // Create new bug using details provided, override with supplied information
      string titleParam = document.SelectSingleNode("Method/Title").InnerText;
      smartObject.Properties[titleParam].Value = title;

      string descriptionParam = document.SelectSingleNode("Method/Description").InnerText;
      smartObject.Properties[descriptionParam].Value = messages;

      string linkParam = document.SelectSingleNode("Method/Link").InnerText;
      smartObject.Properties[linkParam].Value = link;

      // Finalise
      smartObject.MethodToExecute = document.SelectSingleNode("Method/Name").InnerText;
      smartObject = server.ExecuteScalar(smartObject);
      return smartObject.Properties["ID"].Value;
    }

    /// <summary>
    /// Saves a repository test from whichever values are non-empty, so blank fields are left out of
    /// the call, and returns the resulting ID. An empty id or "0" sends no ID, which is the form
    /// SaveAsTest always uses.
    /// </summary>
    private string SaveTest(string name, string description, string value, string script, string testSuite, string id)
    {
      var properties = new Dictionary<string, string>();
      if (!string.IsNullOrEmpty(id) && id != "0")
      {
        properties.Add("ID", id);
      }

      if (!string.IsNullOrEmpty(name))
      {
        properties.Add("Name", name);
      }

      if (!string.IsNullOrEmpty(description))
      {
        properties.Add("Description", description);
      }

      if (!string.IsNullOrEmpty(value))
      {
        // The indexer is used here while the other keys use Add; since "Test" is not added
        // anywhere else, both behave the same.
        properties["Test"] = value;
      }

      if (!string.IsNullOrEmpty(script))
      {
        properties.Add("Script", script);
      }

      if (!string.IsNullOrEmpty(testSuite))
      {
        properties.Add("Test_Suite", testSuite);
      }

      return ExecuteSmartObjectScalar(TestRepository.SmartObjectGuid, "Save", properties).Properties["ID"].Value;
    }

    /// <summary>
    /// Takes a JSON array of IDs such as ["3","9"] and runs Delete once per ID, returning "true"
    /// after the last one. An exception stops the loop and is reported through ProcessRequest's
    /// error path.
    /// </summary>
    private string DeleteTest(string idList)
    {
      var serializer = new JavaScriptSerializer();
      var ids = serializer.Deserialize<List<string>>(idList);

      foreach (var id in ids)
      {
        var filters = new Dictionary<string, string>() { { "ID", id } };
        ExecuteSmartObjectScalar(TestRepository.SmartObjectGuid, "Delete", filters);
      }

      return "true";
    }

    /// <summary>
    /// Always sends a null id to SaveTest, so the Save call carries no ID.
    /// </summary>
    private string SaveAsTest(string name, string description, string value, string script, string testSuite)
    {
      return SaveTest(name, description, value, script, testSuite, null);
    }

    /// <summary>
    /// Lists a form's controls with data-parameters="Drop". Unlike the view listings,
    /// data-controlType keeps the original casing of the Type attribute, and the token carries the
    /// Guid.Empty prefix used for controls on the form itself.
    /// </summary>
    private string GetFormControls(string guid, string context)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetFormDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var elements = document.SelectNodes("//Controls/Control");
      var option = "<option data-parameters=\"Drop\" data-controlType=\"{0}\" data-token=\"{1}\" value=\"{1}\" data-category=\"{3}\">{2}</option>";
      string type = "";
      string name = "";
      string id = "";
      string category = "";

      foreach (XmlNode element in elements)
      {
        category = ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[element.Attributes["Type"].Value].Category.ToString();

        type = element.Attributes["Type"].Value.ToLower();
        if (!filterControls.Contains(type + ";"))
        {
          name = element.SelectSingleNode("./Properties/Property[Name=\"ControlName\"]/Value").InnerText;
          id = Guid.Empty + "_" + element.Attributes["ID"].Value;
          output += string.Format(option, element.Attributes["Type"].Value, id, name, category);
        }
      }

      return output;
    }

    /// <summary>
    /// Lists the controls of a view placed on a form. The token is the encoded instanceID from
    /// GetFormViewsForControls plus "_" plus the control ID, so controls of two placements of the
    /// same view get different tokens. Control names are HTML-encoded here.
    /// </summary>
    private string GetSubformViewControls(string guid, string instanceID)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetViewDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var elements = document.SelectNodes("//Controls/Control");

      var option = "<option data-controlType=\"{0}\" data-token=\"{1}\" value=\"{1}\" data-category=\"{3}\">{2}</option>";
      string type = "";
      string name = "";
      string id = "";
      string category = "";

      foreach (XmlNode element in elements)
      {
        category = ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[element.Attributes["Type"].Value].Category.ToString();

        type = element.Attributes["Type"].Value.ToLower();
        if (!filterControls.Contains(type + ";"))
        {
          name = helper.HTMLEncodeString(element.SelectSingleNode("./Properties/Property[Name=\"ControlName\"]/Value").InnerText);
          id = helper.HTMLEncodeString(instanceID) + "_" + element.Attributes["ID"].Value;

          output += string.Format(option, type, id, name, category);
        }
      }

      return output;
    }

    /// <summary>
    /// Lists a view's controls with the bare control ID as the value, no prefix, and the
    /// HTML-encoded context echoed in data-context. The filter and category lookup work as in
    /// GetSubviewControls.
    /// </summary>
    private string GetViewControls(string guid, string context)
    {
      string output = "";

      string definition = ConnectionClass.GetFormsManager().GetViewDefinition(new Guid(guid));

      if (string.IsNullOrEmpty(definition))
      {
        return output;
      }

      XmlDocument document = XmlHelper.CreateXmlDocument(definition);
      var elements = document.SelectNodes("//Controls/Control");
      var option = "<option data-parameters=\"Drop\" data-context=\"{4}\"" + " data-controlType=\"{0}\" value=\"{1}\" data-category=\"{3}\">{2}</option>";
      string encodedContext = helper.HTMLEncodeString(context);
      string type = "";
      string name = "";
      string id = "";
      string category = "";

      foreach (XmlNode element in elements)
      {
        category = ConnectionClass.GetFormsManager().GetControlTypes().ControlTypes[element.Attributes["Type"].Value].Category.ToString();

        type = element.Attributes["Type"].Value.ToLower();
        if (!filterControls.Contains(type + ";"))
        {
          name = element.SelectSingleNode("./Properties/Property[Name=\"ControlName\"]/Value").InnerText;
          id = element.Attributes["ID"].Value;

          output += string.Format(option, element.Attributes["Type"].Value, id, helper.HTMLEncodeString(name), category, encodedContext);
        }
      }

      return output;
    }
  }
}
