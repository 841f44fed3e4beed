/*
 * Turns mapping XML posted from a web page into event-bus authoring objects (a custom event, its
 * policy mappings, their input mappings and source fields) and saves them through an
 * EventAuthoring proxy, impersonating the Windows user unless the app is set to Forms
 * authentication. Both save methods hand each smartfunctionmapping to GetPolicyMapping, which cuts
 * each mapped value into span fragments and plain text with SplitInto and builds one source field
 * per fragment, using BuildMultipartHyperlink and GetSmartActionsPropertyFieldPart for special
 * fragments. The proxy connection is created first, impersonation starts before it is opened, and
 * the finally blocks undo impersonation and dispose the proxy. Smaller helpers run XSLT to a
 * string, pack error text, format dates, join category ids, list image files with their sizes in a
 * DataTable and emit presence-icon HTML.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using SourceCode.Categories.Client;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.ClientAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;



    /// <summary>
    /// Used to perform generic functions related to xslt
    /// </summary>
	public class EventBusUtils 
	{
		/// <summary>
		/// The class holds no instance state; every other member is static, so an instance is never
		/// needed to use it.
		/// </summary>
		public EventBusUtils()
		{
		}

        /// <summary>
        /// Runs an XSLT transform over the document and returns the output as text: the stylesheet
        /// is loaded from the given type, written through a StringWriter into a StringBuilder, and
        /// the builder's text is returned.
        /// </summary>
        public static string writeXslToString(XmlDocument xdoc, Type xsltType, XsltArgumentList arguments)
        {
            StringBuilder sb = new StringBuilder();
            // A new transform object is built and loaded on every call; nothing is cached between
            // calls.
            XslCompiledTransform xslt = new XslCompiledTransform();

            xslt.Load(xsltType);

            StringWriter outWriter = new StringWriter(sb);
            xslt.Transform(xdoc, arguments, outWriter);

            // Flush before reading the builder, so all text the transform wrote is in it when
            // ToString runs.
            outWriter.Flush();

            return sb.ToString();
        }

        /// <summary>
        /// Builds one marker string from three values: the fixed tag, then each value preceded by
        /// "~|~". For ("Save", "Error", "Bad") the result is
        /// "[pageexceptionthrown]~|~Save~|~Error~|~Bad". A value that itself contains "~|~" yields
        /// extra pieces for any reader that splits on it.
        /// </summary>
        public static string packException(string exTitle, string exType, string exMessage)
        {
            string msg = "";

            msg = "[pageexceptionthrown]";

            msg += "~|~" + exTitle;
            msg += "~|~" + exType;
            msg += "~|~" + exMessage;

            return msg;
        }

        /// <summary>
        /// Day as two digits, abbreviated month name and four-digit year; the month name comes from
        /// the current thread culture.
        /// </summary>
        public static string DateToDateString(DateTime datetime)
        {
            return datetime.ToString("dd MMM yyyy");
        }

        /// <summary>
        /// Same as the date form plus hours on the 24-hour clock, minutes and seconds.
        /// </summary>
        public static string DateToDateTimeString(DateTime datetime)
        {
            return datetime.ToString("dd MMM yyyy HH:mm:ss");
        }

        /// <summary>
        /// Matches an upper-case SPAN tag carrying a CONTENTEDITABLE attribute, lazily up to the
        /// first closing SPAN. The regex is case-sensitive, so callers upper-case the text before
        /// matching it; "." does not cross line breaks, so a span containing a newline is not
        /// matched.
        /// </summary>
        static string CONTENTEDITABLEREGEXSTRING = "<SPAN?[^>]*?CONTENTEDITABLE=?.*?</SPAN>?";
        /// <summary>
        /// Matched against upper-cased text, so the literal is kept in upper case.
        /// </summary>
        static string MULTIPARTHYPERLINKREGEXSTRING = "MULTIPARTHYPERLINK";
        /// <summary>
        /// Matched against text in its original case, so only this exact casing counts as an event
        /// drop.
        /// </summary>
        static string EVENTDROPDATAREGEXSTRING = "EventDropData";

        /// <summary>
        /// Save an event policy mapping
        /// </summary>
        /// <param name="customEventID">The custom event ID</param>
        /// <param name="sfMappingData">The mapping data to save</param>
        /// <returns></returns>
         public static int savePolicyMapping(int customEventID, string sfMappingData)
         {
             // Declared outside the try so the finally block can pass the proxy on for disposal
             // and undo impersonation whatever step fails.
             EventAuthoring eventServerProxy = null;
             PolicyMapping objPolicyMapping = null;


             int mappingId = 0;
             XmlDocument sfMappingDataDoc = new XmlDocument();
             // With no resolver, loading the XML does not fetch external DTDs or entities.
             sfMappingDataDoc.XmlResolver = null;
             WindowsImpersonationContext ctxToUse = null;

            try
            {
                //Create an instance of the event bus server API proxy
                //Get a connection to the event bus service
                eventServerProxy = new EventAuthoring();
                // The connection object is created before impersonation, but it is only opened
                // below, after impersonation has started, so the open runs under the impersonated
                // identity.
                eventServerProxy.CreateConnection();

                //Impersonate if user is windows authentication
                if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                {
                    // Runs whenever the authenticationMode setting is anything other than exactly
                    // "Forms", including when it is missing; the cast throws if the current user
                    // identity is not a WindowsIdentity.
                    WindowsIdentity ctxUser = (WindowsIdentity)HttpContext.Current.User.Identity;
                    ctxToUse = ctxUser.Impersonate();
                }
                // Server name and port come from appSettings; uint.Parse throws if the port
                // setting is missing or not a whole non-negative number.
                eventServerProxy.Connection.Open(ConnectionClass.GetConnectionString
                    (ConfigurationManager.AppSettings["EventBusServer"],
                    uint.Parse(ConfigurationManager.AppSettings["EventBusServerPort"])));

                //Get the policy mapping
                objPolicyMapping = GetPolicyMapping(sfMappingData, 3);
                // The policy mapping above is always built as event type 3; this separate code
                // tells the server what kind of mapping it is. "Condition" gives 1, "Action" 2,
                // "Exception" 3, and any other text leaves 0.
                int iEventPolicyMappingType = 0;
                // The same XML is parsed again here because GetPolicyMapping keeps its own
                // document; the root must have a smartfunctionmapping child with a policytype
                // element, or InnerText is read from null and throws.
                sfMappingDataDoc.LoadXml(sfMappingData);
                switch (sfMappingDataDoc.DocumentElement.SelectSingleNode("smartfunctionmapping/policytype").InnerText)
                {
                    case "Condition":
                        iEventPolicyMappingType = 1;
                        break;
                    case "Action":
                        iEventPolicyMappingType = 2;
                        break;
                    case "Exception":
                        iEventPolicyMappingType = 3;
                        break;
                }

                 // The id the server returns for the stored mapping is passed straight back to the
                 // caller.
                 mappingId = eventServerProxy.UpdateEventPolicyMapping(customEventID, objPolicyMapping, iEventPolicyMappingType);
                 return mappingId;
             }
             catch
             {
                 throw;
             }
             finally
             {
                // Impersonation is only undone when it was started, and this runs on success and
                // failure alike so the thread does not keep the user's identity.
                if( ctxToUse != null )
                {
                    ctxToUse.Undo();
                }

                 //Dispose of the event server proxy
                 ConnectionClass.DisposeOfBaseApi(eventServerProxy);
             }
         }

        /// <summary>
        /// Handles the build up of the multipart hyperlink object
        /// </summary>
        /// <returns>SourceField or null</returns>
        private static SourceField BuildMultipartHyperlink( string splitString, SourceField singleSourceField)
        {
            //2007 office style sheet
            string basicFormat = @"<a href=""{0}""><span class='MsoNormal' style='font-size:9.0pt;color:#6DB33F'>{1}</span></a>";

            //We're only interested in EventDrops, so create one and check 
            Regex eventDropRegex = new Regex(EVENTDROPDATAREGEXSTRING);
            // If the fragment has no EventDropData text the method returns null, and callers then
            // add nothing for the fragment.
            Match eventDropMatch = eventDropRegex.Match(splitString);
            if (eventDropMatch.Success)
            {
                //First the outer part, news/outer part/inner part
                //Split the URL by the 'EventDropData' node
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading the fragment does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                //Make xml valid for .net 2.0
                xmlDoc.LoadXml(splitString.Replace("contentEditable=false", "contentEditable=\"false\"").Replace("&nbsp;", " "));
                // The fragment's root element is the span that carries the EventDropData
                // attribute.
                XmlNode eventDropNode = xmlDoc.SelectSingleNode("/*");
                // The attribute value holds an outer and an inner description, split on a
                // separator character; at least two pieces must be present or reading the inner
                // part throws IndexOutOfRangeException.
                string[] urlParts = eventDropNode.Attributes["EventDropData"].Value.ToString().Split('☺');
                //First part is the outer part
                string[] outerParts = urlParts[0].Split('~');
                //Second part is the inner part
                string[] innerParts = urlParts[1].Split('~');

                // The resulting field always gets exactly two parts, the outer one first and the
                // inner one second.
                List<SourceFieldPart> sourceFieldParts = new List<SourceFieldPart>();
                string outerParameter = "";
                string outerDataProvider = "";
                string outerDataType = "";
                string outerDataProviderData = "";
                bool outerIsValueType = false;
                // A dropped data field has seven "~" fields; any other count is taken as typed
                // text, and the first field is used as both the parameter and the data type of a
                // value-type part.
                if (outerParts.Length != 7)
                {
                    //We have manually added text
                    outerParameter = outerParts[0].Replace("&nbsp;", " ");
                    // Typed text is always stored as a String handled by the value-type provider.
                    outerDataProvider = "SourceCode.EventBus.Mapping.ValueTypeDataProvider";
                    outerDataType = outerParts[0].Replace("&nbsp;", " ");
                    outerDataProviderData = "String";
                    outerIsValueType = true;
                }
                else
                {
                    //Do we have text?
                    if (outerParts[1] == "SourceCode.EventBus.Mapping.ValueTypeDataProvider")
                    {
                        outerParameter = outerParts[0].Replace("&nbsp;", " ");
                        outerDataProvider = "SourceCode.EventBus.Mapping.ValueTypeDataProvider";
                        outerDataType = outerParts[0].Replace("&nbsp;", " ");
                        outerDataProviderData = "String";
                        outerIsValueType = true;
                    }
                    else
                    {
                        // Layout of a seven-field description: index 1 is the provider, 2 the data
                        // type, 3 the parameter and 6 the provider data; indexes 0, 4 and 5 are
                        // not read here.
                        outerParameter = outerParts[3].Replace("&nbsp;", " ");
                        outerDataProvider = outerParts[1];
                        outerDataType = outerParts[2].Replace("&nbsp;", " ");
                        outerDataProviderData = outerParts[6];
                        outerIsValueType = false;
                    }
                }
                // Constructor order as used across this file: provider data, list flag, value-type
                // flag, parameter, provider, data type; the list flag is always false for
                // hyperlink parts.
                sourceFieldParts.Add(new SourceFieldPart(outerDataProviderData, false, outerIsValueType, outerParameter, outerDataProvider, outerDataType));

                string innerParameter = "";
                string innerDataProvider = "";
                string innerDataType = "";
                string innerDataProviderData = "";
                bool innerIsValueType = false;
                // The inner part follows the same rules as the outer one, with one addition: an
                // empty first field means the inner part repeats the outer part.
                if (innerParts.Length != 7)
                {
                    //We have manually added text
                    //If our inner parts are empty, that means that the outer and inner parts are the same
                    if (innerParts[0] == "")
                    {
                        // Copying every outer value makes link target and link text the same when
                        // only one value was given.
                        innerParameter = outerParameter;
                        innerDataProvider = outerDataProvider;
                        innerDataType = outerDataType;
                        innerDataProviderData = outerDataProviderData;
                        innerIsValueType = outerIsValueType;
                    }
                    else
                    {
                        innerParameter = innerParts[0].Replace("&nbsp;", " ");
                        innerDataProvider = "SourceCode.EventBus.Mapping.ValueTypeDataProvider";
                        innerDataType = innerParts[0].Replace("&nbsp;", " ");
                        innerDataProviderData = "String";
                        innerIsValueType = true;
                    }
                }
                else
                {
                    //Do we have text?
                    if (innerParts[1] == "SourceCode.EventBus.Mapping.ValueTypeDataProvider")
                    {
                        //If our inner parts are empty, that means that the outer and inner parts are the same
                        if (innerParts[0] == "")
                        {
                            // Same copy as the typed-text case, for a seven-field description
                            // whose provider is the value-type provider and whose first field is
                            // empty.
                            innerParameter = outerParameter;
                            innerDataProvider = outerDataProvider;
                            innerDataType = outerDataType;
                            innerDataProviderData = outerDataProviderData;
                            innerIsValueType = outerIsValueType;
                        }
                        else
                        {
                            innerParameter = innerParts[0].Replace("&nbsp;", " ");
                            innerDataProvider = "SourceCode.EventBus.Mapping.ValueTypeDataProvider";
                            innerDataType = innerParts[0].Replace("&nbsp;", " ");
                            innerDataProviderData = "String";
                            innerIsValueType = true;
                        }
                    }
                    else
                    {
                        // Same field layout as the outer part: provider at index 1, data type at
                        // 2, parameter at 3, provider data at 6.
                        innerParameter = innerParts[3].Replace("&nbsp;", " ");
                        innerDataProvider = innerParts[1];
                        innerDataType = innerParts[2].Replace("&nbsp;", " ");
                        innerDataProviderData = innerParts[6];
                        innerIsValueType = false;
                    }
                }
                sourceFieldParts.Add(new SourceFieldPart(innerDataProviderData, false, innerIsValueType, innerParameter, innerDataProvider, innerDataType));
                // The incoming singleSourceField value is not read; a new field is always built
                // from the two parts.
                singleSourceField = new SourceField(sourceFieldParts);
                //Add the design formats
                singleSourceField.DesignData = "FormatToURL";
                singleSourceField.DesignFormating = basicFormat;

                return singleSourceField;
            }
            else
            {
                // No EventDropData in the fragment, so there is nothing to build.
                return null;
            }
        }

        /// <summary>
        /// Helper method to get the correct format for the smart action properties.
        /// </summary>
        /// <param name="workflowContextProperty"></param>
        /// <returns></returns>
        private static K2FieldPart GetSmartActionsPropertyFieldPart(WorkflowContextProperty workflowContextProperty)
        {
            // Wraps a workflow context property in a decorator part configured to start with a
            // bullet and format as HTML, and returns it inside a one-part K2Field.
            K2Field decoratorParts = new K2Field();
            DecoratorPart decoratorPart;

            // The context part is created only to be wrapped by the decorator; the using block
            // disposes it when the block ends.
            using (WorkflowContextFieldPart contextPart = new WorkflowContextFieldPart(workflowContextProperty))
            {
                decoratorPart = new DecoratorPart(contextPart);

                // we want the SmartActions prop to be a bullet, so with style, otherwise it will just be on the same line
                decoratorPart.DecoratorPartOption = DecoratorPartOptions.StartWith;
                decoratorPart.DecoratorPartFormatOption = DecoratorPartFormatOptions.FormatWithHtml;
                decoratorPart.DecoratorBullet = "• ";
            }

            // The field holds a single part, the decorated context property.
            decoratorParts.Parts.Add(decoratorPart);

            // K2Field is returned through the declared K2FieldPart type.
            return decoratorParts;
        }

        /// <summary>
        /// Build the policy mapping object based on the mapping data
        /// </summary>
        /// <param name="sfMappingData">The mapping data</param>
        /// <returns></returns>
        private static PolicyMapping GetPolicyMapping(string sfMappingData, int eventtypeid)
        {
            // Declared outside the try so the finally block can clear them.
            XmlDocument inputMappingsXmlDoc = null;
            XmlNode smartFunctionMapping = null;
            PolicyMapping policyMapping = null;

            //Compare the dataFieldCollection to see if our edited field is a microfield
            Regex contentEditableRegex = new Regex(CONTENTEDITABLEREGEXSTRING);

            //We're only interested in Multipart hyperlinks, so create one and check 
            //The value returned from a Regex.Match is used inline for the if, but we need it again for building the url
            Regex hyperlinkDropCheckRegex = new Regex(MULTIPARTHYPERLINKREGEXSTRING);

            //We're only interested in EventDrops, so create one and check 
            Regex eventDropCheckRegex = new Regex(EVENTDROPDATAREGEXSTRING);
            
            // Every failure inside the try is rethrown by the catch below as a plain Exception
            // carrying only the message.
            try
            {
                //Split the document into inputmappings
                inputMappingsXmlDoc = new XmlDocument();
                inputMappingsXmlDoc.XmlResolver = null;
                // The root element must have a smartfunctionmapping child; later XPath for the
                // isHtml flag also needs the root to be named data.
                inputMappingsXmlDoc.LoadXml(sfMappingData);
                //Get the SF mappings
                smartFunctionMapping = inputMappingsXmlDoc.DocumentElement.SelectSingleNode("smartfunctionmapping");

                // Event type 1 uses the four-argument constructor with the version as text; types
                // 2 and 3 parse the version as an int and add the hosting-service connection
                // string from appSettings. Any other id leaves policyMapping null, so the first
                // mapping node with a mapped child throws when its input mapping is added.
                switch (eventtypeid)
                {
                    case 1:
                        // GetNamedItem returns null for a missing attribute, so a mapping without
                        // epmid throws here rather than taking the 0 branch.
                        policyMapping = new PolicyMapping((smartFunctionMapping.Attributes.GetNamedItem("epmid").Value != null ? int.Parse(smartFunctionMapping.Attributes.GetNamedItem("epmid").Value) : 0),
                        smartFunctionMapping.Attributes.GetNamedItem("sfname").Value.ToString(),
                        smartFunctionMapping.Attributes.GetNamedItem("sfnamespace").Value.ToString(),
                        smartFunctionMapping.Attributes.GetNamedItem("sfmajorversion").Value.ToString());
                        break;
                    case 2: case 3:
                        // Both ids are parsed with int.Parse, which throws on missing or
                        // non-numeric text; the port is parsed as uint.
                        policyMapping = new PolicyMapping(int.Parse(smartFunctionMapping.Attributes.GetNamedItem("epmid").Value),
                        smartFunctionMapping.Attributes.GetNamedItem("sfname").Value,
                        smartFunctionMapping.Attributes.GetNamedItem("sfnamespace").Value,
                        int.Parse(smartFunctionMapping.Attributes.GetNamedItem("sfmajorversion").Value),
                        ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["SFHostingService"],
                        uint.Parse(ConfigurationManager.AppSettings["SFHostingServicePort"])));
                        break;
                }

                //Need to split the string by the <br> tags
                foreach (XmlNode inputMappingNode in smartFunctionMapping.SelectNodes("mappings/mapping"))
                {
                    // Holds the mapped value text for this node; it is cleaned and then either
                    // split into fragments or used whole.
                    string dataProviderData = "";

                    // Nodes without a mapped child build no input mapping; only their return
                    // element is still checked below.
                    if (inputMappingNode.SelectSingleNode("mapped") != null)
                    {
                        //Build the source field
                        List<SourceField> mappedSourceFieldCollection = new List<SourceField>();
                        SourceField mappedSourceField = null;

                        bool isOk = true;
                        // The mapped name selects the fixed mail fields for event type 2 and
                        // becomes the policy field name.
                        string mappedName = inputMappingNode.SelectSingleNode("mapped").InnerText;
                        if (isOk == true)
                        {
                            // A node without mappedtodataproviderdata throws here, since InnerText
                            // is read from a null node.
                            dataProviderData = inputMappingNode.SelectSingleNode("mappedtodataproviderdata").InnerText;
                            // Values containing an event drop go through fragment splitting and
                            // may yield several source fields; all other values become one field
                            // built from the node's attributes.
                            if (eventDropCheckRegex.Match(dataProviderData).Success)
                            {
                                //Need to clean up
                                switch (eventtypeid)
                                {
                                    case 2: case 3:
                                        // The XPath starts at the document root, so the root must
                                        // be named data and a mapping whose mapped text is isHtml
                                        // must exist, or InnerText is read from null. Only the
                                        // upper-case <P> and </P> tags are removed, because
                                        // Replace is case-sensitive.
                                        if (inputMappingsXmlDoc.SelectSingleNode("data/smartfunctionmapping/mappings/mapping[mapped='isHtml']/mappedtodisplayname").InnerText.ToLower() == "false")
                                        {
                                            dataProviderData = dataProviderData.Replace("<P>", "");
                                            dataProviderData = dataProviderData.Replace("</P>", "");
                                            dataProviderData = dataProviderData.Replace("&nbsp;", " ");
                                        }
                                        break;
                                    default:
                                        // Every event type other than 2 and 3 only has
                                        // non-breaking spaces turned into plain spaces.
                                        dataProviderData = dataProviderData.Replace("&nbsp;", " ");
                                        break;
                                }

                                // Example: "ab<SPAN CONTENTEDITABLE=false>x</SPAN>cd" splits into
                                // "ab", the whole span, and "cd", and each fragment is handled in
                                // turn below.
                                List<string> dataFields = SplitInto(dataProviderData);

                                // Each fragment adds at most one source field to the collection,
                                // except the fixed mail fields, which replace it.
                                foreach (string dataField in dataFields)
                                {
                                    switch (eventtypeid)
                                    {
                                        case 2:
                                            // For the to, from, cc and bcc names the collection is
                                            // recreated for every fragment and given one fixed
                                            // field, so it ends with exactly that field however
                                            // many fragments there were. The checks ignore case
                                            // because the name is lower-cased first.
                                            if (mappedName.ToLower() == "to")
                                            {
                                                mappedSourceFieldCollection = new List<SourceField>();
                                                // The to field is filled at run time from the
                                                // workflow context's event destinations instead of
                                                // from the typed value.
                                                mappedSourceField = new SourceField(new SourceFieldPart("String", false, false, "To", "SourceCode.Workflow.Design.WorkflowContextFieldPart", "WorkFlowItemContextEventDestinations"));
                                                mappedSourceFieldCollection.Add(mappedSourceField);
                                            }
                                            else if (mappedName.ToLower() == "from")
                                            {
                                                mappedSourceFieldCollection = new List<SourceField>();
                                                // The from field is a fixed value-type string; the
                                                // typed value is not used.
                                                mappedSourceField = new SourceField(new SourceFieldPart("String", false, true, "System@mailhost.example", "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "System@mailhost.example"));
                                                mappedSourceFieldCollection.Add(mappedSourceField);
                                            }
                                            else if (mappedName.ToLower() == "cc")
                                            {
                                                mappedSourceFieldCollection = new List<SourceField>();
                                                // cc is always sent as an empty value-type string,
                                                // whatever was typed.
                                                mappedSourceField = new SourceField(new SourceFieldPart("String", false, true, "", "SourceCode.EventBus.Mapping.ValueTypeDataProvider", ""));
                                                mappedSourceFieldCollection.Add(mappedSourceField);
                                            }
                                            else if (mappedName.ToLower() == "bcc")
                                            {
                                                mappedSourceFieldCollection = new List<SourceField>();
                                                // bcc is always sent as an empty value-type string,
                                                // whatever was typed.
                                                mappedSourceField = new SourceField(new SourceFieldPart("String", false, true, "", "SourceCode.EventBus.Mapping.ValueTypeDataProvider", ""));
                                                mappedSourceFieldCollection.Add(mappedSourceField);
                                            }
                                            else
                                            {
                                                //Use the regex to see if we have a microfield (spans)
                                                Match microfieldMatch = contentEditableRegex.Match(dataField.ToUpper());

                                                // Fragments without a content-editable span are
                                                // plain text and become a value-type field.
                                                if (microfieldMatch.Success)
                                                {
                                                    //We have microfield data, now we need to make sure it is a multipart hyperlink
                                                    string tmpDataField = dataField.ToUpper();
                                                    // The hyperlink check runs on upper-cased text and
                                                    // wins over the event-drop check; a span matching
                                                    // neither check adds no field.
                                                    Match multipartHyperlinkMatch = hyperlinkDropCheckRegex.Match(tmpDataField);
                                                    //Use the eventdrop check, and split that into parts if we are a microfield
                                                    Match eventDropMatch = eventDropCheckRegex.Match(dataField);


                                                    if (multipartHyperlinkMatch.Success)
                                                    {
                                                        // Null comes back when the fragment has no
                                                        // EventDropData, and then nothing is added for it.
                                                        mappedSourceField = BuildMultipartHyperlink(dataField, mappedSourceField);
                                                        if (mappedSourceField != null)
                                                        {
                                                            mappedSourceFieldCollection.Add(mappedSourceField);
                                                        }
                                                    }
                                                    else if (eventDropMatch.Success)
                                                    {
                                                        // The event-drop span is parsed as XML to read its
                                                        // attribute; here the attribute is split on "~"
                                                        // directly, with no outer and inner parts.
                                                        XmlDocument xmlDoc = new XmlDocument();
                                                        xmlDoc.XmlResolver = null;
                                                        //Make xml valid for .net 2.0
                                                        xmlDoc.LoadXml(dataField.Replace("contentEditable=false", "contentEditable=\"false\"").Replace("&nbsp;", " "));
                                                        XmlNode eventDropNode = xmlDoc.SelectSingleNode("/*");
                                                        string[] urlParts = eventDropNode.Attributes["EventDropData"].Value.ToString().Split('~');

                                                        // Index 1 names the provider; only the workflow
                                                        // context provider gets the property check below.
                                                        // The comparison ignores case.
                                                        if (urlParts[1].Equals(typeof(SourceCode.Workflow.Design.WorkflowContextFieldPart).FullName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            // Index 2 is parsed as a workflow context property
                                                            // name, ignoring case; an unknown name makes
                                                            // Enum.Parse throw ArgumentException.
                                                            SourceCode.Workflow.Design.WorkflowContextProperty workflowContextProperty = (SourceCode.Workflow.Design.WorkflowContextProperty)Enum.Parse(typeof(SourceCode.Workflow.Design.WorkflowContextProperty), urlParts[2], true);
                                                            // SmartActions and CustomUrl are not passed as a
                                                            // context reference; they are rendered once as a
                                                            // bulleted decorator and stored as a fixed string
                                                            // value.
                                                            if (workflowContextProperty == WorkflowContextProperty.SmartActions || workflowContextProperty == WorkflowContextProperty.CustomUrl)
                                                            {
                                                                K2FieldPart ksmartactionsFieldParts = GetSmartActionsPropertyFieldPart(workflowContextProperty);

                                                                // The runtime data must be well-formed XML or
                                                                // XDocument.Parse throws; the root element's text is
                                                                // the value kept.
                                                                XDocument indata = System.Xml.Linq.XDocument.Parse(ksmartactionsFieldParts.OnGetGetRuntimeData());

                                                                mappedSourceField = new SourceField(new SourceFieldPart("System.String", false, false, indata.Root.Value));
                                                                
                                                            }
                                                            else
                                                            {
                                                                // Index 5 is the list flag: empty gives false,
                                                                // otherwise Convert.ToBoolean accepts "true" or
                                                                // "false" in any case and throws FormatException on
                                                                // anything else. Index 6 is provider data, 3 the
                                                                // parameter, 2 the data type.
                                                                mappedSourceField = new SourceField(new SourceFieldPart
                                                                (
                                                                    urlParts[6],
                                                                    urlParts[5] != "" ? Convert.ToBoolean(urlParts[5]) : false,
                                                                    false,
                                                                    urlParts[3].Replace("&nbsp;", " "),
                                                                    urlParts[1],
                                                                    urlParts[2].Replace("&nbsp;", " ")
                                                                ));
                                                                
                                                                
                                                            }

                                                        }
                                                        else
                                                        {
                                                            // Non-workflow providers build the part from the
                                                            // same field layout as the branch above.
                                                            mappedSourceField = new SourceField(new SourceFieldPart
                                                            (
                                                                urlParts[6],
                                                                urlParts[5] != "" ? Convert.ToBoolean(urlParts[5]) : false,
                                                                false,
                                                                urlParts[3].Replace("&nbsp;", " "),
                                                                urlParts[1],
                                                                urlParts[2].Replace("&nbsp;", " ")
                                                            ));

                                                    
                                                        }

                                                        // Every fragment that reaches the event-drop branch
                                                        // adds its field, whichever way it was built.
                                                        mappedSourceFieldCollection.Add(mappedSourceField);
                                                    }
                                                }
                                                else
                                                {
                                                    //Treat as manual entry
                                                    mappedSourceField = new SourceField(new SourceFieldPart("String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", dataField.Replace("&nbsp;", " ")));
                                                    // Manual text keeps its wording, with non-breaking
                                                    // spaces turned into plain spaces.
                                                    mappedSourceFieldCollection.Add(mappedSourceField);
                                                }
                                            }

                                            break;
                                        // Every event type other than 2 uses the same fragment
                                        // rules, without the fixed mail fields and without the
                                        // SmartActions and CustomUrl handling.
                                        default:
                                        {
                                            //Use the regex to see if we have a microfield (spans)
                                            Match microfieldMatch = contentEditableRegex.Match(dataField.ToUpper());

                                            if (microfieldMatch.Success)
                                            {
                                                //We have microfield data, now we need to make sure it is a multipart hyperlink
                                                string tmpDataField = dataField.ToUpper();
                                                Match multipartHyperlinkMatch = hyperlinkDropCheckRegex.Match(tmpDataField);
                                                //Use the eventdrop check, and split that into parts if we are a microfield
                                                Match eventDropMatch = eventDropCheckRegex.Match(dataField);

                                                // Hyperlink fragments are tested first here as well;
                                                // span fragments matching neither check add nothing.
                                                if (multipartHyperlinkMatch.Success)
                                                {
                                                    // A null result, when there is no EventDropData,
                                                    // leaves the collection unchanged.
                                                    mappedSourceField = BuildMultipartHyperlink(dataField, mappedSourceField);
                                                    if (mappedSourceField != null)
                                                    {
                                                        mappedSourceFieldCollection.Add(mappedSourceField);
                                                    }
                                                }
                                                else if (eventDropMatch.Success)
                                                {

                                                    //Had to make this static manual becuase the regex method was not playing ball!
                                                    //Need to build the struct back up in order to create the microfield part

                                                    XmlDocument xmlDoc = new XmlDocument();
                                                    // With no resolver, loading the fragment does not
                                                    // fetch external DTDs or entities.
                                                    xmlDoc.XmlResolver = null;
                                                    //Make xml valid for .net 2.0
                                                    xmlDoc.LoadXml(dataField.Replace("contentEditable=false", "contentEditable=\"false\"").Replace("&nbsp;", " "));
                                                    XmlNode eventDropNode = xmlDoc.SelectSingleNode("/*");
                                                    // Fields are split on "~"; indexes 1, 2, 3, 5 and 6
                                                    // are read below, so fewer than seven fields throws
                                                    // IndexOutOfRangeException.
                                                    string[] urlParts = eventDropNode.Attributes["EventDropData"].Value.ToString().Split('~');

                                                        // The list flag from index 5 follows the same rule
                                                        // as above: empty gives false, otherwise
                                                        // Convert.ToBoolean.
                                                        mappedSourceField = new SourceField(new SourceFieldPart
                                                        (
                                                            urlParts[6],
                                                            urlParts[5] != "" ? Convert.ToBoolean(urlParts[5]) : false,
                                                            false,
                                                            urlParts[3].Replace("&nbsp;", " "),
                                                            urlParts[1],
                                                            urlParts[2].Replace("&nbsp;", " ")
                                                        ));


                                                    // Every event-drop fragment adds exactly one field
                                                    // here.
                                                    mappedSourceFieldCollection.Add(mappedSourceField);
                                                }
                                            }
                                            else
                                            {

                                                //Treat as manual entry
                                                mappedSourceField = new SourceField(new SourceFieldPart("String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", dataField.Replace("&nbsp;", " ")));
                                                // Plain text outside any span is kept as manual
                                                // entry.
                                                mappedSourceFieldCollection.Add(mappedSourceField);
                                            }
                                            break;
                                        }

                                    }
                                }

                                // The policy field describes the function input this mapping
                                // fills; its name is always the mapped text.
                                PolicyField objFromPolicy = null;
                                string innerParts;
                                string innerDataType;
                                bool innerIsList;
                                bool innerIsValueType;
                                bool innerIsRequired;

                                // Event type 1 reads the input's type and flags from the node;
                                // bool.Parse accepts "True" or "False" in any case and throws
                                // otherwise. Other types always describe a required single String
                                // value.
                                if (eventtypeid == 1)
                                {
                                    // FirstChild.Value is the text node of mapped; an empty mapped
                                    // element has no child and this throws.
                                    innerParts = inputMappingNode.SelectSingleNode("mapped").FirstChild.Value;
                                    innerDataType = inputMappingNode.SelectSingleNode("mappeddatatype").FirstChild.Value;
                                    innerIsList = bool.Parse(inputMappingNode.SelectSingleNode("mappedislist").FirstChild.Value);
                                    innerIsValueType = bool.Parse(inputMappingNode.SelectSingleNode("mappedisvaluetype").FirstChild.Value);
                                    innerIsRequired = bool.Parse(inputMappingNode.SelectSingleNode("mappedisrequired").FirstChild.Value);
                                }
                                else
                                {
                                    // Types 2 and 3 ignore any type details in the node and use
                                    // the fixed String description.
                                    innerParts = inputMappingNode.SelectSingleNode("mapped").FirstChild.Value;
                                    innerDataType = "System.String";
                                    innerIsList = false;
                                    innerIsValueType = true;
                                    innerIsRequired = true;
                                }
                                //Set the "from" policy field details
                                objFromPolicy = new PolicyField(innerParts, innerDataType, innerIsList, innerIsValueType, innerIsRequired);

                                //Map the policy field to the collected source fields
                                policyMapping.InputMappings.Add(new InputMapping(objFromPolicy, mappedSourceFieldCollection));
                            }
                            else
                            {
                                //We need to clean up
                                switch (eventtypeid)
                                {
                                    case 1:
                                        // Event type 1 only swaps &nbsp; for a space; types 2 and
                                        // 3 strip markup only when isHtml is "false". Any other
                                        // type leaves the text unchanged.
                                        dataProviderData = dataProviderData.Replace("&nbsp;", " ");
                                        break;
                                    case 2: case 3:
                                        // Same check as in the event-drop branch: the root must be
                                        // named data and an isHtml mapping must exist, and only
                                        // upper-case paragraph tags are removed.
                                        if (inputMappingsXmlDoc.SelectSingleNode("data/smartfunctionmapping/mappings/mapping[mapped='isHtml']/mappedtodisplayname").InnerText.ToLower() == "false")
                                        {
                                            dataProviderData = dataProviderData.Replace("<P>", "");
                                            dataProviderData = dataProviderData.Replace("</P>", "");
                                            dataProviderData = dataProviderData.Replace("&nbsp;", " ");
                                        }
                                        break;
                                }

                                // Flags come from attributes: islist/@value and
                                // mappedto/@isValueType must hold "True" or "False" for
                                // bool.Parse. The display name becomes the parameter,
                                // mappedtodataprovider/@value the provider, and the cleaned value
                                // the data type argument.
                                SourceFieldPart singleSourceFieldPart = new SourceFieldPart("String",
                                bool.Parse(inputMappingNode.SelectSingleNode("islist").Attributes.GetNamedItem("value").Value),
                                bool.Parse(inputMappingNode.SelectSingleNode("mappedto").Attributes.GetNamedItem("isValueType").Value),
                                inputMappingNode.SelectSingleNode("mappedtodisplayname").InnerText.Replace("&nbsp;", " "),
                                inputMappingNode.SelectSingleNode("mappedtodataprovider").Attributes.GetNamedItem("value").Value,
                                dataProviderData);

                                // This branch always maps the input to exactly one source field.
                                SourceField singleSourceField = new SourceField(singleSourceFieldPart);

                                PolicyField objFromPolicy = null;
                                string innerParts;
                                string innerDataType;
                                bool innerIsList;
                                bool innerIsValueType;
                                bool innerIsRequired;

                                //Catch the day we don't brilliantly remove this...
                                if (eventtypeid == 1)
                                {
                                    // Same type 1 details as in the event-drop branch, read from
                                    // the mappeddatatype, mappedislist, mappedisvaluetype and
                                    // mappedisrequired nodes.
                                    innerParts = inputMappingNode.SelectSingleNode("mapped").FirstChild.Value;
                                    innerDataType = inputMappingNode.SelectSingleNode("mappeddatatype").FirstChild.Value;
                                    innerIsList = bool.Parse(inputMappingNode.SelectSingleNode("mappedislist").FirstChild.Value);
                                    innerIsValueType = bool.Parse(inputMappingNode.SelectSingleNode("mappedisvaluetype").FirstChild.Value);
                                    innerIsRequired = bool.Parse(inputMappingNode.SelectSingleNode("mappedisrequired").FirstChild.Value);
                                }
                                else
                                {
                                    // Types 2 and 3 again use the fixed required single String
                                    // description.
                                    innerParts = inputMappingNode.SelectSingleNode("mapped").FirstChild.Value;
                                    innerDataType = "System.String";
                                    innerIsList = false;
                                    innerIsValueType = true;
                                    innerIsRequired = true;
                                }
                                //Set the "from" policy field details
                                objFromPolicy = new PolicyField(innerParts, innerDataType, innerIsList, innerIsValueType, innerIsRequired);

                                //Build the "to" source field
                                policyMapping.InputMappings.Add(new InputMapping(objFromPolicy, singleSourceField));
                            }
                        }
                    }

                    //Do we have a return?
                    if (inputMappingNode.SelectNodes("return").Count > 0)
                    {
                        // Checked for every mapping node, with or without a mapped child; when
                        // several nodes carry a return element, the last one read is kept.
                        policyMapping.Return = inputMappingNode.SelectSingleNode("return").FirstChild.Value;
                    }
                }

                // The return value is taken before the finally block runs, so clearing
                // policyMapping there does not affect what the caller receives.
                return policyMapping;
            }
            catch (Exception ex)
            {
                // Callers see a plain Exception carrying only the original message; the original
                // exception type is not passed on.
                throw new Exception( ex.Message);
            }
            finally
            {
                //Clean 
                smartFunctionMapping = null;
                // Clearing these locals affects nothing outside the method; the returned mapping
                // is still held by the caller.
                inputMappingsXmlDoc = null;
                policyMapping = null;
            }
        }

        /// <summary>
        /// Used to save an event an associate the maps to it, before saving to the server.
        /// </summary>
        /// <param name="dataToSave">The dataset.</param>
        /// <param name="curPage">The current Page object (asp.net)</param>
        /// <param name="eventtypeid">Event type id</param>
        /// <returns></returns>
        public static int saveCustomEventWithMappings(string dataToSave, Page curPage, string eventtypeid)
        {

            // Declared outside the try so the finally block can undo impersonation and dispose the
            // proxy whatever step fails.
            CustomEvent objCustomEvent = null;
            EventAuthoring eventServerProxy = null;
            XmlDocument inputMappingsXmlDoc = null;
            XmlNode customEvent = null;
            PolicyMapping objPolicyMapping = null;
            WindowsImpersonationContext ctxToUse = null;

            try
            {

                //Split the document into inputmappings
                inputMappingsXmlDoc = new XmlDocument();
                inputMappingsXmlDoc.XmlResolver = null;
                // The root must be data with a customevent child carrying the id, name,
                // description, identifier, data and objectbrowserid attributes; int.Parse on the
                // ids throws on non-numeric text.
                inputMappingsXmlDoc.LoadXml(dataToSave);

                //Get the event details
                customEvent = inputMappingsXmlDoc.SelectSingleNode("data/customevent");
                //Build the event object
                objCustomEvent = new CustomEvent(int.Parse(customEvent.Attributes.GetNamedItem("customeventid").Value),
                    customEvent.Attributes.GetNamedItem("customeventname").Value,
                    customEvent.Attributes.GetNamedItem("customeventdescr").Value,
                    customEvent.Attributes.GetNamedItem("eventidentifier").Value,
                    customEvent.Attributes.GetNamedItem("eventdata").Value,
                    int.Parse(eventtypeid));
                // objectbrowserid is stored as the event's SystemID.
                objCustomEvent.SystemID = customEvent.Attributes.GetNamedItem("objectbrowserid").Value;

                // Each mapping is rewrapped in a data element so GetPolicyMapping finds
                // smartfunctionmapping under the root and its isHtml XPath starting at data also
                // resolves. eventtypeid is parsed on every pass and must be numeric.
                foreach (XmlNode smartFunctionMapping in inputMappingsXmlDoc.SelectNodes("data/smartfunctionmappings/smartfunctionmapping"))
                {
                    //Build the policy mapping object
                    objPolicyMapping = GetPolicyMapping("<data>" + smartFunctionMapping.OuterXml + "</data>", int.Parse(eventtypeid));
                    //Now associate the policy mapping with the custom eveny
                    switch (smartFunctionMapping.SelectSingleNode("policytype").FirstChild.Value)
                    {
                        // Only Condition and Action mappings are attached; a mapping with any
                        // other policytype is built and then dropped.
                        case "Condition":
                            //Add condition mapping to the event
                            objCustomEvent.ConditionalPolicyMappings.Add(objPolicyMapping);
                            break;
                        case "Action":
                            //Add action mapping to the event
                            objCustomEvent.ActionPolicyMappings.Add(objPolicyMapping);
                            break;
                    }
                }

                //Create an instance of the event bus server API proxy
                //Get a connection to the event bus service
                eventServerProxy = new EventAuthoring();
                // The server is contacted only after every mapping has been built, so malformed
                // XML fails before any connection is made.
                eventServerProxy.CreateConnection();

                //Impersonate if user is windows authentication
                if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                {
                    // Same impersonation rule as in savePolicyMapping: any authenticationMode
                    // other than exactly "Forms" needs a WindowsIdentity on the current user.
                    WindowsIdentity ctxUser = (WindowsIdentity)HttpContext.Current.User.Identity;
                    ctxToUse = ctxUser.Impersonate();
                }
                // The connection opens under the impersonated identity when impersonation is
                // active; the port setting must parse as uint.
                eventServerProxy.Connection.Open(ConnectionClass.GetConnectionString
                    (ConfigurationManager.AppSettings["EventBusServer"],
                    uint.Parse(ConfigurationManager.AppSettings["EventBusServerPort"])));

                //Update the custom event
                return eventServerProxy.UpdateCustomEvent(objCustomEvent);

            }
            catch (Exception ex)
            {
                // Only the message is kept; callers receive a plain Exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Undone on success and on failure, so the thread never keeps the user's identity
                // after the call.
                if( ctxToUse != null )
                {
                    ctxToUse.Undo();
                }
                // Clearing these locals changes nothing for the caller; the event id has already
                // been returned or an exception thrown.
                customEvent = null;
                objCustomEvent = null;
                inputMappingsXmlDoc = null;
                //Dispose of the event server proxy
                ConnectionClass.DisposeOfBaseApi(eventServerProxy);
            }
        }

        /// <summary>
        /// Returns the name of the page's current user identity, as supplied by the authentication
        /// in use.
        /// </summary>
        public static string GetLoggedOnUser(Page curPage)
        {
            return curPage.User.Identity.Name;
        }

       

        /// <summary>
        /// Cuts text into content-editable span fragments and the plain text between them, in their
        /// original order and case. Matching runs on an upper-cased copy, and its positions are
        /// used to cut the original text. Empty text gives an empty list; text with no span gives a
        /// one-item list.
        /// </summary>
        private static List<string> SplitInto(string text)
        {
            int intFind = 0;
            int intEndOfClosedTag = 0;
            List<string> result = new List<string>();

            string dataUpper = text.ToUpper();
            Regex contentEditableRegex = new Regex(CONTENTEDITABLEREGEXSTRING);
            Match microfieldMatch = contentEditableRegex.Match(dataUpper);
            // Index is only meaningful while the match succeeds; the loop checks Success before
            // using it.
            intFind = microfieldMatch.Index;
            string beforeMerged = "";

            try
            {
                // Each pass removes one piece from the front of text, either the span itself or
                // the text before it, so the loop ends once no span is left.
                while (text.Length != 0 && microfieldMatch.Success)
                {
                    // A span at position 0 is taken whole, up to the end of the match. Example:
                    // for "<SPAN CONTENTEDITABLE=x>a</SPAN>b" the whole span is added and "b" is
                    // left.
                    if (intFind == 0)
                    {
                        intEndOfClosedTag = (microfieldMatch.Index + microfieldMatch.Length);
                        beforeMerged = text.Substring(0, intEndOfClosedTag);
                        result.Add(beforeMerged);
                        text = text.Remove(0, intEndOfClosedTag);
                    }
                    else
                    {
                        // A span further in means the text before it is taken first; the span
                        // itself is taken on the next pass, when it starts at 0.
                        intEndOfClosedTag = intFind;
                        beforeMerged = text.Substring(0, intEndOfClosedTag);
                        result.Add(beforeMerged);
                        text = text.Remove(0, intEndOfClosedTag);
                    }
                    // The upper-case copy and the match are rebuilt from the shortened text, so
                    // positions always refer to the current front of text.
                    dataUpper = text.ToUpper();
                    microfieldMatch = contentEditableRegex.Match(dataUpper);
                    intFind = microfieldMatch.Index;
                }
                //Only add the remainder if we have data
                if ( text.Length > 0 )
                {
                    // The trailing plain text after the last span, or the whole input when there
                    // was no span, is the final piece.
                    result.Add(text);
                }
            }
            catch (Exception ex)
            {
               // The prefix is joined directly to the original message, with no separator between
               // them.
               throw new Exception("Err in SplitInto" + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// Joins the Data of every EventBus-typed entry in the category with commas, in list order;
        /// for entries "4" and "9" the result is "4,9". Entries of other types are skipped, and
        /// none at all gives an empty string.
        /// </summary>
        public static string BuildEventBusIds(Category category)
        {
            string sbuildEventBusIds = "";
            foreach (CategoryData datum in category.DataList)
            {
                if (datum.DataType == CategoryServer.dataType.EventBus)
                {
                    // The comma is left out while the text built so far is blank, so a
                    // whitespace-only first value is followed by the next value without a comma.
                    if (sbuildEventBusIds.Trim().Length == 0) sbuildEventBusIds = sbuildEventBusIds + datum.Data;
                    else sbuildEventBusIds = sbuildEventBusIds + "," + datum.Data;
                }
            }
            return sbuildEventBusIds;
        }
	}

    /// <summary>
    /// Container that is used to return an image list.
    /// Used by the image upload page.
    /// </summary>
    public class ImageList
    {

        /// <summary>
        /// Holds the file patterns for the image search; the setter only ever appends to it.
        /// </summary>
        private System.Collections.ArrayList searchPatternList = new System.Collections.ArrayList();
        /// <summary>
        /// Prefix put before each file name in the filename column.
        /// </summary>
        private string imagespath;
        /// <summary>
        /// Disk folder searched for image files.
        /// </summary>
        private string physicalpath;

        #region Properties

        /// <summary>
        /// Disk folder passed to Directory.GetFiles; it must be set before BuildImagesList runs.
        /// </summary>
        public string Physicalpath
        {
            get { return physicalpath; }
            set { physicalpath = value; }
        }

        /// <summary>
        /// Joined to each file name as-is, so it needs its own trailing slash.
        /// </summary>
        public string Imagespath
        {
            get { return imagespath; }
            set { imagespath = value; }
        }

        /// <summary>
        /// Write-only: "*.gif|*.png" adds two patterns. Patterns from each set call are added to
        /// those already held, so setting it twice searches both sets.
        /// </summary>
        public string SearchPattern
        {
            set
            {
                string[] values = null;
                values = value.Split('|');

                foreach (string strValue in values)
                {
                    searchPatternList.Add(strValue);
                }
            }
        }

        #endregion



        /// <summary>
        /// Builds a table with filename, height and width columns and adds one row for each file
        /// that matches each pattern in turn. A file matching two patterns gets two rows; with no
        /// patterns the table is empty.
        /// </summary>
        public DataTable BuildImagesList()
        {

            DataTable imagesTable = new DataTable();
            DataColumn newColumn = new DataColumn();

            //create our data columns

            //Image Name
            newColumn.DataType = System.Type.GetType("System.String");
            // Holds the image prefix joined to the bare file name.
            newColumn.ColumnName = "filename";
            imagesTable.Columns.Add(newColumn);

            //Image Height
            newColumn = new DataColumn();
            newColumn.DataType = System.Type.GetType("System.Int32");
            // Pixel height read from the loaded image.
            newColumn.ColumnName = "height";
            imagesTable.Columns.Add(newColumn);

            //Image Width
            newColumn = new DataColumn();
            newColumn.DataType = System.Type.GetType("System.Int32");
            // Pixel width read from the loaded image.
            newColumn.ColumnName = "width";
            imagesTable.Columns.Add(newColumn);


            try
            {

                DataRow newRow;

                // Patterns are searched in the order they were set, and rows keep that order.
                for (int i = 0; i < searchPatternList.Count; i++)
                {
                    //get the files for each pattern listed
                    foreach (string file in System.IO.Directory.GetFiles(physicalpath, searchPatternList[i].ToString()))
                    {

                        newRow = imagesTable.NewRow();

                        //build up our 3 data points and add them to the column

                        //set the name
                        newRow["filename"] = addFolderToString(imagespath, System.IO.Path.GetFileName(file));

                        //set the height and width (convert them to bitmaps in order to do this)
                        System.Drawing.Bitmap newImage = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(file);
                        // Each file is fully loaded as an image just to read its size, and a file
                        // that is not a readable image makes the whole call fail.
                        newRow["height"] = newImage.Height;
                        newRow["width"] = newImage.Width;

                        // Disposing releases the image and the hold it keeps on the file.
                        newImage.Dispose();
                        newImage = null;

                        // The row is added only after its size was read, so a failing file adds no
                        // row for itself.
                        imagesTable.Rows.Add(newRow);

                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return imagesTable;

        }

        /// <summary>
        /// Plain concatenation with no separator: "images/" and "a.png" give "images/a.png", but
        /// "images" gives "imagesa.png".
        /// </summary>
        private string addFolderToString(string folderName, string fileName)
        {
            string path = "";
            path += folderName;
            path += fileName;

            return path;
        }
    }

    public class IMContact
    {
        /// <summary>
        /// Returns an HTML span holding a 12-pixel icon image, with the address in an im_address
        /// attribute and mouse-over and mouse-out handlers that call IM_ShowUI and IM_HideUI in
        /// page script.
        /// </summary>
        public static string GeneratePresenceIcon(string MailAddress, string ImagePath)
        {
            Guid uniqueId = Guid.NewGuid();
            // A new GUID without hyphens gives 32 hex characters, so each icon on a page gets its
            // own element id.
            string uniqueContactId = uniqueId.ToString().Replace("-","");
            // The image source is ImagePath followed by "/imnoff.png", so ImagePath should not end
            // with a slash; the address and path are placed into the HTML as given.
            string strHtml = string.Format(
                @"<SPAN style=""display: inline; display: relative""><IMG id=""IMContact_{0}"" onmouseover=""IM_ShowUI()"" style=""PADDING-RIGHT: 3px; PADDING-LEFT: 3px; PADDING-BOTTOM: 3px; VERTICAL-ALIGN: middle; PADDING-TOP: 3px; HEIGHT: 12px; WIDTH: 12px"" onmouseout=""IM_HideUI()"" alt="""" src=""{1}/imnoff.png"" im_address=""{2}"" im_custom=""IMContact""/></SPAN>",
                uniqueContactId, ImagePath, MailAddress);

            return strHtml;
        }
    }
