using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Xunit;

namespace SourceCode.Forms.Site.Tests
{
    public class SiteTests
    {
        /// <summary>
        /// The forms site (361_SourceCode/site) under the xsp4 stand-in, as the README serves it: a page
        /// of its build answers, and the site's content security policy module adds the policy from the
        /// configuration, the report-only policy with its report endpoint appended.
        /// </summary>
        [Fact]
        public void PageIsServedWithTheContentSecurityPolicy()
        {
            Serve("ErrorPages/PageNotFound.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("could not be found", body);
                Assert.StartsWith("default-src *;", response.Headers["Content-Security-Policy"]);
                Assert.EndsWith("; report-uri /designer/ContentSecurityPolicyReportHandler.ashx", response.Headers["Content-Security-Policy-Report-Only"]);
            });
        }

        /// <summary>
        /// The category dialog of the site opened for a new category: the category asked for becomes the new
        /// one's parent, in the first category system.
        /// </summary>
        [Fact]
        public void NewCategoryDialogTakesTheParentCategory()
        {
            Serve("Categories/CategoryDialogs.aspx?catid=5&action=new", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("id=\"CategoryDialogPanel_ParentCategoryID\" type=\"hidden\" value=\"5\"", body);
                Assert.Contains("id=\"CategoryDialogPanel_CategorySystemID\" type=\"hidden\" value=\"1\"", body);
            });
        }

        /// <summary>
        /// The page the site sends users to who may not use it: it answers, laid out for the request's
        /// left-to-right culture.
        /// </summary>
        [Fact]
        public void NotAuthorisedPageIsLaidOutForTheCulture()
        {
            Serve("NotAuthorised.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<html dir=\"ltr\">", body);
            });
        }

        /// <summary>
        /// A SmartObject request of the runtime's broker: its properties' values, cleared flags and
        /// multiple values (a single literal or an array of literals) are read up to each object's end.
        /// </summary>
        [Fact]
        public void BrokerSmartObjectRequestIsRead()
        {
            var json = "{\"guid\":\"0b5c2f1e-8a9d-4c3b-9e7f-1a2b3c4d5e6f\",\"resultName\":\"r1\",\"method\":{\"name\":\"List\"},"
                + "\"properties\":{\"Name\":{\"value\":\"Ann\"},\"Note\":{\"cleared\":\"true\"},"
                + "\"Tags\":{\"multipleValues\":[\"a\",\"b\"]},\"Code\":{\"multipleValues\":\"c\"}}}";
            var reader = new SourceCode.Json.JsonReader(json);
            reader.Read();
            var smartObject = new SourceCode.Forms.Runtime.Execution.BrokerSmartObject(reader);

            Assert.Equal(new Guid("0b5c2f1e-8a9d-4c3b-9e7f-1a2b3c4d5e6f"), smartObject.Guid);
            Assert.Equal("List", smartObject.Method.Name);
            Assert.Equal(4, smartObject.Properties.Count);
            Assert.Equal("Ann", smartObject.Properties[0].Value);
            Assert.True(smartObject.Properties[1].Cleared);
            Assert.Equal("ab", smartObject.Properties[2].MultipleValues.Value);
            Assert.Equal("c", smartObject.Properties[3].MultipleValues.Value);
        }

        /// <summary>
        /// The process objects of the runtime's broker write what they read back from the browser: the instance's
        /// folder, the destination's process instance id and the workflow metadata's value.
        /// </summary>
        [Fact]
        public void BrokerProcessObjectsWriteWhatTheyRead()
        {
            var json = new System.Text.StringBuilder();
            using (var writer = new SourceCode.Json.JsonWriter(json))
            {
                writer.WriteStartArray();
                new SourceCode.Forms.Runtime.Execution.BrokerProcessInstance { Folder = "Sales", Originator = { DisplayName = "Ann" } }.WriteJson(writer);
                new SourceCode.Forms.Runtime.Execution.BrokerProcessActivityInstanceDestination { ProcInstID = "42" }.WriteJson(writer);
                writer.WriteStartObject();
                new SourceCode.Forms.Runtime.Execution.WorkflowBrokerMetaData { Type = "Text", Value = "Approved" }.WriteJson(writer);
                writer.WriteEndObject();
                writer.WriteEndArray();
            }

            Assert.Contains("\"Folder\":\"Sales\"", json.ToString());
            Assert.Contains("\"ProcInstID\":\"42\"", json.ToString());
            Assert.Contains("\"value\":\"Approved\"", json.ToString());
        }

        /// <summary>
        /// A literal rule value is unescaped as a script string: an escaped backslash stays a backslash, even before
        /// a letter such as n.
        /// </summary>
        [Fact]
        public void LiteralValueKeepsAnEscapedBackslash()
        {
            var value = new SourceCode.Forms.Runtime.Server.Execution.Sources.Value();
            value.Initialize(new SourceCode.Forms.Runtime.Server.Model.SourceModel(@"C:\\new\tfolder"), null, null);

            Assert.Equal("C:\\new\tfolder", value.Evaluate());
        }

        /// <summary>
        /// A list posted for a workbook whose cells carry their id besides their display text and data type: the
        /// cells are read.
        /// </summary>
        [Fact]
        public void WorkbookListCellsWithAnIdAreRead()
        {
            var document = new SourceCode.Forms.Runtime.Xlsx.Document("{\"rows\":[{\"cells\":[{\"id\":\"c1\",\"display\":\"Ann\",\"datatype\":\"Text\"},{\"display\":\"Bob\"}]}]}");

            Assert.Equal(new[] { "Ann", "Bob" }, document.Rows[0].Cells.Select(c => c.Display));
        }

        /// <summary>
        /// The combined resource handler the site registers: the style sheets a combined URL names are fetched from
        /// the site and joined, in order, in one style sheet response.
        /// </summary>
        [Fact]
        public void CombinedResourceJoinsTheNamedStyleSheets()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../361_SourceCode/site"));
            string first = Path.Combine(root, "combined-test-a.css"), second = Path.Combine(root, "combined-test-b.css");
            File.WriteAllText(first, ".a { color: red; }");
            File.WriteAllText(second, ".b { color: blue; }");
            try
            {
                string url = SourceCode.Forms.AppFramework.CombinedResourceUtility.GetCombinedResourceUrl(new[] { "combined-test-a.css", "combined-test-b.css" }, "c");
                Serve(url.TrimStart('/'), (response, body) =>
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("text/css", response.ContentType);
                    Assert.Matches(@"(?s)/\* Source: /combined-test-a.css \*/\s*\.a \{ color: red; \}\s*/\* Source: /combined-test-b.css \*/\s*\.b \{ color: blue; \}", body);
                });
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        /// <summary>
        /// The resource script handler asked for a resource the site does not hold: it answers 500 with its fixed
        /// message, not the exception with its stack.
        /// </summary>
        [Fact]
        public void ResourceScriptHandlerAnswersAFailureWithoutTheException()
        {
            Serve("JsonResources.axd?resources=Nope", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("Failed To Build Resource", body);
            });
        }

        /// <summary>
        /// A mail message whose body element is empty is read with an empty body.
        /// </summary>
        [Fact]
        public void MailMessageWithAnEmptyBodyIsRead()
        {
            var mail = new SourceCode.Forms.AppFramework.Runtime.Mail.MailModel();
            mail.FromXml("<mailmessage><body></body></mailmessage>");
            Assert.Equal(string.Empty, mail.Body);
        }

        /// <summary>
        /// The package resolve page of the SharePoint deployment site, on the forms site's base page: it registers the
        /// anti-XSRF settings as the script variables its requests read, then the common script bundle.
        /// </summary>
        [Fact]
        public void DeploymentResolvePageRegistersTheAntiXsrfVariables()
        {
            Serve("DeploymentResolve.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Matches(@"(?s)var __antiXsrfEnabled = true; var __xsrfTokenName = 'XSRFToken'; var __xsrfCookieName = 'XSRFCookie';.*src=""/Bundles/Js/Common""", body);
            }, "156_SourceCode/site");
        }

        /// <summary>
        /// The SharePoint deployment site's error page, on the site's master page.
        /// </summary>
        [Fact]
        public void DeploymentErrorPageIsServedOnTheSiteMasterPage()
        {
            Serve("ErrorPage.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Matches(@"(?s)<title>\s*Deployment\s*</title>.*<form method=""post"" action=""ErrorPage.aspx"" id=""ctl00_form1"">.*<h1>Error</h1>", body);
            }, "156_SourceCode/site");
        }

        /// <summary>
        /// The site's file handler asked for a list as a workbook (a posted list): it answers the workbook as a
        /// download named as asked, with the spreadsheet type its content types give the extension.
        /// </summary>
        [Fact]
        public void FileHandlerAnswersAListAsAWorkbook()
        {
            string list = Uri.EscapeDataString("{\"rows\":[{\"cells\":[{\"display\":\"Ann\",\"datatype\":\"Text\"}]}]}");
            Serve("Runtime/Files.ashx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.ContentType);
                Assert.StartsWith("attachment; filename=\"list.xlsx\"", response.Headers["Content-Disposition"]);
                Assert.StartsWith("PK", body);
            }, form: "_xlsxFileName=list.xlsx&_listXlsxData=" + list);
        }

        /// <summary>
        /// The anti-forgery check of the site's XSRF module on a handler that validates the token: refused without
        /// the cookie, without the token, or with a token that is not the cookie's; passed when they match.
        /// </summary>
        [Fact]
        public void AntiForgeryCheckNeedsTheTokenOfItsCookie()
        {
            var handler = new TokenValidatingHandler();
            Func<string, HttpCookie, SourceCode.Forms.AppFramework.AntiXsrfCheckResult> check = (query, cookie) =>
            {
                var context = new HttpContext(new HttpRequest("AJAXCall.ashx", "http://localhost/AJAXCall.ashx", query), new HttpResponse(TextWriter.Null));
                var cookies = new HttpCookieCollection();
                if (cookie != null) cookies.Add(cookie);
                return SourceCode.Forms.AppFramework.XSRFModule.CheckForValidXSRFToken(context, cookies, handler);
            };

            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED, check("XSRFToken=abc", null));
            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED, check("", new HttpCookie("XSRFCookie", "abc")));
            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH, check("XSRFToken=xyz", new HttpCookie("XSRFCookie", "abc")));
            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.PASSED, check("XSRFToken=abc", new HttpCookie("XSRFCookie", "abc")));
        }

        /// <summary>
        /// A path of the anti-forgery ignore list skips the check for that path alone: a handler type first seen
        /// on an ignored path is still checked on its other paths.
        /// </summary>
        [Fact]
        public void AnIgnoredPathSkipsTheAntiForgeryCheckForThatPathAlone()
        {
            var settings = new System.Collections.Specialized.NameValueCollection(SourceCode.Forms.AppFramework.ConfigurationHelper.ConfigManager.AppSettings);
            settings["AntiXSRF.IgnoreFilePathList"] = "Export.ashx";
            SourceCode.Forms.AppFramework.ConfigurationHelper.ConfigManager = new Settings(settings);
            SourceCode.Forms.AppFramework.XSRFModule.InitConfig();
            SourceCode.Forms.AppFramework.ConfigurationHelper.ConfigManager = null;

            var handler = new TokenValidatingHandler();
            Func<string, SourceCode.Forms.AppFramework.AntiXsrfCheckResult> check = path =>
                SourceCode.Forms.AppFramework.XSRFModule.CheckForValidXSRFToken(new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, path, "", TextWriter.Null)), new HttpCookieCollection(), handler);

            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.PASSED, check("Export.ashx"));
            Assert.Equal(SourceCode.Forms.AppFramework.AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED, check("AJAXCall.ashx"));
        }

        private class Settings : SourceCode.Forms.Utilities.IConfigurationManager
        {
            public Settings(System.Collections.Specialized.NameValueCollection appSettings) { AppSettings = appSettings; }

            public System.Collections.Specialized.NameValueCollection AppSettings { get; }
        }

        /// <summary>
        /// The date picker's calendar handler: a month is drawn from the configured first day of the week on or
        /// before the month's first day, seven rows of day numbers in the format culture's names.
        /// </summary>
        [Fact]
        public void CalendarIsDrawnFromTheConfiguredFirstDayOfWeek()
        {
            Serve("Runtime/CalendarAJAXCall.ashx?method=getCalendar&value=2024-05-17&configuredFirstDayOfWeek=1&dataType=date&formatCultureName=en-US&cultureName=en-US", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("({heading:'May 2024',", body);
                var dayNames = System.Globalization.CultureInfo.GetCultureInfo("en-US").DateTimeFormat.ShortestDayNames;
                Assert.Contains($"drawingDate:'2024-04-29',days:['{dayNames[1]}','{dayNames[2]}',", body);
                Assert.Contains($"'{dayNames[0]}',parseInt('29', 10),", body);
                Assert.Contains("parseInt('30', 10),parseInt('01', 10)", body);
            });
        }

        /// <summary>
        /// A month that starts on the configured first day of the week is drawn with the whole week before it.
        /// </summary>
        [Fact]
        public void CalendarMonthStartingOnTheFirstDayShowsThePreviousWeek()
        {
            Serve("Runtime/CalendarAJAXCall.ashx?method=getCalendar&value=2024-09-10&configuredFirstDayOfWeek=0&dataType=date", (response, body) =>
            {
                Assert.Contains("drawingDate:'2024-08-25',", body);
            });
        }

        /// <summary>
        /// A request the date picker's calendar handler cannot read: the exception handler answers it as the error
        /// XML, titled and described with the texts of the site's global resources.
        /// </summary>
        [Fact]
        public void CalendarAnswersAnUnreadableDateWithTheErrorXml()
        {
            Serve("Runtime/CalendarAJAXCall.ashx?method=getCalendar&value=notadate&dataType=date", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("<Exception ExtendedDetail=\"F\" Title=\"Error\" Description=\"An error has occurred.\"><Type Name=\"Type\">System.FormatException</Type>", body);
            });
        }

        /// <summary>
        /// The expression builder's functions asked of the site's expressions handler: it runs up to the forms server
        /// (none here) and answers the failure as the error XML with status 500.
        /// </summary>
        [Fact]
        public void ExpressionFunctionsWithoutTheFormsServerAnswerTheErrorXml()
        {
            Serve("Expressions/AJAXCall.ashx?action=getfunctions", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("text/xml", response.ContentType);
                Assert.StartsWith("<Exception ", body);
                Assert.Contains("<Type Name=\"Type\">System.Net.Sockets.SocketException</Type>", body);
            });
        }

        /// <summary>
        /// The rule designer saving a view's rule through the rules handler: the posted rule (URL-encoded once more, as
        /// the handler decodes it) is read, and the save runs up to the forms server (none here), answered as the error XML.
        /// </summary>
        [Fact]
        public void RuleSaveWithoutTheFormsServerAnswersTheErrorXml()
        {
            Serve("Rules/AJAXCall.ashx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/xml", response.ContentType);
                Assert.StartsWith("<Exception ", body);
                Assert.Contains("<Type Name=\"Type\">System.Net.Sockets.SocketException</Type>", body);
            }, form: "method=SaveRule&context=View&ruleDef=" + Uri.EscapeDataString(Uri.EscapeDataString("<Rules><Rule/></Rules>")));
        }

        /// <summary>
        /// The site's framework call handler asked for its Ping without a body: the method is found for the XML answer,
        /// handed the request and the writer, and its document is answered.
        /// </summary>
        [Fact]
        public void FrameworkCallAnswersPing()
        {
            Serve("Utilities/FrameworkCall.ashx?__targetType=" + Uri.EscapeDataString("SourceCode.Forms.Utilities.FrameworkCall, SourceCode.Forms") + "&__targetMethod=Ping", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/xml", response.ContentType);
                Assert.Equal("<pong />", body.TrimStart('\uFEFF'));
            });
        }

        /// <summary>
        /// A method the framework call's target does not hold: the answer is the error XML naming the method, with the
        /// refusal in the status description.
        /// </summary>
        [Fact]
        public void FrameworkCallAnswersAnUnknownMethodWithTheErrorXml()
        {
            Serve("Utilities/FrameworkCall.ashx?__targetType=" + Uri.EscapeDataString("SourceCode.Forms.Utilities.FrameworkCall, SourceCode.Forms") + "&__targetMethod=Pong", (response, body) =>
            {
                Assert.Equal("NotImplemented", response.StatusDescription);
                Assert.Contains("<Message Name=\"Message\">The method 'Pong' was not found.</Message>", body);
            });
        }

        /// <summary>
        /// A call of the web designer's web service (352_WebForms/site): the service loads the web designer framework its
        /// Web.config names, which opens the host server (none here), and answers the refusal as the error XML.
        /// </summary>
        [Fact]
        public void WebDesignerServiceAnswersTheHostServerRefusal()
        {
            Serve("FrameworkInterop.asmx/GetUsers", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<string xmlns=\"http://tempuri.org/\">&lt;Error&gt;The host server could not be reached.&lt;/Error&gt;</string>", body);
            }, "352_WebForms/site", "searchValue=ann&searchType=User&label=People&extraData=&QueryString=");
        }

        /// <summary>
        /// The web designer's start page without the host server: it sends the user, with the framework's error in the
        /// session, to the error page, which shows it.
        /// </summary>
        [Fact]
        public void WebDesignerStartPageShowsTheHostServerErrorOnTheErrorPage()
        {
            Serve("WebDesigner.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.StartsWith("/ErrorPage.aspx?Source=", response.ResponseUri.PathAndQuery);
                Assert.Contains("<div id=\"ErrorMessageNew\">The host server could not be reached.</div>", body);
            }, "352_WebForms/site");
        }

        /// <summary>
        /// The add properties dialog for a simple (not composite) SmartObject: its grid's new property row has the
        /// SmartBox check box checked, and the column shown only for composite objects stays hidden.
        /// </summary>
        [Fact]
        public void AddPropertiesDialogDefaultsANewPropertyToSmartBox()
        {
            Serve("SmartObjects/AddPropertiesDialog.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<input type=\"checkbox\" id=\"NewSOPropertySmartBox\" class=\"input-control\" checked=\"checked\"", body);
                Assert.Contains("<td class=\"hidden\">", body);
            });
        }

        /// <summary>
        /// The categories AJAX handler asked with a system id that is not a number: it answers the failure as the
        /// error XML, after cleaning up clients it never opened.
        /// </summary>
        [Fact]
        public void CategoriesHandlerAnswersAMalformedSystemIdWithTheErrorXml()
        {
            Serve("Categories/CategoriesAjax.ashx?systemid=x&action=load", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/xml", response.ContentType);
                Assert.StartsWith("<Exception ExtendedDetail=\"F\" Title=\"Error\" Description=\"An error has occurred.\"><Type Name=\"Type\">System.FormatException</Type>", body);
            });
        }

        /// <summary>
        /// The error page given an error by its caller: the title and message are shown HTML-encoded, the message's
        /// line breaks as breaks, and without extended error detail the detail block stays out.
        /// </summary>
        [Fact]
        public void ErrorPageShowsThePostedErrorEncoded()
        {
            Serve("Error.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains(">Save failed</h1>", body);
                Assert.Contains("<p>Line one<br/>Line two &amp; three</p>", body);
                Assert.DoesNotContain("at Save()", body);
            }, form: "errTitle=Save+failed&errDetail=at+Save()&errMessage=" + Uri.EscapeDataString("Line one" + Environment.NewLine + "Line two & three"));
        }

        /// <summary>
        /// The host page asked for a site class: the class goes on the body of the outer master page, two masters up.
        /// </summary>
        [Fact]
        public void HostPagePutsTheSiteClassOnTheOuterMastersBody()
        {
            Serve("Host.aspx?siteclass=wide", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<body id=\"ctl00_ctl00_PageBody\" class=\"wide\">", body);
            });
        }

        /// <summary>
        /// The resource scripts that pages and controls name as ~/JsonResources.axd: the named global resources are
        /// answered as a script object of their texts.
        /// </summary>
        [Fact]
        public void ResourceScriptHandlerAnswersTheNamedGlobalResources()
        {
            Serve("JsonResources.axd?resources=CommonActions", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/javascript", response.ContentType);
                Assert.Matches(@"Resources\.CommonActions =\s*\{\s*ErrorText: ""Error""\s*\}", body);
            });
        }

        /// <summary>
        /// The runtime AJAX handler asked for the number and currency formatting of two cultures: each culture answers
        /// with those parts only, as its CultureInfo gives them.
        /// </summary>
        [Fact]
        public void RuntimeAjaxHandlerGivesTheAskedFormattingOfEachCulture()
        {
            Serve("Runtime/AJAXCall.ashx?method=getCultures&styleResultTypes=Number,%20Currency&filterIdentifiers=en-US,fr-FR", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/xml", response.ContentType);
                var cultures = System.Xml.Linq.XElement.Parse(body).Elements("Culture").ToList();
                Assert.Equal(new[] { "en-US", "fr-FR" }, cultures.Select(c => (string)c.Attribute("Name")));
                var french = System.Globalization.CultureInfo.GetCultureInfo("fr-FR").NumberFormat;
                Assert.Equal(french.CurrencySymbol, (string)cultures[1].Element("Currency").Attribute("Symbol"));
                Assert.Equal(french.NumberDecimalSeparator, (string)cultures[1].Element("Number").Attribute("DecimalSeparator"));
                Assert.Equal(new[] { "Number", "Currency" }, cultures[0].Elements().Select(e => e.Name.LocalName));
            });
        }

        /// <summary>
        /// The runtime AJAX handler asked for one time zone by its id in other case: only that zone answers, with its
        /// base offset in minutes.
        /// </summary>
        [Fact]
        public void RuntimeAjaxHandlerGivesTheTimeZoneOfTheId()
        {
            Serve("Runtime/AJAXCall.ashx?method=getTimeZones&id=europe/paris", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var zone = Assert.Single(System.Xml.Linq.XElement.Parse(body).Elements("TimeZone"));
                Assert.Equal("Europe/Paris", (string)zone.Element("Id"));
                Assert.Equal(TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris").BaseUtcOffset.TotalMinutes, (double)zone.Element("BaseUtcOffset"));
            });
        }

        /// <summary>
        /// The shared resources handler asked for culture details by an anonymous user who does not connect as the app
        /// pool: it builds nothing and sends the same query to the per-user handler.
        /// </summary>
        [Fact]
        public void SharedResourcesSendAnAnonymousUserToThePerUserHandler()
        {
            Serve("Runtime/SharedResources.ashx?method=getCultureDetails&cultures=en-US", (response, body) =>
            {
                Assert.Equal("/Runtime/UserResources.ashx?method=getCultureDetails&cultures=en-US", response.ResponseUri.PathAndQuery);
            });
        }

        /// <summary>
        /// The runtime's message page given a message definition (encoded once more, as it decodes it): its heading and
        /// body are shown, the body's line breaks as breaks, and its title names the page.
        /// </summary>
        [Fact]
        public void MessagePageShowsTheMessageDefinition()
        {
            string message = Uri.EscapeDataString(Uri.EscapeDataString("<message><title>Saved</title><heading>Request saved</heading><body>Line one\nLine two</body></message>"));
            Serve("Runtime/Message.aspx?message=" + message, (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Matches(@"<title>\s*Saved\s*</title>", body);
                Assert.Contains("<h1 id=\"MessageHeading\">Request saved</h1>", body);
                Assert.Contains("<div id=\"MessageBody\">Line one<br/>Line two</div>", body);
            });
        }

        /// <summary>
        /// The message page shows a heading and body that hold markup characters as text.
        /// </summary>
        [Fact]
        public void MessagePageShowsTheMessageTextAsText()
        {
            string message = Uri.EscapeDataString(Uri.EscapeDataString("<message><heading>Tom &amp; Jerry</heading><body>1 &lt; 2</body></message>"));
            Serve("Runtime/Message.aspx?message=" + message, (response, body) =>
            {
                Assert.Contains("<h1 id=\"MessageHeading\">Tom &amp; Jerry</h1>", body);
                Assert.Contains("<div id=\"MessageBody\">1 &lt; 2</div>", body);
            });
        }

        /// <summary>
        /// The view page asked for a view whose id the anonymous check cannot read (it leaves the request to the page): the
        /// page registers its scripts, then runs its render path up to the forms server (none here), whose user design
        /// versions it checks the view against first; the failure is the request's error.
        /// </summary>
        [Fact]
        public void ViewPageRunsUpToTheFormsServer()
        {
            Serve("Runtime/View.aspx?_ID=orders", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("Connection refused", body);
                Assert.Matches(@"UserVersionCache\.GetVersion[^\n]*\n\s*at SourceCode\.Forms\.Web\.Runtime\.View\.DoLoad", HttpUtility.HtmlDecode(body));
            });
        }

        /// <summary>
        /// A view asked by name goes first through the site's anonymous authorization module, which looks the view up as
        /// the app pool: here it stops at the app pool's Windows identity, which Mono does not give.
        /// </summary>
        [Fact]
        public void ViewByNameGoesThroughTheAnonymousCheck()
        {
            Serve("Runtime/View.aspx?_Name=Orders", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("AnonymousAuthorizationModule.IsAnonymousView", body);
            });
        }

        /// <summary>
        /// The sign-in page shows its form (user name, password and remember-me), with the common resources as script
        /// variables and objects of the resource script handler.
        /// </summary>
        [Fact]
        public void LoginPageShowsItsSignInForm()
        {
            Serve("Login.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("name=\"UserName\"", body);
                Assert.Contains("<input type=\"password\" id=\"Password\" class=\"input-control\" name=\"Password\" />", body);
                Assert.Contains("name=\"RememberMe\" value=\"true\"", body);
                Assert.Contains("/JsonResources.axd?culture=&resources=CommonActions--JSVAR,CommonPhrases--JSVAR,", body);
                Assert.Contains("/JsonResources.axd?culture=&resources=CommonActions,CommonPhrases,CommonLabels,MessageBox,WizardButtons\"", body);
            });
        }

        /// <summary>
        /// The warm-up page, which the anonymous module lets through: it writes each step to the page as to the log, and a
        /// step that fails (here the app pool's Windows identity, which Mono does not give) ends the warm-up, logged.
        /// </summary>
        [Fact]
        public void WarmupPageWritesItsSteps()
        {
            Serve("Warmup.aspx", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Matches(@"Information: Startup: Warmup.Page_Load: Start<br/>\s*Verbose: Startup: Warmup.Page_Load: Get AppPool IdentityName...<br/>\s*Error: Startup: Warmup.Page_Load: Exception: System.NotImplementedException", body);
            });
        }

        /// <summary>
        /// The designer's artifact page (371, as AppDesigner.aspx): a category id is required and read as a number, then
        /// the category is read from the host server (none here).
        /// </summary>
        [Fact]
        public void ArtifactPageReadsItsCategoryFromTheHostServer()
        {
            Serve("AppDesigner.aspx?categoryid=5", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("Connection refused", body);
                Assert.Contains("ConnectionClass.GetCategoryHelper", body);
            });
            Serve("AppDesigner.aspx?categoryid=five", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("The SmartForms Category ID could not be parsed.", body);
            });
        }

        /// <summary>
        /// The artifact page's header writes the category's path HTML-encoded, as it writes the category's name.
        /// </summary>
        [Fact]
        public void ArtifactPageHeaderEncodesTheCategoryPath()
        {
            var page = new SourceCode.Forms.SP15.Artifacts.ArtifactPage();
            typeof(SourceCode.Forms.SP15.Artifacts.ArtifactPage).GetField("_catPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(page, "Sales & Marketing");
            HttpContext.Current = new HttpContext(new HttpRequest("AppDesigner.aspx", "http://localhost/AppDesigner.aspx", ""), new HttpResponse(TextWriter.Null));
            try
            {
                Assert.EndsWith("All Items > Sales &amp; Marketing", page.SetDetailsHeader());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// The app studio's run-with-parameters page for a form: it reads the form's category from the host server (none
        /// here) before anything else.
        /// </summary>
        [Fact]
        public void RunWithParametersReadsTheCategoryFromTheHostServer()
        {
            Serve("AppStudio/RunWithParameters.aspx?guid=0b5c2f1e-8a9d-4c3b-9e7f-1a2b3c4d5e6f&Type=form&dataType=form", (response, body) =>
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("Connection refused", body);
                Assert.Contains("ConnectionClass.GetCategoryHelper", body);
            });
        }

        [SourceCode.Forms.Controls.Web.SDK.Attributes.ValidateAntiXSRFToken]
        private class TokenValidatingHandler : IHttpHandler
        {
            public bool IsReusable => false;

            public void ProcessRequest(HttpContext context)
            {
            }
        }

        private static void Serve(string path, Action<HttpWebResponse, string> check, string site = "361_SourceCode/site", string form = null)
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..", site));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{root}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/{path}");
                request.Proxy = null;
                // Keeps the session cookie across a redirect (the web designer's start page hands its error to the error page in the session).
                request.CookieContainer = new CookieContainer();
                if (form != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(form);
                    }
                }
                HttpWebResponse answer;
                try
                {
                    answer = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    answer = (HttpWebResponse)e.Response;
                }
                using (var response = answer)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    check(response, reader.ReadToEnd());
                }
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
