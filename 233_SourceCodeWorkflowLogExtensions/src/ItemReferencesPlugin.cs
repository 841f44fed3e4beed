/*
 * Turns workflow process-instance create and save log messages into stored-procedure commands that
 * record item references. Execute first logs a diagnostic XML copy of the incoming data. It then
 * routes by message type to ProcessMessagePIXCreate or ProcessMessagePIXSave, which parse the
 * itemReferences XML, keep only SmartObjectItem entries and build an ItemDefinition for each
 * through ParseItemReferenceHeader or ParseItemReferenceInstance. While parsing, each definition,
 * instance and input is checked against a static hash-code cache shared by all plugin instances,
 * and that check sets its Modified flag. GenerateStoredProcs turns the modified data into lrItem
 * and lrItemInstance commands, which are queued on the context.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.LogExtensions
{
    /// <summary>
    /// Items references plugin class.
    /// This plugin hooks into two messages - ProcessInstanceCreate and ProcessInstanceSave.
    /// It will look for the itemRef element and parse the metada information stored within.
    /// The following information is stored into the logging database:
    /// SourceCode.Workflow.Item
    /// SourceCode.Workflow.ItemInstance
    /// SourceCode.Workflow.ItemInstnaceInput
    /// </summary>
    
    [LogType(LogType.ProcessInstanceCreate)]
    [LogType(LogType.ProcessInstanceSave)]
    public class ItemReferencesPlugin : IK2LogService
    {

        #region Class Variables

        /// <summary>
        /// Used as the file name in every CodeLocation built below, so all log entries from this
        /// class carry the same source label.
        /// </summary>
        private static string _className = "ItemReferencesPlugin.cs";

        // buffer size
        internal const Int32 MIN_BUFFER_SIZE = 10000;
        /// <summary>
        /// Starts at the minimum and is replaced by the constructor, which always writes it through
        /// the clamping MaxBufferSize setter.
        /// </summary>
        private static Int32 _maxBufferSize = MIN_BUFFER_SIZE;

        #endregion

        #region Cache

        /// <summary>
        /// A cached object is used to hold the process id + item definition id that is processed.
        /// If the same combination exists in the cache the data stored in the DB since must not be changed.
        /// If the combination is not in the cache	it will be added
        /// If the cache is getting larger than MaxBufferSize it is cleared.
        /// </summary>
        private static Dictionary<String, Int32> _itemDefCache;

        /// <summary>
        /// Static property to gain easier access to the _itemDefCache dictionary
        /// </summary>
        internal static Dictionary<String, Int32> ItemDefCache
        {
            // Lazily creates the dictionary on first read, so callers of the property never
            // receive null.
            get
            {
                if (_itemDefCache == null)
                {
                    _itemDefCache = new Dictionary<String, Int32>();
                }
                return _itemDefCache;
            }
            // Replaces the shared cache for every plugin instance at once, because the backing
            // field is static.
            set
            {
                _itemDefCache = value;
            }
        }

        /// <summary>
        /// Property to access the MaxBufferSize variable.
        /// </summary>
        internal static Int32 MaxBufferSize
        {
            // Holds the limit at which ItemDefCacheUpdate empties the cache before it adds a new
            // key.
            get { return _maxBufferSize; }
            // Clamps the value to the minimum, so the cache limit can never be set below
            // MIN_BUFFER_SIZE.
            set
            {
                // _maxBufferSize needs to be equal to or greater than the constant MIN_BUFFER_SIZE
                if (value < MIN_BUFFER_SIZE)
                {
                    // For example, a configured value of 500 becomes 10000, while 20000 is kept as
                    // given.
                    _maxBufferSize = MIN_BUFFER_SIZE;
                }
                else
                {
                    _maxBufferSize = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// The context of the message currently being handled.
        /// </summary>
        internal IK2LogServiceContext Context { get; private set; }

        #region Constructors

        /// <summary>
        /// Default constructor that initializes the cache and reads the max buffer size setting.
        /// </summary>
        public ItemReferencesPlugin()
        {
            // The cache field is static, so building any plugin instance discards the entries
            // recorded so far for every instance; the next message then finds each item missing
            // and marks it modified.
            _itemDefCache = new Dictionary<String, Int32>();

            // read the app.config settings for the max buffer size.
            String sMaxBufferSize = ConfigurationManager.AppSettings["SourceCode.Workflow.LogExtensions.ItemReferences.ItemReferencesPlugin.LogCacheBufferSize"];
            // Defaults to the minimum so that a missing or empty setting needs no further
            // handling.
            Int32 iMaxBufferSize = MIN_BUFFER_SIZE;
            if (!String.IsNullOrEmpty(sMaxBufferSize))
            {
                // TryParse writes 0 to the out value when it fails, which is why the default is
                // restored on the next line.
                if (!Int32.TryParse(sMaxBufferSize, out iMaxBufferSize))
                {
                    iMaxBufferSize = MIN_BUFFER_SIZE;
                }
            }
            // Goes through the property setter, so a parsed value such as -5 or 100 still ends up
            // as MIN_BUFFER_SIZE.
            MaxBufferSize = iMaxBufferSize;

        }
        #endregion

        #region Plugin Methods

        /// <summary>
        /// Start and Stop methods needed for plugin interface
        /// </summary>
        public void Start(XmlNode setupNode)
        {
        }

        /// <summary>
        /// Method used to Initialize Log Plugin before any Execute method calls are made
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Empty like Start and Initialize; nothing is opened in those methods, so nothing needs
        /// releasing here.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// The Plugin Execute Method. This is the entry point from the main service class
        /// Check what type (Create or Save) of message is being handle and
        /// process the data
        /// </summary>
        public Boolean Execute(IK2LogServiceContext context)
        {
            // keep the context for this Process Instance
            Context = context;

            // Stays false for any message type other than create or save, because the switch below
            // has no default branch.
            Boolean isSuccess = false;

            // The opening EXECUTE marker is paired with the closing marker written in the finally
            // block, so each call brackets its log output.
            Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), @"
<EXECUTE>", TraceLevel.Verbose, context.MessageType);
            // This location is kept in a variable so that the exit message in the finally block
            // can reuse its method name.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "Execute", 0);
            Extensions.LogMessage(this, context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);


            // This guard covers only the diagnostic copy below; Name is optional here and an empty
            // string is used in its place, whereas the create handler rejects data that has no
            // Name.
            if (context != null && context.Data != null && context.Data.ContainsKey("ProcInstID") && context.Data.ContainsKey("ID") && context.Data.ContainsKey("Value") && context.Data["ID"] != null && context.Data["Value"] != null)
            {
                // Any failure while building the diagnostic XML, such as Value not being a string
                // or not being well-formed XML, is logged at Info level and swallowed, so dispatch
                // to the handlers still runs.
                try
                {
                    XElement pluginData = new XElement("PluginData");
                    XAttribute xaPData_procInstID = new XAttribute("ProcInstID", context.ProcInstID);
                    XAttribute xaPData__ID = new XAttribute("ID", context.Data["ID"]);
                    XAttribute xaPData__Name = new XAttribute("Name", context.Data.ContainsKey("Name") ? context.Data["Name"] : string.Empty);
                    // The cast throws InvalidCastException if Value holds something other than a
                    // string; the catch below absorbs it.
                    String sxmlData_Value = (String)context.Data["Value"];

                    XElement xmlpData = null;

                    // An empty Value produces an empty CDATA section instead of a parse error.
                    if (string.IsNullOrEmpty(sxmlData_Value))
                    {
                        xmlpData = new XElement("xmlFieldValue", new XCData(string.Empty));

                    }
                    else
                    {
                        // Parsing proves Value is well-formed XML, and ToString re-serializes it
                        // with indentation before it is wrapped in CDATA.
                        var xmlData_Value = XElement.Parse(sxmlData_Value);
                        xmlpData = new XElement("xmlFieldValue", new XCData(xmlData_Value.ToString()));

                    }

                    // The logged message has the form LogServerIRPlugin with a Type attribute,
                    // holding a PluginData element with ProcInstID, ID and Name attributes
                    // followed by the xmlFieldValue CDATA.
                    pluginData.Add(xaPData_procInstID, xaPData__ID, xaPData__Name);
                    var xmlPluginData = new XElement("LogServerIRPlugin", new XAttribute("Type", context.MessageType.ToString()), pluginData, xmlpData);
                    Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), @"
" + xmlPluginData.ToString(), TraceLevel.Info, context.MessageType);
                }
                catch (Exception ex)
                {
                    Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), @"
" + ex.ToString(), TraceLevel.Info, context.MessageType);
                }
            }

            try
            {
                // The class's LogType attributes list only the two message types handled here, and
                // any other type simply returns false.
                switch (context.MessageType)
                {
                    case LogType.ProcessInstanceCreate:
                        isSuccess = ProcessMessagePIXCreate(context);
                        break;

                    case LogType.ProcessInstanceSave:
                        isSuccess = ProcessMessagePIXSave(context);
                        break;

                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handlers are logged once more here and then rethrown with
                // their original stack, so the caller still sees the failure.
                Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), ex, context.MessageType);
                throw;
            }
            finally
            {
                // Runs even when a handler throws, so the EXECUTE block and the exit line always
                // appear in the log.
                Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), @"
</EXECUTE>", TraceLevel.Verbose, context.MessageType);
                Extensions.LogMessage(this, context.ProcInstID, new LoggingData.CodeLocation(_className, "Execute", 0), String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            }

            return isSuccess;
        }

        /// <summary>
        /// Method to handle ProcessInstanceCreate messages
        /// </summary>
        private static Boolean ProcessMessagePIXCreate(IK2LogServiceContext context)
        {
            // Unlike Execute, this handler is static and logs without passing a plugin instance.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "ProcessMessagePIXCreate", 0);
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            // The process instance ID taken from the context, not data["ProcInstID"], is the one
            // used for cache keys and SQL parameters.
            Int32 processInstanceID = context.ProcInstID;
            IDictionary<String, Object> data = context.Data;
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
context.ProcInstID: {0}", processInstanceID), TraceLevel.Verbose, context.MessageType);

            // Exceptions from the parsers and from command generation are logged and rethrown, so
            // one invalid itemReference ends the message. Commands already queued for earlier
            // elements stay on the context.
            try
            {
                // Make sure the required keys exist in the dictionary
                if (data == null || !data.ContainsKey("ProcInstID") || !data.ContainsKey("ID") || !data.ContainsKey("Name")
                    || !data.ContainsKey("Value") || data["Value"] == null || data["ProcInstID"] == null || data["ID"] == null || data["Name"] == null)
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Invalid data for message type", TraceLevel.Verbose, context.MessageType);
                    // Missing or null keys are reported as a false result, not as an exception.
                    return false;
                }

                // Retrieve Data
                XDocument xdoc;
                try
                {
                    // The whole Value string must be one XML document; any parse exception is
                    // turned into a false result below.
                    xdoc = XDocument.Parse((String)data["Value"]);
                }
                catch
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Error parsing  data[""Value""]", TraceLevel.Verbose, context.MessageType);
                    return false;
                }

                // Gets any Item tags
                XElement rootElement = xdoc.Element("itemReferences");
                // XDocument.Element returns the root only when its name is itemReferences, so a
                // document with a different root ends here.
                if (rootElement is null)
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Itemreference Element does not exist", TraceLevel.Verbose, context.MessageType);
                    return false;
                }

                // The string cast of a missing type attribute yields null, so itemReference
                // elements without a type are excluded along with those of any other type.
                IEnumerable<XElement> currentElements = rootElement.Elements("itemReference").Where(element => (String)element.Attribute("type") == "SmartObjectItem");

                // Any() runs the lazy query once, and the foreach below runs it again over the
                // same elements.
                if(!currentElements.Any())
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Exit if no itemreference elements were found", TraceLevel.Verbose, context.MessageType);
                    return false;
                    
                }

                // These are unboxing casts, so a value stored as any type other than Int32 throws
                // InvalidCastException and falls through to the catch below.
                Int32 procInstID = (Int32)data["ProcInstID"];
                Int32 id = (Int32)data["ID"];
                String name = (String)data["Name"];
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
pid: {0}
ID: {1}
name: {2}
", procInstID, id, name), TraceLevel.Verbose, context.MessageType);


                // create instance of ProcessInformation class
                ProcessInformation processInformation = new ProcessInformation(processInstanceID);


                // Each SmartObjectItem element is parsed, cached and turned into commands before
                // the next one is read, so the queue holds commands in document order.
                foreach (XElement currentElement in currentElements)
                {
                    // ItemReference/items		// process sp_lrItemInstance
                    XElement currentItems = currentElement.Element("items");
                    ItemDefinition itemDefinition;

                    // Three cases: an items element with child elements is parsed with its
                    // instances, while an empty items element or no items element is parsed as a
                    // header only.
                    if (currentItems != null)
                    {
                        // we have instances, create the instance type.
                        if (currentItems.Elements().Any())
                        {
                            Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceInstance(currentElement, processInformation)", TraceLevel.Verbose, context.MessageType);
                            itemDefinition = ParseItemReferenceInstance(currentElement, processInformation, id, context);

                        }
                        else
                        {
                            Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceHeader(currentElement, processInformation);", TraceLevel.Verbose, context.MessageType);
                            itemDefinition = ParseItemReferenceHeader(currentElement, processInformation, id, context);

                        }


                    }
                    else
                    {
                        Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceHeader(currentElement, processInformation)", TraceLevel.Verbose, context.MessageType);
                        itemDefinition = ParseItemReferenceHeader(currentElement, processInformation, id, context);
                    }

                    // On create, every element goes to GenerateStoredProcs; that method itself
                    // checks the Modified flags set by the cache comparison.
                    List<SqlCommand> procs = null;
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: GenerateStoredProcs(itemDefinition, processInformation)", TraceLevel.Verbose, context.MessageType);
                    procs = GenerateStoredProcs(itemDefinition, processInformation, context);



                    if (procs != null)
                    {
                        foreach (SqlCommand proc in procs)
                        {
                            // The commands are queued on the context in the order they were built,
                            // with lrItem ahead of lrItemInstance for a given definition.
                            context.Enqueue(proc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, ex, context.MessageType);
                throw;
            }
            finally
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);
            }

            return true;
        }

        /// <summary>
        /// Method to handle ProcessInstanceSave messages - should only be called if items have been modified and need to be updated
        /// </summary>
        private static Boolean ProcessMessagePIXSave(IK2LogServiceContext context)
        {
            // Mirrors the create handler, but Name is not required in the data and unchanged items
            // are skipped before any commands are built.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "ProcessMessagePIXSave", 0);
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            // As in the create handler, the context's process instance ID, not data["ProcInstID"],
            // feeds the cache keys and SQL parameters.
            Int32 processInstanceID = context.ProcInstID;
            IDictionary<String, Object> data = context.Data;
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
context.ProcInstID: {0}", processInstanceID), TraceLevel.Verbose, context.MessageType);


            // Any exception from parsing or command generation is logged with a fresh CodeLocation
            // and rethrown to Execute.
            try
            {
                // Make sure the required keys exist in the dictionary
                if (data == null || !data.ContainsKey("ProcInstID") || !data.ContainsKey("ID") || !data.ContainsKey("Value") || data["Value"] == null || data["ProcInstID"] == null || data["ID"] == null)
                {
                    // The required-key check here omits Name, so save messages without a name are
                    // still processed.
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Invalid data for message type", TraceLevel.Verbose, context.MessageType);
                    return false;
                }

                // Retrieve Data
                XDocument xdoc;
                try
                {
                    // The save data must also be a single XML document rooted at itemReferences.
                    xdoc = XDocument.Parse((String)data["Value"]);
                }
                catch (Exception)
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Error parsing  data[""Value""]", TraceLevel.Verbose, context.MessageType);
                    return false;
                }

                // Gets any Item tags
                XElement rootElement = xdoc.Element("itemReferences");
                // A document whose root element is not itemReferences produces a false result.
                if (rootElement is null)
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Itemreference Element does not exist", TraceLevel.Verbose, context.MessageType);
                    return false;
                }

                // As on create, only itemReference elements whose type attribute is
                // SmartObjectItem are kept.
                IEnumerable<XElement> currentElements = rootElement.Elements("itemReference").Where(element => (String)element.Attribute("type") == "SmartObjectItem");

                if (!currentElements.Any())
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Exit if no itemreference elements were found", TraceLevel.Verbose, context.MessageType);
                    return false;

                }

                // Unboxing casts; a value of another type throws and reaches the catch below.
                Int32 procInstID = (Int32)data["ProcInstID"];
                Int32 id = (Int32)data["ID"];

                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
pid: {0}
ID: {1}
", procInstID, id), TraceLevel.Verbose, context.MessageType);

                // create instance of ProcessInformation class
                ProcessInformation processInformation = new ProcessInformation(processInstanceID);

                // Each element is parsed through the cache, which sets Modified flags that the
                // check below reads.
                foreach (XElement currentElement in currentElements)
                {
                    // ItemReference/items		// process sp_lrItemInstance
                    XElement currentItems = currentElement.Element("items");
                    // Chosen the same way as on create: instances are parsed only when items has
                    // child elements.
                    ItemDefinition itemDefinition;

                    if (currentItems != null)
                    {
                        // we have instances, create the instance type.
                        if (currentItems.Elements().Any())
                        {
                            Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceInstance(currentElement, processInformation)", TraceLevel.Verbose, context.MessageType);
                            itemDefinition = ParseItemReferenceInstance(currentElement, processInformation, id, context);

                        }
                        else
                        {
                            Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceHeader(currentElement, processInformation)", TraceLevel.Verbose, context.MessageType);
                            itemDefinition = ParseItemReferenceHeader(currentElement, processInformation, id, context);

                        }
                    }
                    else
                    {
                        Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: itemDefinition = ParseItemReferenceHeader(currentElement, processInformation)", TraceLevel.Verbose, context.MessageType);
                        itemDefinition = ParseItemReferenceHeader(currentElement, processInformation, id, context);
                    }

                    // Make sure that the object has been modified.  If not then we don't need to save over it again
                    if(!(itemDefinition.Modified))
                    {
                        // We know the base element hasn't been modified so check the item instances to see if something
                        // in the array has been modified
                        if (!(itemDefinition.ItemInstanceList.Exists(x => x.Modified))) 
                        {
                            // Check the inputs to the instance list to see if they exist
                            if(!itemDefinition.ItemInstanceList.Any(x => x.InputList.Exists(y => y.Modified)))
                            {
                                // if we have gotten to this point the object hasn't been modified so we don't need to do anything
                                continue;
                            }
                        }
                    }

                    // GenerateStoredProcs still filters by the individual Modified flags, so only
                    // changed parts produce rows.
                    List<SqlCommand> procs = null;
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, @"
Calling: GenerateStoredProcs(itemDefinition, processInformation)", TraceLevel.Verbose, context.MessageType);
                    procs = GenerateStoredProcs(itemDefinition, processInformation, context);

                    if (procs != null)
                    {
                        foreach (SqlCommand proc in procs)
                        {
                            context.Enqueue(proc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A fresh CodeLocation is built here but names the same method as itemRefCC.
                Extensions.LogMessage(context.ProcInstID, new LoggingData.CodeLocation(_className, "ProcessMessagePIXSave", 0), ex, context.MessageType);
                throw;
            }
            finally
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);
            }

            return true;
        }

        #endregion


        #region Parsers

        /// <summary>
        /// Parses item reference
        /// </summary>
        static public ItemDefinition ParseItemReferenceHeader(XElement element, ProcessInformation processInformation, Int32 itemID, IK2LogServiceContext context)
        {
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "ParseItemReferenceHeader", 0);
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            // A new definition is built on every call, so its Modified flag comes only from the
            // cache comparison at the end of this method.
            ItemDefinition itemDefinition = new ItemDefinition();

            // Any missing or empty required attribute or element throws ArgumentException, which
            // is logged and rethrown to the message handler.
            try
            {
                // get if it is a primary object
                itemDefinition.Primary = false;

                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
element:
{0}", element.ToString()), TraceLevel.Verbose, context.MessageType);

                XAttribute primarySmartObject = element.Attribute("primary");
                // Primary stays false unless the attribute is present and non-empty.
                if (primarySmartObject != null && primarySmartObject.Value.Length > 0)
                {
                    primarySmartObject.Value.ToLower();
                    // The comparison ignores case, so "True" or "TRUE" set Primary, and any other
                    // text such as "yes" leaves it false.
                    if (String.Compare(primarySmartObject.Value, "true", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        itemDefinition.Primary = true;
                    }
                }

                XAttribute displayNameAttribute = element.Attribute("displayName");
                // displayName is required and must not be empty.
                if (displayNameAttribute == null || displayNameAttribute.Value.Length == 0)
                {
                    throw new ArgumentException(Resources.ExceptionNoDisplayName);
                }
                itemDefinition.DisplayName = displayNameAttribute.Value;

                XElement settingsElement = element.Element("settings");
                // The settings element must contain a method element.
                if (settingsElement == null || settingsElement.Element("method") == null)
                {
                    throw new ArgumentException(Resources.ExceptionSettingsElementInvalid);
                }

                XElement methodElement = settingsElement.Element("method");
                // The method element must contain objectName, methodName and methodType children,
                // although only methodName is later checked for an empty value.
                if (methodElement == null || methodElement.Element("objectName") == null ||
                    methodElement.Element("methodName") == null || methodElement.Element("methodType") == null)
                {
                    throw new ArgumentException(Resources.ExceptionMethodElementInvalid);
                }

                XElement objectNameElement = methodElement.Element("objectName");
                objectNameElement.Value.Length.ToString();
                // objectName is only checked for presence, so an empty element gives an empty
                // SystemName.
                itemDefinition.SystemName = objectNameElement.Value;

                XElement methodNameElement = methodElement.Element("methodName");
                // An empty methodName element throws, unlike objectName and methodType.
                if (methodNameElement.Value.Length == 0)
                {
                    throw new ArgumentException(Resources.ExceptionMethodNameElementInvalid);
                }
                itemDefinition.MethodName = methodNameElement.Value;

                XElement methodTypeElement = methodElement.Element("methodType");
                // An empty methodType falls back to "list", so a methodType element with no text
                // gives MethodType "list".
                itemDefinition.MethodType = String.IsNullOrEmpty(methodTypeElement.Value) ? "list" : methodTypeElement.Value;

                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
methodElement: {0}
methodTypeElement: {1}", methodElement.ToString(), methodTypeElement.ToString()), TraceLevel.Verbose, context.MessageType);

                // get the name
                XAttribute nameAttribute = element.Attribute("name");
                // name is required and must not be empty.
                if (nameAttribute == null || nameAttribute.Value.Length == 0)
                {
                    throw new ArgumentException(Resources.ExceptionNoName);
                }
                itemDefinition.Name = nameAttribute.Value;

                // cache update
                String cacheKeyValue = itemDefinition.GetCacheKey(processInformation.ProcessInstanceID, itemID);
                // Called only after every field is filled, so the comparison covers the finished
                // header; ParseItemReferenceInstance adds instances only after this call returns.
                ItemDefCacheUpdate<ItemDefinition>(processInformation, itemID, itemDefinition, cacheKeyValue, context);
            }
            catch (Exception ex)
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, ex, context.MessageType);
                throw;
            }
            finally
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);
            }

            // Returned with Modified already set by the cache comparison.
            return itemDefinition;
        }

        /// <summary>
        /// Parsers item reference and item reference instances.
        /// </summary>
        static public ItemDefinition ParseItemReferenceInstance(XElement element, ProcessInformation processInformation, Int32 itemID, IK2LogServiceContext context)
        {
            // Builds on ParseItemReferenceHeader and then adds one ItemInstance per item element,
            // with that item's property inputs.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "ParseItemReferenceInstance", 0);
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            // Called outside the try block, so header errors are logged by
            // ParseItemReferenceHeader itself and not a second time here.
            ItemDefinition itemDefinition = ParseItemReferenceHeader(element, processInformation, itemID, context);

            try
            {
                // adding element items
                Int32 needsUniqueID = 0;
                // The callers send elements here only when items exists and has child elements.
                XElement elementItems = element.Element("items");
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
processInformation.ProcessInstanceID: {0}", processInformation.ProcessInstanceID), TraceLevel.Verbose, context.MessageType);
                // Only child elements named item are read; any other children of items are
                // ignored.
                foreach (XElement elementItem in elementItems.Elements("item"))
                {
                    ItemInstance itemInstance = new ItemInstance();
                    itemInstance.ProcInstID = processInformation.ProcessInstanceID;
                    itemInstance.Parent = itemDefinition;

                    // Items with an id attribute use its value, and Convert.ToInt32 throws
                    // FormatException for text such as "abc".
                    if (elementItem.Attribute("id") != null)
                    {
                        itemInstance.InstanceID = Convert.ToInt32(elementItem.Attribute("id").Value);
                    }
                    else
                    {
                        // Items without an id are numbered 0, 1, 2 in the order they appear,
                        // counting only id-less items; for items [id=7, none, none] the IDs are 7,
                        // 0 and 1.
                        itemInstance.InstanceID = needsUniqueID;
                        needsUniqueID++;
                    }


                    // Extract values into into property objects
                    if (elementItem.HasElements)
                    {
                        // Only items that have child elements are read for inputs, and each
                        // property element must carry a non-empty name attribute.
                        foreach (XElement elementItemInstanceValue in elementItem.Element("properties").Elements("property"))
                        {
                            ItemInstanceInput itemInstanceInput = new ItemInstanceInput();
                            itemInstanceInput.Parent = itemInstance;

                            XAttribute xaPropertyName = elementItemInstanceValue.Attribute("name");
                            if (xaPropertyName == null || xaPropertyName.Value.Length == 0)
                            {
                                throw new ArgumentException(Resources.ExceptionInvalidPropertyElement);
                            }
                            itemInstanceInput.Name = xaPropertyName.Value;
                            // The property's text content becomes the input value; an element with
                            // no text gives an empty string.
                            itemInstanceInput.Value = elementItemInstanceValue.Value ?? string.Empty;
                            itemInstance.InputList.Add(itemInstanceInput);

                            // Each input is cached under its own key before the instance is added,
                            // so an input's Modified flag is independent of its instance's flag.
                            String cacheKeyValue = itemInstanceInput.GetCacheKey(processInformation.ProcessInstanceID, itemID);
                            ItemDefCacheUpdate<ItemInstanceInput>(processInformation, itemID, itemInstanceInput, cacheKeyValue, context);

                        }
                    }

                    // the instance values have been added, so add the new itemInstance object to the itemDefinition.ItemInstanceList
                    itemDefinition.ItemInstanceList.Add(itemInstance);

                    // cache update
                    String itemCacheKeyValue = itemInstance.GetCacheKey(processInformation.ProcessInstanceID, itemID);
                    // The instance is compared with the cache only after all of its inputs have
                    // been added to its InputList.
                    ItemDefCacheUpdate<ItemInstance>(processInformation, itemID, itemInstance, itemCacheKeyValue, context);

                } // for each element

            }
            catch (Exception ex)
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, ex, context.MessageType);
                throw;
            }
            finally
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);
            }

            return itemDefinition;
        }

        /// <summary>
        /// Compare itemrefitem with cache[key]. If they are different it will put itemrefItem in modified status and update the cache.
        /// </summary>
        internal static void ItemDefCacheUpdate<CachedItemType>(ProcessInformation processInformation, Int32 itemID, CachedItemType itemrefItem, String cacheKey, IK2LogServiceContext context) where CachedItemType : ICachedItemReferenceItem
        {
            // Compares the item's GetHashCode result with the value stored under its key and sets
            // Modified from that comparison, writing the new hash back when they differ. It uses
            // the static field directly, so it relies on the constructor having created the
            // dictionary.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "ItemDefCacheUpdate", 0);

            // check for modification of itemrefItem
            Int32 itemrefItemHashCode = itemrefItem.GetHashCode();
            // Example: the first time a key is seen it is absent, so the item is marked modified
            // and added; a later call whose item returns the same hash takes the else branch and
            // is marked unchanged.
            if (!_itemDefCache.ContainsKey(cacheKey) || (itemrefItemHashCode != _itemDefCache[cacheKey]))
            {
                // A new key and a changed hash both count as modified, which later lets
                // GenerateStoredProcs emit rows for the item.
                itemrefItem.Modified = true;

                if (_itemDefCache.ContainsKey(cacheKey))
                {
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Updated - {0}", cacheKey), TraceLevel.Verbose, context.MessageType);
                    // An existing key is overwritten in place, so updates never trigger the size
                    // check below.
                    _itemDefCache[cacheKey] = itemrefItemHashCode;
                }
                else
                {
                    // cache can't grow to unlimited size
                    if (_itemDefCache.Count >= MaxBufferSize)
                    {
                        Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Buffer cleared {0} items", _itemDefCache.Count), TraceLevel.Verbose, context.MessageType);
                        // The cache is emptied completely, not trimmed. With the default limit,
                        // adding the 10001st distinct key clears all 10000 entries and leaves only
                        // the new one, and every cleared item then counts as modified the next
                        // time it is seen.
                        _itemDefCache.Clear();
                    }
                    Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Added - {0} - BufferSize: {1}", cacheKey, _itemDefCache.Count), TraceLevel.Verbose, context.MessageType);
                    // Add cannot throw for a duplicate here, because this branch runs only when
                    // the key is absent.
                    _itemDefCache.Add(cacheKey, itemrefItemHashCode);
                }
            }
            else
            {
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Unchanged - {0}", cacheKey), TraceLevel.Verbose, context.MessageType);
                // An explicit false resets the flag on the item passed in, whatever value it held
                // before.
                itemrefItem.Modified = false;
            }
        }

        #endregion

        #region Log Storage Procedures
        /// <summary>
        /// Builds the commands for the lrItem and lrItemInstance stored procedures
        /// from the item definition and its modified instances.
        /// </summary>
        static public List<SqlCommand> GenerateStoredProcs(ItemDefinition itemDefinition, ProcessInformation processInformation, IK2LogServiceContext context)
        {
            // Builds at most two commands: lrItem when the definition is modified and
            // lrItemInstance when at least one table row is produced. The builder collects a
            // readable copy of the parameters for the verbose log.
            LoggingData.CodeLocation itemRefCC = new LoggingData.CodeLocation(_className, "GenerateStoredProcs", 0);
            Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Entering: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);

            StringBuilder builder = new StringBuilder();
            builder.AppendLine();
            builder.AppendLine("<GenerateStoredProcs>");
            builder.AppendLine("<![CDATA[");


            // Returns an empty list when nothing was modified, and callers then enqueue nothing.
            List<SqlCommand> sqlCommandQueue = new List<SqlCommand>();
            try
            {
                // The definition's own row is sent only when the header itself changed; modified
                // instances alone do not cause an lrItem call.
                if (itemDefinition.Modified)
                {
                    // ServerLog.lrItem
                    SqlCommand cmdItemDefinition = new SqlCommand();
                    cmdItemDefinition.CommandText = "[ServerLog].[lrItem]";
                    cmdItemDefinition.CommandType = CommandType.StoredProcedure;
                    cmdItemDefinition.Parameters.Add("@ProcInstID", SqlDbType.Int).Value = processInformation.ProcessInstanceID;
                    cmdItemDefinition.Parameters.Add("@SystemName", SqlDbType.NVarChar).Value = itemDefinition.SystemName;
                    cmdItemDefinition.Parameters.Add("@DisplayName", SqlDbType.NVarChar).Value = itemDefinition.DisplayName;
                    cmdItemDefinition.Parameters.Add("@MethodName", SqlDbType.NVarChar).Value = itemDefinition.MethodName;
                    cmdItemDefinition.Parameters.Add("@MethodType", SqlDbType.NVarChar).Value = itemDefinition.MethodType;
                    cmdItemDefinition.Parameters.Add("@Primary", SqlDbType.Bit).Value = itemDefinition.Primary;
                    cmdItemDefinition.Parameters.Add("@Name", SqlDbType.NVarChar).Value = itemDefinition.Name;

                    // add Process Item Definition
                    sqlCommandQueue.Add(cmdItemDefinition);

                    builder.AppendLine("[ServerLog].[lrItem]");
                    builder.AppendLine("processInformation.ProcessInstanceID : " + processInformation.ProcessInstanceID);
                    builder.AppendLine("itemDefinition.SystemName : " + itemDefinition.SystemName);
                    builder.AppendLine("itemDefinition.DisplayName : " + itemDefinition.DisplayName);
                    builder.AppendLine("itemDefinition.MethodName : " + itemDefinition.MethodName);
                    builder.AppendLine("itemDefinition.MethodType : " + itemDefinition.MethodType);
                    builder.AppendLine("itemDefinition.Primary : " + itemDefinition.Primary.ToString());
                    builder.AppendLine("itemDefinition.Name : " + itemDefinition.Name);
                }

                builder.AppendLine("itemDefinition.ItemInstanceList");
                // One timestamp is taken per call, so every row written for this definition
                // carries the same LastUpdate value.
                DateTime lastUpdate = DateTime.Now;
                // An empty instance list produces no lrItemInstance command.
                if (itemDefinition.ItemInstanceList.Count > 0)
                {
                    // ServerLog.lrItemInstance

                    SqlCommand cmdItemInstanceDefinition = new SqlCommand();
                    cmdItemInstanceDefinition.CommandText = "[ServerLog].[lrItemInstance]";
                    cmdItemInstanceDefinition.CommandType = CommandType.StoredProcedure;

                    // build table data for Item
                    DataTable itemInstance = new DataTable();
                    itemInstance.Columns.Add("Name", typeof(System.String));
                    itemInstance.Columns.Add("ProcInstID", typeof(System.Int32));
                    itemInstance.Columns.Add("InstanceID", typeof(System.Int32));
                    itemInstance.Columns.Add("LastUpdate", typeof(System.DateTime));
                    itemInstance.Columns.Add("InputName", typeof(System.String));
                    itemInstance.Columns.Add("InputValue", typeof(System.String));

                    builder.AppendLine("[ServerLog].[lrItemInstance]");
                    // Each instance adds an entry to this log text, whether or not it produces a
                    // table row.
                    builder.AppendLine("\"currentInstance\": {  \"ItemInstanceValues\" : [");
                    foreach (ItemInstance item in itemDefinition.ItemInstanceList)
                    {
                        bool datarowadded = false;
                        // Add data as an input pair for each Element
                        if (item.InputList.Count > 0)
                        {
                            String inputName = string.Empty;
                            String inputValue = string.Empty;
                            int length = 256;
                            // Trims names and values to 256 characters for both the table and the
                            // log; null or empty strings pass through unchanged, so a
                            // 300-character value keeps only its first 256 characters.
                            Func<String, String> limitString = originalvalue => string.IsNullOrEmpty(originalvalue) ? originalvalue : originalvalue.Length > length ? originalvalue.Substring(0, length) : originalvalue;
                            bool isFirstRow = true;
                            foreach (ItemInstanceInput input in item.InputList)
                            {
                                inputName = limitString(input.Name);
                                inputValue = limitString(input.Value);

                                // Only inputs that the cache marked modified become rows, so
                                // unchanged inputs of a changed instance are not sent again.
                                if (input.Modified == true)
                                {
                                    itemInstance.Rows.Add(itemDefinition.Name, item.ProcInstID,
                                        item.InstanceID, lastUpdate, inputName, inputValue);

                                    datarowadded = true;
                                    // Commas are written before every entry after the first within
                                    // one instance; entries from different instances are not
                                    // separated this way.
                                    if (!isFirstRow){ builder.Append(",");}
                                    else{ isFirstRow = false; }
                                    builder.AppendLine(string.Format("\"currentInput\": {{\"Name\":\"{0}\",\"ProcInstID\":\"{1}\",\"InstanceID\":\"{2}\",\"LastUpdate\":\"{3}\",\"InputName\":\"{4}\",\"InputValue\":\"{5}\"}}", itemDefinition.Name, item.ProcInstID, item.InstanceID, lastUpdate, inputName, inputValue));
                                }
                            }
                        }

                        // If no value was added be sure to add an empty value to avoid a column naming collision
                        if (!datarowadded)
                        {
                            // This log line is written even when the instance is unmodified and no
                            // row is added.
                            builder.AppendLine(string.Format("\"currentInput\": {{\"Name\":\"{0}\",\"ProcInstID\":\"{1}\",\"InstanceID\":\"{2}\",\"LastUpdate\":\"{3}\",\"InputName\":\"\",\"InputValue\":\"\"}}", itemDefinition.Name, item.ProcInstID, item.InstanceID, lastUpdate));

                            // only add the empty row when the instance itself was modified
                            if (item.Modified)
                            {
                                // Unlike the log line above, the table row with null InputName and
                                // InputValue is added only for a modified instance that has no
                                // modified inputs.
                                itemInstance.Rows.Add(itemDefinition.Name, item.ProcInstID, item.InstanceID, lastUpdate, DBNull.Value, DBNull.Value);
                            }
                        }
                    }
                    builder.AppendLine("]}");

                    // Commit the command with its parameter
                    cmdItemInstanceDefinition.Parameters.Add("@ItemInstanceValues", SqlDbType.Structured).Value = itemInstance;

                    // A definition whose instances are all unchanged yields no lrItemInstance
                    // call.
                    if (itemInstance.Rows.Count > 0)
                    {
                        // add Process Item Instance Values Definition
                        sqlCommandQueue.Add(cmdItemInstanceDefinition);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the message handler, which logs it again before passing
                // it on.
                Extensions.LogMessage(context.ProcInstID, itemRefCC, ex, context.MessageType);
                throw;
            }
            finally
            {
                // Runs even after an exception, so the partial parameter dump is still logged with
                // closed CDATA and GenerateStoredProcs tags.
                builder.AppendLine("]]>");
                builder.AppendLine("</GenerateStoredProcs>");
                Extensions.LogMessage(context.ProcInstID, itemRefCC, builder.ToString(), TraceLevel.Verbose, context.MessageType);
                Extensions.LogMessage(context.ProcInstID, itemRefCC, String.Format(@"
Exiting: {0}", itemRefCC.MethodName), TraceLevel.Verbose, context.MessageType);
            }

            // The commands are returned in build order, lrItem first when present, and the callers
            // keep that order when queuing them on the context.
            return sqlCommandQueue;
        }
        #endregion
    }
}
