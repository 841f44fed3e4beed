/*
 * Runs the SmartObject steps described by a wizard XML document, reading and writing the data of
 * one workflow activity instance. The constructor loads the item-reference XML from the process
 * instance and parses the wizard XML. ResolveSmartWizardData then walks
 * /SmartWizard/Runtime/RuntimeSteps, looks up each step's Event, and hands smartobjectmapping
 * events to SmartObjectHandler. That handler checks each Method's Execute conditions and resolves
 * {token} values through ResolveTokenizedControlName and getControlValue. It then either copies
 * item-reference items (PopulateReference) or opens a SmartObject connection and calls
 * ExecuteSmartObject, which fills inputs, executes, and writes results to controls, workflow
 * fields, stored result sets and the ItemReferences XML field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.SmartWizards.Runtime
{
    /// <summary>
    /// Holds the parsed wizard XML, the activity instance and the configuration object for one
    /// resolution run, plus state carried from method to method and mapping to mapping.
    /// ResolveSmartWizardData sets savedValues and both property dictionaries to null when it
    /// finishes, so getControlValue and setControlValue can only be used before that point.
    /// </summary>
    public class SmartWizardResolver
    {
        /// <summary>
        /// The parsed wizard XML; _xpathnavigator is created from it once, and every lookup of
        /// events, mappings and references goes through that navigator.
        /// </summary>
        private XPathDocument _xpathdocument;
        private XPathNavigator _xpathnavigator;

        /// <summary>
        /// Gives access to the process instance, whose data fields, XML fields, folio and logger
        /// this class reads and writes, and to the activity name used in log entries.
        /// </summary>
        private SourceCode.KO.ActivityInstanceDestination _ActInstDest;
        /// <summary>
        /// Configuration object read and written by reflection; its public properties act as named
        /// controls for getControlValue and setControlValue.
        /// </summary>
        private object _K2Configuration;

        /// <summary>
        /// getControlValue returns this value when it is asked for the name SerialNo.
        /// </summary>
        private string _serialNumber = String.Empty;
        /// <summary>
        /// Set by the constructor from the root AsyncServerEvent attribute when that attribute
        /// resolves to a boolean; otherwise it stays false.
        /// </summary>
        private bool _isAsyncServerEvent;

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public bool IsAsyncServerEvent
        {
            get { return _isAsyncServerEvent; }
            set { _isAsyncServerEvent = value; }
        }

        /// <summary>
        /// Current item-reference XML. ExecuteSmartObject and PopulateReference replace it after
        /// each save and write the same text back to the ItemReferences XML field.
        /// </summary>
        private string _itemrefxml;

        //Dictionary to save temp values of controls
        private Dictionary<string, string> savedValues = new Dictionary<string, string>();
        /// <summary>
        /// Result sets saved by earlier methods, keyed by save mapping name; each inner dictionary
        /// maps a property name to the returned SmartProperty. A Method with Load properties runs
        /// once per set here.
        /// </summary>
        private Dictionary<string, Dictionary<string, SmartProperty>> propertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>();
        /// <summary>
        /// Collects result sets during execution. After a SmartObject loop it is copied into
        /// propertyValues; it is not cleared there, so sets keep building up across methods.
        /// </summary>
        private Dictionary<string, Dictionary<string, SmartProperty>> tempPropertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>();
        /// <summary>
        /// The SmartObjectMapping element currently being run. SmartObjectHandler sets it;
        /// ExecuteSmartObject reads its ContinueExecution attribute.
        /// </summary>
        private XPathNavigator soxpn;

        /// <summary>
        /// Once false, ResolveSmartWizardData still walks the remaining steps but runs none of
        /// them, and ExecuteSmartObject stops writing results.
        /// </summary>
        private bool continueExecution = true;
        /// <summary>
        /// Key under which the current method's returned rows go into tempPropertyValues. It is
        /// read from each Method's SaveMappingName attribute and gets a numeric suffix when the key
        /// is already taken.
        /// </summary>
        private string saveMappingName = string.Empty;

        /// <summary>
        /// Lower-cased names of input properties that already have a value from controls, stored
        /// results or Exclude="true" settings. Item-reference rows never overwrite these.
        /// SmartObjectHandler resets the list for each mapping.
        /// </summary>
        List<string> refPropValuesToExclude;



        /// <summary>
        /// Order matters here: _K2Configuration must be assigned before getControlValue reads
        /// WizardXML, and _itemrefxml is loaded before any mapping can save into it.
        /// </summary>
        public SmartWizardResolver(SourceCode.KO.ActivityInstanceDestination ActInstDest, object K2Configuration)
        {
            _ActInstDest = ActInstDest;
            _K2Configuration = K2Configuration;
            _itemrefxml = GetItemRefXML();

            // The wizard XML text is the value of the control WizardXML, taken from savedValues or
            // from the configuration property of that name, encoded as UTF-8 for XPathDocument.
            MemoryStream str = new MemoryStream(Encoding.UTF8.GetBytes(getControlValue("WizardXML", String.Empty)));
            _xpathdocument = new XPathDocument(str);
            _xpathnavigator = _xpathdocument.CreateNavigator();

            // The document must have a SmartWizard root element; SelectSingleNode returns null for
            // any other root. The attribute may be a token such as {IsAsync}, which is resolved
            // before parsing. A value that is not a boolean leaves the flag false.
            String runtimeAsync = _xpathnavigator.SelectSingleNode("/SmartWizard").GetAttribute("AsyncServerEvent", "");
            if (!String.IsNullOrEmpty(runtimeAsync))
            {
                runtimeAsync = ResolveTokenizedControlName(runtimeAsync, true);
                bool isAsync;
                if (bool.TryParse(runtimeAsync, out isAsync))
                {
                    _isAsyncServerEvent = isAsync;
                    this.IsAsyncServerEvent = _isAsyncServerEvent;
                }
            }
        }

        /// <summary>
        /// Returns the process instance's ItemReferences XML field when it exists. When it does
        /// not, it returns an empty itemReferences document, so later parsing and
        /// SOItemReferenceManager always get well-formed XML.
        /// </summary>
        protected string GetItemRefXML()
        {
            string returnValue = null;
            if (!_ActInstDest.ActivityInstance.ProcessInstance.XmlFields.Contains("ItemReferences"))
            {
                returnValue = "<?xml version=\"1.0\" encoding=\"utf-8\"?><itemReferences></itemReferences>";
            }
            else
            {
                returnValue = _ActInstDest.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the runtime steps in document order. Each step's Event attribute, resolved as a
        /// token, must name an Event element, or the whole run stops with an exception. Event types
        /// are compared after invariant lower-casing, and only smartobjectmapping is acted on;
        /// other types are passed over silently.
        /// </summary>
        public void ResolveSmartWizardData()
        {
            String xpath = "/SmartWizard/Runtime/RuntimeSteps/*";
            XPathNodeIterator runtimesteps = _xpathnavigator.Select(xpath);

            while (runtimesteps.MoveNext())
            {
                if (continueExecution)
                {
                    // Event, Type and Target can each be literal or a {token}, so one wizard XML
                    // can pick its event or target at run time from configuration values.
                    String runtimeEvent = runtimesteps.Current.GetAttribute("Event", "");
                    runtimeEvent = ResolveTokenizedControlName(runtimeEvent, true);
                    String eventPath = "/SmartWizard/Events/Event[@Name='" + runtimeEvent + "']";
                    XPathNavigator runtimeEventNode = _xpathnavigator.SelectSingleNode(eventPath);
                    if (runtimeEventNode == null)
                    {
                        throw new Exception(String.Format("Runtime Event {0} not found!", runtimeEvent));
                    }
                    String runtimeEventType = runtimeEventNode.GetAttribute("Type", "");
                    runtimeEventType = ResolveTokenizedControlName(runtimeEventType, true);
                    String runtimeEventTarget = runtimeEventNode.GetAttribute("Target", "");
                    runtimeEventTarget = ResolveTokenizedControlName(runtimeEventTarget, true);
                    String runtimeEventTypeCompare = runtimeEventType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    if (runtimeEventTypeCompare == "smartobjectmapping")
                    {
                        // The event's Target names the SmartObjectMapping to run.
                        SmartObjectHandler(runtimeEventTarget);
                    }
                }
            }
            // The shared dictionaries are released once every step has run.
            propertyValues = null;
            tempPropertyValues = null;
            savedValues = null;
        }

        /**
         * Returns control value of the controlName
         */
        public string getControlValue(string controlName, string propertyName)
        {
            // Takes a semicolon-separated list of names and joins the value of each with ';'. For
            // each name, a value saved by setControlValue wins. Otherwise the configuration
            // property of that name is read by reflection, and when propertyName is given, that
            // property's own sub-property is read instead. Names with neither source add nothing,
            // and when no name resolves the result is null rather than empty. Example: "A;B" with
            // saved A="x" and configuration B = string[] {"y;z"} gives "x" and then "x;y;z".
            object controlValue = null;
            string controlValueString = null;

            List<string> controls = controlName.Split(';').ToList<string>();
            foreach (var control in controls)
            {
                // Only a controlName that is exactly SerialNo returns SerialNumber, and it returns
                // straight away. A list that merely contains SerialNo is looked up like any other
                // name.
                if (controlName.Equals("SerialNo"))
                {
                    controlValueString = SerialNumber;
                    return controlValueString;
                }

                // Saved values are joined even when empty. Because the first branch tests
                // IsNullOrEmpty, an empty first value is replaced by the next value rather than
                // followed by ';'.
                if (savedValues.ContainsKey(control))
                {
                    if (String.IsNullOrEmpty(controlValueString))
                    {
                        controlValueString = savedValues[control];
                    }
                    else
                    {
                        controlValueString += ";" + savedValues[control];
                    }
                }
                else
                {
                    PropertyInfo pinfo = _K2Configuration.GetType().GetProperty(control);
                    if (pinfo != null)
                    {
                        if (String.IsNullOrEmpty(propertyName))
                        {
                            if (String.IsNullOrEmpty(controlValueString))
                            {
                                // A null property value becomes the empty string so that ToString
                                // and the array test below always have an object to work on.
                                controlValue = pinfo.GetValue(_K2Configuration, null) ?? String.Empty;
                                // String arrays are flattened through joinValues, so {"a;b","c"}
                                // turns into "a;b;c".
                                if (controlValue.GetType().BaseType == typeof(System.Array))
                                {
                                    controlValueString = joinValues(controlValue as string[]);
                                }
                                else
                                {
                                    controlValueString = controlValue.ToString();
                                }
                            }
                            else
                            {
                                controlValue = pinfo.GetValue(_K2Configuration, null) ?? String.Empty;
                                string value = controlValue.GetType().BaseType == typeof(System.Array) ? joinValues(controlValue as string[]) : controlValue.ToString();
                                // When appending configuration values, empty ones are skipped, so
                                // no extra ';' is added for them.
                                if (!String.IsNullOrEmpty(value))
                                {
                                    controlValueString += ";" + value;
                                }
                            }
                        }
                        else
                        {
                            // Sub-property path: a null parent object, or a parent type without a
                            // property of that name, adds nothing for this control.
                            object o = pinfo.GetValue(_K2Configuration, null);
                            pinfo = o == null ? null : o.GetType().GetProperty(propertyName);

                            if (pinfo != null)
                            {
                                if (String.IsNullOrEmpty(controlValueString))
                                {
                                    controlValueString = pinfo.GetValue(o, null).ToString();
                                }
                                else
                                {
                                    controlValueString += ";" + pinfo.GetValue(o, null).ToString();
                                }
                            }
                        }
                    }
                }
            }


            return controlValueString;
        }

        /// <summary>
        /// Splits every element on ';', drops the empty pieces and rejoins with single separators.
        /// Example: {"a;;b", "c;"} builds "a;b;c;" and returns "a;b;c" after the trailing ';' is
        /// trimmed. An empty array gives "".
        /// </summary>
        private string joinValues(string[] values)
        {
            StringBuilder sbvalues = new StringBuilder();
            foreach (string value in values)
            {
                foreach (string val in value.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    sbvalues.Append(val.ToString());
                    sbvalues.Append(";");
                }
            }
            return sbvalues.ToString().TrimEnd(';');
        }

        /**
        * Sets property value to a variable saved in dictionary
        */

        public void setControlValue(string controlName, string propertyName, string controlValue)
        {
            // A writable configuration property of that name gets the value directly, or, when
            // propertyName is given, the named writable sub-property of its current value does.
            // Every value is assigned as a string. If there is no writable property, the value
            // goes into savedValues, and a repeated name builds up a list: setting "x" and then
            // "y" stores "x;y".
            PropertyInfo pinfo = _K2Configuration.GetType().GetProperty(controlName);

            // getControlValue checks savedValues first, so a value saved for a read-only
            // configuration property hides that property from then on.
            if (pinfo != null && pinfo.CanWrite)
            {
                if (String.IsNullOrEmpty(propertyName))
                {
                    pinfo.SetValue(_K2Configuration, controlValue, null);
                }
                else
                {
                    object context = pinfo.GetValue(_K2Configuration, null);
                    pinfo = context.GetType().GetProperty(propertyName);
                    if (pinfo != null && pinfo.CanWrite)
                    {
                        pinfo.SetValue(context, controlValue, null);
                    }
                }
            }
            else
            {
                if (savedValues.ContainsKey(controlName))
                {
                    savedValues[controlName] = savedValues[controlName] + ";" + controlValue;
                }
                else
                {
                    savedValues.Add(controlName, controlValue);
                }
            }
        }

        /**
        * Sets K2 Workflowitem value given it's "namespace:propertyname"
        */

        public void setWorkflowItemValue(String itemPath, String itemValue)
        {
            // The first two characters choose the target, and everything from the fourth character
            // on is the field name; the third character is skipped without a check. Example:
            // "DF:Total" writes data field Total, and "XF:Doc" writes XML field Doc. WF sets the
            // folio whatever name follows. Any other prefix is ignored. A path shorter than three
            // characters throws from Substring.
            String ws = itemPath.Substring(0, 2);
            string itemName = itemPath.Substring(3, itemPath.Length - 3);

            switch (ws)
            {
                case "WF":
                    _ActInstDest.ActivityInstance.ProcessInstance.Folio = itemValue;
                    break;
                case "DF":
                    _ActInstDest.ActivityInstance.ProcessInstance.DataFields[itemName].Value = itemValue;
                    break;
                case "XF":
                    _ActInstDest.ActivityInstance.ProcessInstance.XmlFields[itemName].Value = itemValue;
                    break;
                default:
                    break;
            }
        }

        /**
        * Creates the SmartObject client connection
        */

        public SmartObjectClientServer CreateSOConnection()
        {
            // Returns a new connection, already opened with the design helper's connection string.
            // The caller owns it; SmartObjectHandler disposes it through a using block on
            // soconn.Connection.
            SmartObjectClientServer soconn = new SmartObjectClientServer();
            soconn.CreateConnection();
            soconn.Connection.Open(DesignHelper.GetSmartObjectServerConnectionString());
            return soconn;
        }

        public string ResolveTokenizedControlName(String possibleTokenString, Boolean getValue)
        {
            // Uses no item-reference substitution and isSmartObject false, so a token that
            // resolves to nothing yields "" instead of null.
            return ResolveTokenizedControlName(possibleTokenString, getValue, string.Empty, null, false);
        }

        /**
        * Resolves variables of format, {some_string} from K2WizardConfiguration and ignores any there variables of format [some_string]
        */
        public string ResolveTokenizedControlName(String possibleTokenString, Boolean getValue, string itemRefName, XElement refxml, bool isSmartObject)
        {
            // The input is broken into words: runs of letters, digits and underscores, and {name}
            // or {!name} tokens. Everything else, including spaces, brackets and punctuation, is
            // dropped, so "[Item]" comes out as "Item". Plain words are kept as they are. With
            // getValue true a token becomes its control value; with getValue false it becomes its
            // bare name. Example with getValue true, Flag="True" and Name="Ann": "{!Flag} x
            // {Name}" gives "False" + "x" + "Ann" = "FalsexAnn".
            StringBuilder controlValue = new StringBuilder();

            if (!String.IsNullOrEmpty(possibleTokenString))
            {
                /**
                * Empty array generated with (blank) return value is ignored so that only tokenized
                * control names which have atleast on character or underscore as it's control name are
                * considered 
                */
                string keys = @"([A-Za-z_0-9]+)|({[!]{0,1}[A-Za-z_0-9]+})";

                // The regular expression tries the word pattern first; a '{' is not a word
                // character, so braced tokens are matched by the second pattern.
                MatchCollection close = Regex.Matches(possibleTokenString, keys);
                foreach (Match word in close)
                {
                    // The lookbehind and lookahead keep only the text between the braces. Plain
                    // words do not match, so they skip this block and are appended unchanged after
                    // it.
                    string pattern = @"(?<={).*(?=})";

                    System.Text.RegularExpressions.Match m = Regex.Match(word.Value, pattern);
                    if (m.Success)
                    {
                        //check to see if bool value requested
                        //if so return the opposite value
                        if (m.Value.StartsWith("!"))
                        {
                            // A negated token is looked up without its '!'. A value that parses as
                            // a boolean is inverted ("True" becomes "False"). Any other value is
                            // kept with a leading '!'. With getValue false the text "!name" is
                            // kept as it is.
                            var boolval = getValue ? getControlValue((m.Value.Substring(1)), string.Empty) : m.Value;
                            if (getValue)
                            {
                                bool boolRet = false;
                                //if we are able to parse the val as a bool
                                //return inverse of existing val
                                if (Boolean.TryParse(boolval, out boolRet))
                                    controlValue.Append((!boolRet).ToString());
                                else
                                    controlValue.Append("!" + boolval);
                            }
                            else
                                controlValue.Append(boolval);
                        }
                        else
                        {
                            // getControlValue may return null; appending null to the StringBuilder
                            // adds nothing.
                            String possibleControlValue = getValue ? getControlValue(m.Value, string.Empty) : m.Value;

                            // When the resolved value equals the load item reference's name
                            // (ignoring case), it is replaced by the objectName stored in that
                            // reference's settings. That stored name is itself resolved again.
                            // This lets a mapping's SmartObject attribute follow whatever
                            // SmartObject type the item reference XML records.
                            if (!string.IsNullOrEmpty(itemRefName) &&
                               itemRefName.Equals(possibleControlValue, StringComparison.InvariantCultureIgnoreCase))
                            {

                                possibleControlValue = refxml.XPathSelectElement("itemReference[@name='" + itemRefName + "']/settings/method/objectName").Value;
                                possibleControlValue = ResolveTokenizedControlName(possibleControlValue, true);
                            }

                            controlValue.Append(possibleControlValue);
                        }

                        //if invalid value was resolved
                        if (isSmartObject && String.IsNullOrEmpty(controlValue.ToString()))
                        {
                            // With isSmartObject set, the method returns null as soon as the
                            // output built so far is still empty after a token. SmartObjectHandler
                            // takes null as "try the next comma-separated candidate".
                            return null;
                        }
                        // The token has been handled, so it must not also be appended as a plain
                        // word.
                        continue;
                    }
                    //Ignore the variables of format [some_string]  
                    controlValue.Append(word.Value);
                }
            }

            // Only a result that is exactly one space is returned untrimmed, so a control whose
            // value is " " keeps it; every other result is trimmed.
            if (string.Equals(controlValue.ToString(), " "))
            {
                return controlValue.ToString();
            }
            else
            {
                return controlValue.ToString().Trim();
            }
        }

        /// <summary>
        /// Finds the method type to record for an item reference. It uses the Type attribute of the
        /// named Reference's DefaultLoad, resolved as a token. Failing that, it takes the type of
        /// the first default method of type read, then the first method of type read, and finally
        /// the literal "read". Every fallback gives "read", because only read methods are matched.
        /// </summary>
        public string ResolveReferenceDefaultLoadType(string referenceName, SmartObject so)
        {
            String defaultLoadMethod = "";

            // The reference name is placed straight into the XPath predicate.
            string referencePath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']/DefaultLoad";
            XPathNavigator referenceXpn = _xpathnavigator.SelectSingleNode(referencePath);
            if (referenceXpn != null)
            {
                defaultLoadMethod = referenceXpn.GetAttribute("Type", "");
                defaultLoadMethod = ResolveTokenizedControlName(defaultLoadMethod, true);
            }

            if (string.IsNullOrEmpty(defaultLoadMethod))
            {
                foreach (DefaultMethod dm in so.Default.DefaultMethods)
                {
                    if (dm.Method.Type == MethodType.read)
                    {
                        defaultLoadMethod = dm.Method.Type.ToString();
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(defaultLoadMethod))
            {
                foreach (SmartMethodBase m in so.Methods)
                {
                    if (m.Type == MethodType.read)
                    {
                        defaultLoadMethod = m.Type.ToString();
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(defaultLoadMethod))
            {
                defaultLoadMethod = "read";
            }

            return defaultLoadMethod;
        }

        /// <summary>
        /// Same search order as ResolveReferenceDefaultLoadType, but it returns the method name:
        /// DefaultLoad's Name attribute, then the first default read method's name, then the first
        /// read method's name. There is no final default, so a SmartObject with no read method and
        /// no DefaultLoad Name gives "".
        /// </summary>
        public string ResolveReferenceDefaultLoad(string referenceName, SmartObject so)
        {
            String defaultLoadMethod = "";

            string referencePath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']/DefaultLoad";
            XPathNavigator referenceXpn = _xpathnavigator.SelectSingleNode(referencePath);
            if (referenceXpn != null)
            {
                defaultLoadMethod = referenceXpn.GetAttribute("Name", "");
                defaultLoadMethod = ResolveTokenizedControlName(defaultLoadMethod, true);
            }

            if (string.IsNullOrEmpty(defaultLoadMethod))
            {
                foreach (DefaultMethod dm in so.Default.DefaultMethods)
                {
                    if (dm.Method.Type == MethodType.read)
                    {
                        defaultLoadMethod = dm.Method.Name;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(defaultLoadMethod))
            {
                foreach (SmartMethodBase m in so.Methods)
                {
                    if (m.Type == MethodType.read)
                    {
                        defaultLoadMethod = m.Name;
                        break;
                    }
                }
            }

            return defaultLoadMethod;
        }

        /// <summary>
        /// The named Reference must exist in the wizard XML or an exception is thrown. Its
        /// SystemName attribute is first resolved with getValue false, turning "{Orders}" into
        /// "Orders". Then the control Orders_ItemRefSystemName is looked up. When that control has
        /// a value, it becomes the system name. Otherwise SystemName is resolved normally, giving
        /// the value of the control Orders.
        /// </summary>
        public string ResolveReferenceSystemName(string referenceName)
        {
            String referenceSystemName = "";

            string referencePath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']";
            XPathNavigator referenceXpn = _xpathnavigator.SelectSingleNode(referencePath);
            if (referenceXpn == null)
            {
                throw new Exception(String.Format("Reference Mapping {0} not found in Wizard XML!", referenceName));
            }

            referenceSystemName = referenceXpn.GetAttribute("SystemName", "");
            referenceSystemName = ResolveTokenizedControlName(referenceSystemName, false);
            // Create a ItemRefSystemName variable in frontend when this code is reached
            referenceSystemName = ResolveTokenizedControlName("{" + referenceSystemName + "_ItemRefSystemName}", true);
            // An empty result from the _ItemRefSystemName control falls back to resolving the
            // SystemName attribute as a token.
            if (String.IsNullOrEmpty(referenceSystemName))
            {
                referenceSystemName = referenceXpn.GetAttribute("SystemName", "");
                referenceSystemName = ResolveTokenizedControlName(referenceSystemName, true);
            }

            return referenceSystemName;
        }

        /// <summary>
        /// Runs one SmartObjectMapping. Its Method children are processed in document order, and
        /// each is gated by its Execute attribute. A Method whose Type resolves to
        /// PopulateReference only copies item-reference items. Any other Method opens a new
        /// connection and executes the SmartObject named by the mapping. Results saved by one
        /// Method reach later ones through propertyValues. With IgnoreErrors true,
        /// MissingMethodException and NullReferenceException are logged and the run moves to the
        /// next Method; any other error is logged and thrown again.
        /// </summary>
        public void SmartObjectHandler(String mappingName)
        {
            // Parsed once for the whole mapping and passed to every SmartObject name resolution.
            // It shows the item references as they were when this mapping started.
            XElement refxml = XElement.Parse(_itemrefxml);
            String itemRefName = string.Empty;

            String smartObjectMappingPath = "/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + mappingName + "']";
            String mappingPath = smartObjectMappingPath + "/Method";
            String propertyPath = mappingPath + "/Properties" + "/Property";

            // A new exclusion list for each mapping, so inputs excluded by one mapping do not
            // affect the next.
            refPropValuesToExclude = new List<string>();
            soxpn = _xpathnavigator.SelectSingleNode(smartObjectMappingPath);
            if (soxpn == null)
            {
                throw new Exception(String.Format("SmartObject Mapping {0} not found in Wizard XML!", mappingName));
            }

            // IgnoreErrors is read from the root element, not from the mapping, so it applies to
            // every mapping in the document.
            String ignoreErrors = _xpathnavigator.SelectSingleNode("/SmartWizard").GetAttribute("IgnoreErrors", "");
            ignoreErrors = ResolveTokenizedControlName(ignoreErrors, true);
            bool ignInvalidSO = false;
            if (!String.IsNullOrEmpty(ignoreErrors))
            {
                bool ignInvSO;
                if (bool.TryParse(ResolveTokenizedControlName(ignoreErrors, true), out ignInvSO))
                {
                    ignInvalidSO = ignInvSO;
                }
            }
            // When true, every name in the resolved ';' list of SmartObjects is executed;
            // otherwise only the first one is. Absent or non-boolean values mean false.
            String allowmultipleexecution = soxpn.GetAttribute("AllowMultipleExecution", "");
            bool allowMultipleExec = false;
            if (!String.IsNullOrEmpty(allowmultipleexecution))
            {
                bool allowME;
                if (bool.TryParse(ResolveTokenizedControlName(allowmultipleexecution, true), out allowME))
                {
                    allowMultipleExec = allowME;
                }
            }

            //Iterating throught the Method element in the Wizard XML
            //This provides detailed information about smoject methods
            XPathNodeIterator methods = _xpathnavigator.Select(mappingPath);

            // Uses a fresh XPath selection, so Method elements are visited in document order.
            while (methods.MoveNext())
            {
                XPathNavigator methodXpn = methods.Current;
                // Execute holds comma-separated conditions, and all of them must pass. "{A}=={B}"
                // and "{A}!={B}" compare the resolved sides ignoring case. Any other entry is
                // resolved and parsed as a boolean. Entries that resolve to empty or "!" are
                // skipped without changing the result so far. Example: with Mode="edit",
                // Execute="{Mode}==Edit" runs the Method, and "{Mode}!=Edit" does not.
                String possibleExecute = methodXpn.GetAttribute("Execute", "");

                //split and see if value is provided, which not empty or ! means conditional execution
                List<String> lstExecute = possibleExecute.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                // The result starts true only when Execute has no entries at all.
                var methodToBeExecuted = lstExecute.Count == 0 ? true : false;

                foreach (var execute in lstExecute)
                {
                    possibleExecute = ResolveTokenizedControlName(execute, true);

                    if (execute.Contains("==") || execute.Contains("!=")) //then this is a conditional execution
                    {
                        var flipResult = false;

                        // The left operand is the text up to and including the first '}', so the
                        // left side must be a braced token; without a '}' it is empty. The right
                        // operand is everything after the two-character operator, resolved the
                        // same way, so literal words on the right are kept and spaces are dropped.
                        var operand1 = ResolveTokenizedControlName(execute.Substring(0, execute.IndexOf('}') + 1), true);
                        var equals = 0;
                        if (execute.Contains("=="))
                          equals = execute.IndexOf("==") + 2;
                        else if (execute.Contains("!="))
                        {
                            equals = execute.IndexOf("!=") + 2;
                            flipResult = true;
                        }
                        var operand2 = ResolveTokenizedControlName(execute.Substring(equals), true);

                        methodToBeExecuted = string.Equals(operand1, operand2, StringComparison.OrdinalIgnoreCase);

                        if (flipResult)
                          methodToBeExecuted = !methodToBeExecuted;
                    }
                    else
                    {
                        //if the execute option is empty or as '!', then the method want to be executed.
                        if (string.IsNullOrEmpty(possibleExecute) || possibleExecute.Equals("!"))
                            continue;

                        //Bool.TryParse returns false if the value is empty or not parsable.
                        Boolean.TryParse(possibleExecute, out methodToBeExecuted);
                    }

                    // Conditions are combined with AND, so the first one that fails ends the
                    // check.
                    if (methodToBeExecuted == false)
                        break; //since we know this condition failed, no point in continuing the for loop
                }

                if (methodToBeExecuted)
                {
                    // Where does the SO load the values into
                    String ir_load_name = methodXpn.GetAttribute("LoadReference", "");
                    // LoadReference names the wizard Reference whose item-reference rows feed this
                    // Method's inputs.
                    ir_load_name = ResolveTokenizedControlName(ir_load_name, true);
                    // UseReference defaults to true when absent; a value that does not parse as a
                    // boolean turns it off.
                    String possibleUseReference = methodXpn.GetAttribute("UseReference", "");
                    bool useReference = true;
                    if (!String.IsNullOrEmpty(possibleUseReference))
                    {
                        bool useRef;
                        if (bool.TryParse(ResolveTokenizedControlName(possibleUseReference, true), out useRef))
                        {
                            useReference = useRef;
                        }
                        else
                        {
                            useReference = false;
                        }
                    }

                    String ir_load_systemName = string.Empty;
                    // Load properties in the Reference's DefaultLoad marked Exclude="true" (in any
                    // letter case) are added to the exclusion list, so rows from that item
                    // reference never fill them.
                    if (useReference && !String.IsNullOrEmpty(ir_load_name))
                    {
                        String load_path = "/SmartWizard/References/Reference[@Name='" + ir_load_name + "']";
                        XPathNavigator ir_load_referenceNode = _xpathnavigator.SelectSingleNode(load_path);
                        XPathNodeIterator load_propertyPathIterator = ir_load_referenceNode.Select("DefaultLoad/Properties/Property");
                        if (load_propertyPathIterator != null)
                        {
                            while (load_propertyPathIterator.MoveNext())
                            {
                                var curload_property = load_propertyPathIterator.Current;

                                if (!String.IsNullOrEmpty(curload_property.GetAttribute("Exclude", "")) &&
                                     curload_property.GetAttribute("Exclude", "").ToLower().Equals("true") &&
                                     !refPropValuesToExclude.Contains(curload_property.GetAttribute("Name", "").ToLowerInvariant()))
                                {
                                    refPropValuesToExclude.Add(curload_property.GetAttribute("Name", "").ToLowerInvariant());
                                }
                            }
                        }

                        // itemRefName is declared outside the Method loop, so once it is set it
                        // stays set for later Methods of this mapping.
                        ir_load_systemName = ResolveReferenceSystemName(ir_load_name);
                        itemRefName = ir_load_systemName;
                    }

                    // Get the name of the SO
                    String soName = methodXpn.GetAttribute("Type", "");
                    // The Method's Type attribute either selects PopulateReference or is passed to
                    // ExecuteSmartObject, which treats List, DescribeInput and DescribeReturn
                    // specially.
                    soName = ResolveTokenizedControlName(soName, true);
                    // Where does the SO save the values into
                    String ir_save_name = methodXpn.GetAttribute("SaveReference", "");
                    ir_save_name = ResolveTokenizedControlName(ir_save_name, true);

                    // Check whether this is a data only method
                    if (soName.ToLowerInvariant().Equals("populatereference"))
                    {
                        // DO not need to open the connection
                        PopulateReference(ir_load_systemName, ir_save_name, methodXpn);
                        // ir_load_systemName is empty when UseReference is false or LoadReference
                        // is absent, and that sends PopulateReference into its static-item branch.
                        continue;
                    }

                    // SmartObject connection
                    String smartObjectName = soxpn.GetAttribute("SmartObject", "");
                    // The first SmartObject (comma separated) that resolves to a value is used.
                    String possibleSmartObject = string.Empty;
                    // Each candidate is resolved with isSmartObject set. A candidate equal to the
                    // load item reference's name is replaced by the SmartObject name stored in
                    // that reference. If no candidate resolves, smartObjectName ends up empty or
                    // null and the ContinueExecution branch below is used.
                    foreach (string possible in smartObjectName.Split(new Char[] { ',' }).ToList<string>())
                    {
                        possibleSmartObject = ResolveTokenizedControlName(possible, true, itemRefName, refxml, true);
                        if (!string.IsNullOrEmpty(possibleSmartObject))
                            break;
                    }
                    smartObjectName = possibleSmartObject;
                    // The connection is opened before the try block. The using block disposes it
                    // on every path, including the continue statements in the catch blocks.
                    SmartObjectClientServer soconn = CreateSOConnection();
                    var load = false;
                    // If any Property has a non-empty Load attribute, the Method is run once for
                    // each stored result set instead of once.
                    XPathNodeIterator properties = methodXpn.Select("Properties/Property");

                    Dictionary<String, String> dctSelReturnProperties = new Dictionary<string, string>();
                    while (properties.MoveNext())
                    {

                        if (!String.IsNullOrEmpty(properties.Current.GetAttribute("Load", "")))
                        {
                            //Load properties values from previously executed SO. If load is set, then so execute before this stage so that configuration values can be loaded
                            //before mapping
                            load = true;
                            break;
                        }

                    }

                    // All error handling below is scoped to this one Method, so one failing Method
                    // ends only itself when errors are ignored.
                    using (soconn.Connection)
                    {
                        try
                        {
                            //Execute the SO method
                            if (!String.IsNullOrEmpty(smartObjectName))
                            {
                                // ApplyRegularExpression is resolved with getValue false. Every
                                // match of the resulting pattern is removed from the SmartObject
                                // name list before it is split on ';'.
                                string sobreg = methodXpn.GetAttribute("ApplyRegularExpression", "");
                                sobreg = this.ResolveTokenizedControlName(sobreg, false);
                                if (!String.IsNullOrEmpty(sobreg))
                                {
                                    smartObjectName = Regex.Replace(smartObjectName, sobreg, "");
                                }
                                // Set on the shared field, so the result sets of every row
                                // returned by this Method are keyed from this name.
                                saveMappingName = methodXpn.GetAttribute("SaveMappingName", "");
                                sobreg = this.ResolveTokenizedControlName(sobreg, false);

                                // When LoadMappingName is set, only stored result sets whose key
                                // starts with it feed this Method. When it is empty, every stored
                                // set does.
                                String loadMappingName = methodXpn.GetAttribute("LoadMappingName", "");
                                sobreg = this.ResolveTokenizedControlName(sobreg, false);

                                SmartObject so = null;

                                string sobjectname = methodXpn.GetAttribute("Name", "");
                                sobjectname = ResolveTokenizedControlName(sobjectname, true);
                                foreach (string smartObject in smartObjectName.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                {

                                    // With no stored result sets, or no Load properties, the
                                    // SmartObject runs once with an empty stored-values
                                    // dictionary. Otherwise it runs once per matching stored set.
                                    // Each run gets a new SmartObject instance from the server.
                                    if ((propertyValues.Count == 0) || (!load))
                                    {
                                        so = soconn.GetSmartObject(smartObject);
                                        // The Method's Name must resolve to a method of the
                                        // SmartObject. Otherwise a MissingMethodException built
                                        // from the resource text is thrown, which the catch below
                                        // can ignore.
                                        if (so.AllMethods.Contains(SmartWizardUtils.resolveSOMethod(sobjectname, so)))
                                            so.MethodToExecute = sobjectname;
                                        else
                                            throw new MissingMethodException(String.Format(Resource.MissingMethodException, sobjectname));

                                        ExecuteSmartObject(soconn, methodXpn, so, sobjectname, smartObject, soName, ir_save_name, ir_load_name, ir_load_systemName, useReference, itemRefName, refxml, new Dictionary<string, SmartProperty>());
                                    }

                                    else
                                    {
                                        foreach (string propertyCriteria in propertyValues.Keys)
                                        {
                                            if (string.IsNullOrEmpty(loadMappingName) || propertyCriteria.StartsWith(loadMappingName))

                                            {
                                                so = soconn.GetSmartObject(smartObject);
                                                if (so.AllMethods.Contains(SmartWizardUtils.resolveSOMethod(sobjectname, so)))
                                                    so.MethodToExecute = sobjectname;
                                                else
                                                    throw new MissingMethodException(String.Format(Resource.MissingMethodException, sobjectname));

                                                ExecuteSmartObject(soconn, methodXpn, so, sobjectname, smartObject, soName, ir_save_name, ir_load_name, ir_load_systemName, useReference, itemRefName, refxml, propertyValues[propertyCriteria]);
                                            }
                                        }
                                    }
                                    // Without AllowMultipleExecution, only the first SmartObject
                                    // in the list is run.
                                    if (!allowMultipleExec)
                                        break; //leave the for loop as we dont want to continue executing anymore
                                }
                                // The sets gathered so far become the inputs for later Methods.
                                // Since tempPropertyValues is not cleared, they include sets from
                                // every earlier Method as well.
                                propertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>(tempPropertyValues);
                            }
                            else
                            {
                                // When no SmartObject name resolved, nothing is executed. The
                                // mapping's ContinueExecution attribute then decides whether later
                                // runtime steps run; a value that is not a boolean means true.
                                string contexec = soxpn.GetAttribute("ContinueExecution", "");
                                if (!string.IsNullOrEmpty(contexec))
                                {
                                    bool valid;
                                    if (!bool.TryParse(ResolveTokenizedControlName(contexec, true), out valid))
                                    {
                                        continueExecution = true;
                                    }
                                    else
                                    {
                                        continueExecution = valid;
                                    }
                                }
                            }
                        }
                        catch (SmartObjectException e)
                        {
                            // Each broker data entry adds one block of service, service guid,
                            // severity, message and inner message lines. The text is logged under
                            // the activity name and then thrown as a plain Exception.
                            StringBuilder sberrors = new StringBuilder();
                            foreach (SmartObjectExceptionData data in e.BrokerData)
                            {
                                string errmsg = data.Message;
                                string service = data.ServiceName;
                                string serviceguid = data.ServiceGuid;
                                string severity = data.Severity.ToString();
                                string inerror = data.InnerExceptionMessage;
                                sberrors.AppendLine("Service: " + service);
                                sberrors.AppendLine("Service Guid: " + serviceguid);
                                sberrors.AppendLine("Severity: " + severity);
                                sberrors.AppendLine("Error Message: " + errmsg);
                                sberrors.AppendLine("InnerException Message: " + inerror);
                            }

                            var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                            if (processInstance != null)
                            {
                                processInstance.Logger.LogErrorMessage(_ActInstDest.Activity.Name, sberrors.ToString());
                            }
                            throw new Exception(sberrors.ToString());
                        }
                        catch (MissingMethodException e)
                        {
                            var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                            if (processInstance != null)
                            {
                                processInstance.Logger.LogErrorMessage(_ActInstDest.Activity.Name, e.Message);
                            }
                            // continue leaves the using block, so the connection is disposed, and
                            // then moves on to the next Method element.
                            if (ignInvalidSO)
                                continue;

                            throw e;
                        }
                        catch (NullReferenceException e)
                        {
                            var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                            if (processInstance != null)
                            {
                                processInstance.Logger.LogErrorMessage(_ActInstDest.Activity.Name, e.Message);
                            }
                            if (ignInvalidSO)
                                continue;

                            throw e;
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged and thrown again, even when IgnoreErrors
                            // is true.
                            var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                            if (processInstance != null)
                            {
                                processInstance.Logger.LogErrorMessage(_ActInstDest.Activity.Name, e.Message);
                            }
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one SmartObject method for the current Method element. mName is the method name,
        /// soName the SmartObject name and mTYpe the Method's Type attribute. Inputs are filled in
        /// stages, and later stages overwrite earlier ones: the Properties-level InputControl
        /// prefix or stored values, then per-Property Load, then per-Property InputControl, then
        /// item-reference rows for inputs not yet excluded. The method then runs once per load item
        /// (or once when there is none), and each returned row is written to controls, workflow
        /// items, stored result sets and the save item reference.
        /// </summary>
        private void ExecuteSmartObject(SmartObjectClientServer soconn, XPathNavigator mxpn, SmartObject so, String mName, String soName, String mTYpe, String mSaveRefName, String mLoadRefName, String ir_load_systemName, bool useReference, String itemRefName, XElement refxml, Dictionary<string, SmartProperty> propertyValuesToLoad)
        {
            //used when we're executing the smartobject(0 to get a column, then smo(1 with fakeinput = smo(0.Column
            List<string> mappedProperties = new List<string>();
            //used to store properties from a single row that have been set.  If the property already exists then just move on.
            List<string> executedProperties = new List<string>();

            // Every Property's non-empty Save attribute overwrites this flag, and a value that is
            // not a boolean sets it to false. The last such Property therefore decides whether
            // returned rows are stored as result sets.
            bool isSetLoad = false;  //check to see if the item needs to be stored as a SmartProperty

            // Smart Property handling
            XPathNavigator all_properties = mxpn.SelectSingleNode("Properties");
            // InputControl and ReturnControl on the Properties element are name prefixes, resolved
            // with getValue false. Example: InputControl="{Cust}" becomes "Cust", and input
            // property ID is then read from the control Cust_ID. Return property ID looks up its
            // workflow target in the control Cust_ID_RETURN.
            String all_property_InputControl = all_properties != null ? all_properties.GetAttribute("InputControl", "") : String.Empty;
            all_property_InputControl = ResolveTokenizedControlName(all_property_InputControl, false);

            String all_property_InputProperty = all_properties != null ? all_properties.GetAttribute("InputProperty", "") : String.Empty;

            String all_property_ReturnControl = all_properties != null ? all_properties.GetAttribute("ReturnControl", "") : String.Empty;
            all_property_ReturnControl = ResolveTokenizedControlName(all_property_ReturnControl, false);
            String all_property_ReturnProperty = all_properties != null ? all_properties.GetAttribute("ReturnProperty", "") : String.Empty;
            if (!String.IsNullOrEmpty(all_property_ReturnControl))
            {
                var retval = getControlValue(all_property_ReturnControl, all_property_ReturnProperty);
            }

            // AutoMap defaults to true and controls whether stored values may fill inputs in the
            // prefix stage.
            String all_property_AutoMapping = all_properties != null ? all_properties.GetAttribute("AutoMap", "") : String.Empty;
            all_property_AutoMapping = ResolveTokenizedControlName(all_property_AutoMapping, true);
            bool automapped = true;
            if (!String.IsNullOrEmpty(all_property_AutoMapping))
            {
                bool automap;
                if (bool.TryParse(ResolveTokenizedControlName(all_property_AutoMapping, true), out automap))
                {
                    automapped = automap;
                }
            }

            // Records each input value taken from a control or a stored result. Values recorded
            // here are written into the save item reference in place of the returned values.
            Dictionary<String, String> dctInputProperties = new Dictionary<string, string>();

            // Get the SmartMethodBase before SmartObject Method execution. This method is used to validate the SmartProperty.
            SmartMethodBase smartMethod = SmartWizardUtils.resolveSOMethod(mName, so);

            // The prefix stage covers every input property of the method, not only those listed as
            // Property elements.
            if (!String.IsNullOrEmpty(all_property_InputControl))
            {
                foreach (SmartProperty smartProperty in smartMethod.InputProperties)
                {
                    bool isSetPropVal = false;
                    // Resolves "control.property" means the value is gonna come from a control and reference a property"
                    string possibleInputControl = all_property_InputControl + "_" + smartProperty.Name;
                    // getControlValue returns null when no control of that name exists, which lets
                    // the stored-value fallback apply. An empty string from an existing control
                    // still counts as set.
                    string possibleInputPropertyValue = !String.IsNullOrEmpty(possibleInputControl) ? getControlValue(possibleInputControl, all_property_InputProperty) : null;
                    String insp_value = string.Empty;
                    if (possibleInputPropertyValue != null)
                    {
                        smartMethod.InputProperties[smartProperty.Name].Value = possibleInputPropertyValue;
                        isSetPropVal = true;
                        insp_value = possibleInputPropertyValue;
                    }
                    else if ((propertyValuesToLoad.Keys.Contains(smartProperty.Name) &&
                        propertyValuesToLoad[smartProperty.Name].Value != null &&
                        smartMethod.InputProperties[smartProperty.Name].Value == null &&
                        propertyValuesToLoad[smartProperty.Name].Type == smartProperty.Type)
                        && (automapped))
                    {
                        // A stored value is used only when automapping is on, the input is still
                        // null, and the stored property has the same SmartProperty type.
                        isSetPropVal = true;
                        insp_value = propertyValuesToLoad[smartProperty.Name].Value;
                        smartMethod.InputProperties[smartProperty.Name].Value = insp_value;
                    }
                    // Keys here are input property names, which are unique within a method, so
                    // each name is added once.
                    if (isSetPropVal)
                    {
                        dctInputProperties.Add(smartProperty.Name, insp_value);
                    }
                    //this is for a initial load, then we're trying to get all records
                    if (!String.IsNullOrEmpty(smartMethod.InputProperties[smartProperty.Name].Value) &&
                       !refPropValuesToExclude.Contains(smartProperty.Name.ToLowerInvariant()))
                    {
                        // Any input that now has a value is protected from being overwritten by
                        // item-reference rows.
                        refPropValuesToExclude.Add(smartProperty.Name.ToLowerInvariant());
                    }
                }
            }

            // Each Property element maps one wizard property name to an input, a return value, or
            // both.
            XPathNodeIterator propertyPathIterator = mxpn.Select("Properties/Property");

            Dictionary<String, String> dctSelReturnProperties = new Dictionary<string, string>();
            while (propertyPathIterator.MoveNext())
            {
                var currentProperty = propertyPathIterator.Current;

                // Name, Save, Load and MappingProperty may all be tokens and are resolved against
                // the controls before use.
                String possiblePropertyName = currentProperty.GetAttribute("Name", "");
                possiblePropertyName = ResolveTokenizedControlName(possiblePropertyName, true);

                String possiblePropertySave = currentProperty.GetAttribute("Save", "");
                possiblePropertySave = ResolveTokenizedControlName(possiblePropertySave, true);

                String possiblePropertyLoad = currentProperty.GetAttribute("Load", "");
                possiblePropertyLoad = ResolveTokenizedControlName(possiblePropertyLoad, true);

                bool IsLoadRequired = false;
                String possiblePropertyMapping = currentProperty.GetAttribute("MappingProperty", "");
                possiblePropertyMapping = ResolveTokenizedControlName(possiblePropertyMapping, true);

                //This is to check whether the SmartObject method returns something that has to be added to the item reference
                if (!String.IsNullOrEmpty(possiblePropertySave))
                {
                    // TryParse writes false into isSetLoad when the text is not a boolean.
                    Boolean.TryParse(possiblePropertySave, out isSetLoad);
                }
                //This is to check whether the SmartObject method requries something that has to be loaded from the item reference
                if (!String.IsNullOrEmpty(possiblePropertyLoad))
                {
                    // Load asks for the value to come from the stored result set passed in.
                    Boolean.TryParse(possiblePropertyLoad, out IsLoadRequired);
                }
                //Add the property to the mapped properties
                if (isSetLoad)
                {
                    mappedProperties.Add(possiblePropertyName);
                }
                if (IsLoadRequired)
                {
                    // A Load property that the method does not accept only produces a warning.
                    if (smartMethod.InputProperties.Contains(possiblePropertyName))
                    {
                        // Load fills the input only while it is still empty. When MappingProperty
                        // is given, the value comes from the stored property of that name when it
                        // is stored, and otherwise from the same name.
                        if (((propertyValuesToLoad.Keys.Contains(possiblePropertyName)) || (propertyValuesToLoad.Keys.Contains(possiblePropertyMapping))) &&
                            (String.IsNullOrEmpty(smartMethod.InputProperties[possiblePropertyName].Value)))
                        {
                            // Example: Name="CustomerID" with MappingProperty="ID" copies the
                            // stored ID value into CustomerID, provided CustomerID is still empty.
                            if (!string.IsNullOrEmpty(possiblePropertyMapping) && propertyValuesToLoad.Keys.Contains(possiblePropertyMapping))
                            {
                                smartMethod.InputProperties[possiblePropertyName].Value = propertyValuesToLoad[possiblePropertyMapping].Value;
                            }
                            else
                            {
                                smartMethod.InputProperties[possiblePropertyName].Value = propertyValuesToLoad[possiblePropertyName].Value;
                            }

                            if (!String.IsNullOrEmpty(smartMethod.InputProperties[possiblePropertyName].Value)
                                && !refPropValuesToExclude.Contains(possiblePropertyName.ToLowerInvariant()))
                            {
                                refPropValuesToExclude.Add(possiblePropertyName.ToLowerInvariant());
                            }
                        }
                    }
                    else
                    {
                        // The warning uses the same resource text as an unmapped property.
                        var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                        if (processInstance != null)
                        {
                            processInstance.Logger.LogWarningMessage(_ActInstDest.Activity.Name, string.Format(Resource.PropertyNotFoundError, soName, possiblePropertyName, mName));
                        }
                    }
                }

                bool submethodmapped = false;
                // The Property's own InputControl sets the input. A comma list is joined with ';'
                // and read as one getControlValue list. A '+' list has each part resolved and the
                // values concatenated. Examples: "{A},{B}" with A="1" and B="2" reads "A;B" and
                // gives "1;2"; "{First}+{Last}" with First="Ann" and Last="Lee" gives "AnnLee".
                if (smartMethod != null && smartMethod.InputProperties.Contains(possiblePropertyName))
                {
                    //We already know that there is a property with the same name as the Wizard XML property 
                    submethodmapped = true;
                    string attachedInputProperty = string.Empty;
                    List<String> lstAttachedInputControls;
                    // Any '+' in the attribute switches to concatenation; commas are then not
                    // treated as separators.
                    bool custformat = currentProperty.GetAttribute("InputControl", "").Contains("+");
                    if (custformat)
                        lstAttachedInputControls = currentProperty != null ? currentProperty.GetAttribute("InputControl", "").Split(new Char[] { '+' }).ToList() : new List<string>();
                    else
                        lstAttachedInputControls = currentProperty != null ? currentProperty.GetAttribute("InputControl", "").Split(new Char[] { ',' }).ToList() : new List<string>();
                    string finalvalue = string.Empty;
                    // Only lists with at least two entries take this path. A single entry is
                    // handled below, and an empty attribute gives one empty entry, which sets
                    // nothing.
                    if (lstAttachedInputControls.Count > 1)
                    {
                        foreach (String attachedInputControl in lstAttachedInputControls)
                        {
                            //beware, attachedInputControl comes in {}'s and so does the control name for the field
                            string possibleAttachedInputControl = ResolveTokenizedControlName(attachedInputControl, false);
                            //first iteration and only happens once
                            if (string.IsNullOrEmpty(attachedInputProperty))
                            {
                                if (custformat)
                                {
                                    // In '+' form, an empty first value ends the loop and leaves
                                    // attachedInputProperty empty, so nothing is assigned to the
                                    // input.
                                    finalvalue = ResolveTokenizedControlName(attachedInputControl, true);
                                    if (string.IsNullOrEmpty(finalvalue))
                                        break;
                                    attachedInputProperty = (possibleAttachedInputControl);
                                }
                                else
                                    //setting value of attached control to the value of the parent, (first) control
                                    attachedInputProperty = (possibleAttachedInputControl);
                            }
                            else
                            {
                                //subsequent iterations, all the same as the single control type xml except done over and over. attachedInputProperty holds the string representation for the parent control
                                if (custformat)
                                {
                                    attachedInputProperty += ";" + possibleAttachedInputControl;
                                    finalvalue += ResolveTokenizedControlName(attachedInputControl, true);
                                }
                                else
                                    attachedInputProperty += ";" + possibleAttachedInputControl; //setting value of property that is attached to original control
                            }


                        }
                    }
                    else if (lstAttachedInputControls.Count == 1)
                    {
                        // A single control name is kept without braces, so getControlValue below
                        // can read it.
                        attachedInputProperty = ResolveTokenizedControlName(lstAttachedInputControls[0], false);
                    }

                    //single control
                    if (!custformat)
                    {
                        // InputProperty names a sub-property of the control, as described for
                        // getControlValue.
                        string inputProperty = currentProperty != null ? currentProperty.GetAttribute("InputProperty", "") : String.Empty;

                        finalvalue = !String.IsNullOrEmpty(attachedInputProperty) ? getControlValue(attachedInputProperty, inputProperty) : String.Empty;
                    }//multi control
                    // This overwrites any value set by the prefix or Load stages. A null from
                    // getControlValue (no such control) leaves the earlier value in place.
                    if (!String.IsNullOrEmpty(attachedInputProperty) &&
                        smartMethod.InputProperties.Contains(possiblePropertyName) && finalvalue != null)
                    {
                        smartMethod.InputProperties[possiblePropertyName].Value = finalvalue; //setting the sm object input property here
                    }
                }

                // A return property with a ReturnControl is remembered so that each returned row
                // can be written to that control.
                if (smartMethod != null && smartMethod.ReturnProperties.Contains(possiblePropertyName))
                {
                    submethodmapped = true;
                    string returnControl = currentProperty != null ? ResolveTokenizedControlName(currentProperty.GetAttribute("ReturnControl", ""), false) : String.Empty;
                    String returnProperty = currentProperty != null ? currentProperty.GetAttribute("ReturnProperty", "") : String.Empty;

                    if (!String.IsNullOrEmpty(returnControl))
                    {
                        // The key is the wizard property name, so a Property element repeated for
                        // the same return property would throw on Add.
                        dctSelReturnProperties.Add(possiblePropertyName, returnControl);
                    }
                }
                // A Property that matches neither an input nor a return property of the method is
                // logged as a warning and otherwise ignored.
                if (!submethodmapped)
                {
                    var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                    if (processInstance != null)
                    {
                        processInstance.Logger.LogWarningMessage(_ActInstDest.Activity.Name, string.Format(Resource.PropertyNotFoundError, soName, possiblePropertyName, mName));
                    }
                }
                else if (smartMethod != null && smartMethod.InputProperties.Contains(possiblePropertyName) && !string.IsNullOrEmpty(smartMethod.InputProperties[possiblePropertyName].Value)
                       && !refPropValuesToExclude.Contains(possiblePropertyName.ToLowerInvariant()))
                {
                    // Inputs filled by this Property are also protected from item-reference rows.
                    refPropValuesToExclude.Add(possiblePropertyName.ToLowerInvariant());
                }
            }
            // One manager over the current _itemrefxml serves both the load rows and the save
            // reference. Its XML is written back only at the end of this method.
            SOItemReferenceManager ir_load_mgr = new SOItemReferenceManager(_itemrefxml);
            var ir_save_systemName = string.Empty;
            string referenceName = string.Empty;

            SOSettings ir_save_settings = null;
            // The save reference must already exist in the item references, or an exception is
            // thrown. Its settings are rewritten with this SmartObject's name, the existing object
            // types, and the DefaultLoad method name and type.
            if (!String.IsNullOrEmpty(mSaveRefName))
            {
                // Resolve the itemreference name
                ir_save_systemName = ResolveReferenceSystemName(mSaveRefName);
                referenceName = ir_save_systemName;
                if (!String.IsNullOrEmpty(ir_save_systemName))
                {
                    var _ir_save_reference = ir_load_mgr.GetSmartObjectItemReference(ir_save_systemName);
                    // Get the default property list element for the item reference.
                    if (_ir_save_reference != null)
                    {
                        // The existing object types of the reference are kept unchanged.
                        XElement ir_save_propList = ir_load_mgr.GetSettings(ir_save_systemName).Method.ObjectTypes;
                        // Get the default load default method to call
                        String ir_save_defaultMethod = ResolveReferenceDefaultLoad(mSaveRefName, so);
                        // Get the default load default method type to call
                        String ir_save_methodType = ResolveReferenceDefaultLoadType(mSaveRefName, so);

                        ir_save_settings = new SOSettings
                        {
                            Method = new SOMethod
                            {
                                ObjectName = soName,
                                ObjectTypes = ir_save_propList,
                                MethodName = ir_save_defaultMethod,
                                MethodType = ir_save_methodType
                            }
                        };
                        ir_load_mgr.UpdateSettings(ir_save_systemName, ir_save_settings);
                    }
                    else
                    {
                        throw new Exception(String.Format(Resource.ItemReferenceNotFoundException, ir_save_systemName));
                    }
                }
            }

            // Load the item references associated with the ir_load_name
            int ir_load_item_count = 1;
            // Stays 1 when there is no load reference, so the method runs once without item rows.
            List<SOItem> ir_load_mgr_items = null;
            if (!String.IsNullOrEmpty(mLoadRefName) && !string.IsNullOrEmpty(ir_load_systemName))
            {
                ir_load_mgr_items = ir_load_mgr.GetItems(ir_load_systemName);
                ir_load_item_count = ir_load_mgr_items.Count;
            }

            //Used to hold all the items that have not been set
            var unsetProperties = new List<string>();

            // A load reference with no items means nothing is executed, and a warning naming the
            // reference is logged.
            if (ir_load_item_count <= 0 && useReference)
            {
                var processInstance = _ActInstDest.ActivityInstance.ProcessInstance;
                if (processInstance != null)
                {
                    processInstance.Logger.LogWarningMessage(_ActInstDest.Activity.Name, string.Format(Resource.NothingToExecuteWarning, itemRefName));
                    if (itemRefName == "16091977")
                    {
                        processInstance.Logger.LogWarningMessage(_ActInstDest.Activity.Name, @"

Joke for the day:  So an SQL statement walks into a bar. It sees two tables sitting over there in the corner. It walks over to them and asks, 'May I join you?'

");
                    }
                }
            }
            else
            {
                // One pass per load item; each pass may execute the method and write results.
                for (int item_index = 0; item_index < ir_load_item_count; item_index++)
                {
                    // When we have something to load in from item references
                    bool isValidToExecute = true; //Used to determine if all the required values are loaded from the IR
                    // Each row property that matches a method input and is not excluded overwrites
                    // that input. When the reference holds more than one item, a row that leaves a
                    // required input empty skips that pass without executing.
                    if (!String.IsNullOrEmpty(mLoadRefName) && !String.IsNullOrEmpty(ir_load_systemName) && ir_load_mgr_items != null && ir_load_mgr_items.Count > 0)
                    {
                        // Check for not nulls in IR loader item
                        foreach (var ir_prop in ir_load_mgr_items[item_index].Properties)
                        {
                            if (!String.IsNullOrEmpty(ir_prop.Name) &&
                               smartMethod.InputProperties.Contains(ir_prop.Name) &&
                                !refPropValuesToExclude.Contains(ir_prop.Name.ToLowerInvariant()))
                            {
                                if (smartMethod.RequiredProperties.Contains(ir_prop.Name) &&
                                   String.IsNullOrEmpty(ir_prop.Value) &&
                                   ir_load_item_count > 1)
                                {
                                    // No point in executing the smart object method if required parameters are missing
                                    isValidToExecute = false;
                                    break;
                                }
                                // A single-item reference copies empty values too, and then
                                // ValidateSmORequiredProps decides whether the method runs.
                                smartMethod.InputProperties[ir_prop.Name].Value = ir_prop.Value;
                            }
                        }
                    }
                    // Loop through property_values and look for value = null then o=""
                    foreach (SmartProperty current_property in smartMethod.InputProperties)
                    {
                        // An input is recorded as unset the first time it is empty. On later
                        // passes, any value it has gained is cleared back to null before
                        // execution.
                        if (String.IsNullOrEmpty(smartMethod.InputProperties[current_property.Name].Value) && !unsetProperties.Contains(current_property.Name))
                            unsetProperties.Add(current_property.Name);
                        else if (unsetProperties.Contains(current_property.Name) &&
                          !String.IsNullOrEmpty(smartMethod.InputProperties[current_property.Name].Value))
                            smartMethod.InputProperties[current_property.Name].Value = null;
                    }

                    {
                        if (isValidToExecute)
                        {
                            SmartObjectList soList = new SmartObjectList();

                            // For List methods, the Filter attribute gives a control prefix. The
                            // control prefix_Filter holds filter text that
                            // FilterObjects.GetLogicalFilter turns into a filter on the method.
                            // Without a filter, the list runs unfiltered.
                            if (String.Compare(mTYpe, "List", true) == 0)
                            {
                                String filterName = ResolveTokenizedControlName(mxpn.GetAttribute("Filter", ""), false);
                                if (!String.IsNullOrEmpty(filterName))
                                {
                                    string possibleLoadFilterName = filterName + "_Filter";
                                    var filter = getControlValue(possibleLoadFilterName, "");
                                    if (!String.IsNullOrEmpty(filter))
                                    {
                                        so.ListMethods[so.MethodToExecute].Filter = FilterObjects.GetLogicalFilter(filter);
                                    }
                                }

                                soList = soconn.ExecuteList(so);
                            }
                            else if (String.Compare(mTYpe, "DescribeInput", true) != 0 &&
                                     String.Compare(mTYpe, "DescribeReturn", true) != 0 &&
                                     ValidateSmORequiredProps(smartMethod))

                            {
                                // Read, Create, Update and Delete all return only 1 item
                                SmartObject ret_so = soconn.ExecuteScalar(so);
                                // The scalar call is reached only when the type is neither
                                // DescribeInput nor DescribeReturn and every required input has a
                                // value. Otherwise soList stays empty and this pass writes
                                // nothing.
                                soList.SmartObjectsList.Add(ret_so);
                            }

                            // The save reference's items are cleared only when the required inputs
                            // are present, before this pass's result rows are added.
                            if (!String.IsNullOrEmpty(mSaveRefName) && !String.IsNullOrEmpty(ir_save_systemName) && ValidateSmORequiredProps(smartMethod))
                                ir_load_mgr.ClearItems(ir_save_systemName);

                            // For a single returned row, the required properties of the
                            // SmartObject's transaction default methods are checked on it. If any
                            // is null and the mapping has ContinueExecution, that attribute
                            // decides continueExecution; a value that is not a boolean means true.
                            if (soList.SmartObjectsList.Count == 1)
                            {
                                var so_values = soList.SmartObjectsList[0];

                                List<String> soMethodRequiredProperties = new List<string>();
                                foreach (DefaultMethod defaultMethod in so_values.Default.DefaultMethods)
                                {
                                    if (defaultMethod.Type == DefaultsMethodType.TransactionSmartMethod)
                                    {
                                        foreach (SmartProperty reqProp in defaultMethod.Method.RequiredProperties)
                                        {
                                            soMethodRequiredProperties.Add(reqProp.Name);
                                        }
                                    }
                                }

                                bool reqPropsProvided = true;
                                foreach (string MethodRequiredProperty in soMethodRequiredProperties)
                                {
                                    if (so_values.Properties[MethodRequiredProperty].Value == null)
                                    {
                                        reqPropsProvided = false;
                                        break;
                                    }
                                }
                                if (!reqPropsProvided)
                                {
                                    //we want to continue execution, stop this smartobject and move on to the next
                                    String execcont = soxpn.GetAttribute("ContinueExecution", "");
                                    if (!String.IsNullOrEmpty(execcont))
                                    {

                                        if (!bool.TryParse(ResolveTokenizedControlName(execcont, true), out continueExecution))
                                        {
                                            continueExecution = true;
                                        }

                                    }
                                }

                                soMethodRequiredProperties = null;
                            }
                            //only original smartobject wizard instances will set continueExecution to false,  new style multi-wiz smartobject keep default "true"
                            if (continueExecution)
                            {
                                // Every returned row is written out: a list result gives one pass
                                // per row, and a scalar result gives one.
                                foreach (SmartObject so_value in soList.SmartObjectsList)
                                {

                                    // For each return property, the control prefix_Property_RETURN
                                    // may hold a workflow item path such as "DF:Name". That item
                                    // then gets the row's value.
                                    if (!string.IsNullOrEmpty(all_property_ReturnControl))
                                    {
                                        foreach (SmartProperty return_smartProperty in smartMethod.ReturnProperties)
                                        {
                                            string possibleReturnControl = all_property_ReturnControl + "_" + return_smartProperty.Name + "_RETURN";

                                            string possibleReturnPropertyValue = getControlValue(possibleReturnControl, all_property_ReturnProperty);

                                            if (!String.IsNullOrEmpty(possibleReturnPropertyValue))
                                            {
                                                setWorkflowItemValue(possibleReturnPropertyValue, so_value.Properties[return_smartProperty.Name].Value);
                                            }
                                        }
                                    }
                                    // When stored as a result set, the row's return properties are
                                    // copied into propertyValuesToLoad, deep-cloned and added to
                                    // tempPropertyValues under saveMappingName. If that key is
                                    // taken, the count of keys starting with it is appended to
                                    // saveMappingName: a second row under "Orders" is stored as
                                    // "Orders1".
                                    if (isSetLoad)
                                    {
                                        //for creating a multi-line select smartobject
                                        foreach (SmartProperty smartProperty in smartMethod.ReturnProperties)
                                        {
                                            if (!propertyValuesToLoad.ContainsKey(smartProperty.Name))
                                            {
                                                propertyValuesToLoad.Add(smartProperty.Name, so_value.Properties[smartProperty.Name]);
                                            }
                                            else
                                            {
                                                propertyValuesToLoad[smartProperty.Name] = so_value.Properties[smartProperty.Name];
                                            }
                                        }
                                        if (propertyValuesToLoad.Count > 0)
                                        {
                                            Dictionary<string, SmartProperty> innerdict = new Dictionary<string, SmartProperty>();
                                            foreach (KeyValuePair<string, SmartProperty> entry in propertyValuesToLoad)
                                            {
                                                SmartProperty clonedProperty = (SmartProperty)entry.Value.DeepClone();
                                                innerdict.Add(entry.Key, clonedProperty);
                                            }
                                            if (tempPropertyValues.Keys.Contains(saveMappingName))
                                            {
                                                int foo = 0;
                                                foreach (string key in tempPropertyValues.Keys)
                                                {
                                                    if (key.StartsWith(saveMappingName))
                                                    {
                                                        foo++;
                                                    }
                                                }
                                                saveMappingName += foo;
                                            }
                                            tempPropertyValues.Add(saveMappingName, innerdict);
                                            propertyValuesToLoad = new Dictionary<string, SmartProperty>();
                                        }

                                    }


                                    //Store the items that are to be selected into control values / Update the workflow items value
                                    foreach (string selected_property in dctSelReturnProperties.Keys)
                                    {
                                        // The control named by ReturnControl plus "_RETURN" may
                                        // hold a workflow item path that also gets the value.
                                        String possibleMappingControl = dctSelReturnProperties[selected_property] + "_RETURN";

                                        string possibleSelProperty = getControlValue(possibleMappingControl, all_property_ReturnProperty);

                                        if (!String.IsNullOrEmpty(possibleSelProperty))
                                        {
                                            setWorkflowItemValue(possibleSelProperty, so_value.Properties[selected_property].Value);
                                        }

                                        // The returned value is always written to the
                                        // ReturnControl itself, either as a configuration property
                                        // or as a saved value.
                                        setControlValue(dctSelReturnProperties[selected_property], all_property_ReturnProperty, so_value.Properties[selected_property].Value);

                                    }
                                    // Saving the items in the IR
                                    if (!string.IsNullOrEmpty(mSaveRefName) && !string.IsNullOrEmpty(ir_save_systemName))
                                    {
                                        // The save Reference's DefaultLoad/Properties drives which
                                        // returned properties, beyond required and input ones, are
                                        // stored in the item.
                                        var widgetXpn = "/SmartWizard/References/Reference[@Name='" + mSaveRefName + "']";
                                        XPathNavigator xpathrefnav = _xpathnavigator.SelectSingleNode(widgetXpn);
                                        refxml = xpathrefnav == null ? null : XElement.Parse(_xpathnavigator.SelectSingleNode(widgetXpn).OuterXml.ToString());
                                        XElement xMap = refxml.XPathSelectElement("DefaultLoad/Properties");

                                        SOItem ir_save_item = new SOItem();
                                        // Single needs exactly one method with the settings'
                                        // method name, so a missing or duplicated name throws.
                                        var methodSelected = so.AllMethods.Single(tmp => tmp.Name == ir_save_settings.Method.MethodName);
                                        if (methodSelected.Parameters != null)
                                        {
                                            foreach (SmartParameter sm in methodSelected.Parameters)
                                            {
                                                ir_save_item.Parameters.Add(new SOParameter { Name = sm.Name, Value = sm.Value });
                                            }
                                        }
                                        List<string> mappedReturnProperties = new List<string>();
                                        int i = 0;
                                        // For every returned property, the first rule that matches
                                        // adds it to the item. It is added when it is a required
                                        // input of the save method, or an input set from a control
                                        // or stored value whose metadata says
                                        // IncludeInItemReference. Next come DefaultLoad Name and
                                        // MappingProperty entries, then the Names list, and
                                        // finally, for SingleRecord methods, required inputs of
                                        // transaction default methods. mappedReturnProperties
                                        // keeps later rules from adding it again.
                                        foreach (SmartProperty actualReturnProperty in so_value.Properties)
                                        {
                                            foreach (SmartProperty smProp in methodSelected.InputProperties)
                                            {
                                                if (smProp.Name == actualReturnProperty.Name)
                                                {
                                                    //only input properties and mappedProperties should get into the itemreference input section
                                                    if ((methodSelected.RequiredProperties.Contains(smProp.Name)) ||
                                                       ((dctInputProperties != null && dctInputProperties.ContainsKey(smProp.Name)) && (ShouldBeIncludedForReference(actualReturnProperty))))
                                                    {
                                                        mappedReturnProperties.Add(smProp.Name);

                                                        var testProp = (dctInputProperties != null && dctInputProperties.ContainsKey(actualReturnProperty.Name)) ? dctInputProperties[actualReturnProperty.Name] : actualReturnProperty.Value;
                                                        ir_save_item.Properties.Add(new SOProperty { Name = actualReturnProperty.Name, Value = testProp });
                                                        i++;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (xMap != null)
                                            {
                                                foreach (XElement propitem in xMap.Elements())
                                                {
                                                    string keyName = propitem.Attribute("Name") == null ? "" : propitem.Attribute("Name").Value;
                                                    string mappingName = propitem.Attribute("MappingProperty") == null ? "" : propitem.Attribute("MappingProperty").Value;
                                                    if (!String.IsNullOrEmpty(mappingName))
                                                    {
                                                        mappingName = ResolveTokenizedControlName(mappingName, true);
                                                    }
                                                    if (!String.IsNullOrEmpty(keyName))
                                                    {
                                                        keyName = ResolveTokenizedControlName(keyName, true);

                                                        // When a Property's Name differs from the returned
                                                        // name and a MappingProperty is given, the
                                                        // MappingProperty is matched instead. Example:
                                                        // Name="CustomerID" with MappingProperty="ID" stores
                                                        // the returned ID.
                                                        if (actualReturnProperty.Name != keyName && !String.IsNullOrEmpty(mappingName))
                                                        {
                                                            keyName = mappingName;

                                                        }

                                                        if (!String.IsNullOrEmpty(keyName) &&
                                                            actualReturnProperty.Name == keyName && !mappedReturnProperties.Contains(keyName))
                                                        {
                                                            mappedReturnProperties.Add(keyName);
                                                            ir_save_item.Properties.Add(new SOProperty { Name = actualReturnProperty.Name, Value = actualReturnProperty.Value });
                                                            i++;
                                                        }
                                                    }
                                                }
                                                // Names is a token list separated by ';' of extra
                                                // returned properties to store under their own
                                                // names.
                                                if (xMap.Attribute("Names") != null &&
                                                    !String.IsNullOrEmpty(xMap.Attribute("Names").Value))
                                                {
                                                    var names = ResolveTokenizedControlName(xMap.Attribute("Names").Value, true);
                                                    if (!String.IsNullOrEmpty(names))
                                                    {
                                                        var lstNames = names.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                                                        foreach (var name in lstNames)
                                                        {
                                                            if (actualReturnProperty.Name == name &&
                                                                !mappedReturnProperties.Contains(name))
                                                            {
                                                                mappedReturnProperties.Add(name);
                                                                ir_save_item.Properties.Add(new SOProperty { Name = actualReturnProperty.Name, Value = actualReturnProperty.Value });
                                                                i++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if ((mappedReturnProperties.Count == i) && (methodSelected.Type == MethodType.SingleRecord) && so.Default != null && so.Default.DefaultMethods != null)
                                            {
                                                foreach (DefaultMethod defaultMethod in so.Default.DefaultMethods)
                                                {
                                                    if (defaultMethod.Type == DefaultsMethodType.TransactionSmartMethod)
                                                    {
                                                        foreach (SmartProperty deftprop in defaultMethod.Method.InputProperties)
                                                        {
                                                            if (deftprop.Name == actualReturnProperty.Name && defaultMethod.Method.RequiredProperties.Contains(deftprop.Name) && !mappedReturnProperties.Contains(deftprop.Name))
                                                            {
                                                                mappedReturnProperties.Add(deftprop.Name);
                                                                ir_save_item.Properties.Add(new SOProperty { Name = actualReturnProperty.Name, Value = actualReturnProperty.Value });
                                                                i++;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // One item is added per returned row.
                                        ir_load_mgr.AddItem(ir_save_systemName, ir_save_item);
                                    }
                                }
                            }
                        }
                    }
                }


            }

            // After all passes, the save reference is created if it is missing and its settings
            // are written again. The new XML is kept in _itemrefxml, so later Methods' managers
            // start from it, and is stored in the ItemReferences XML field.
            if (!String.IsNullOrEmpty(mSaveRefName) && !String.IsNullOrEmpty(ir_save_systemName))
            {
                if (!ir_load_mgr.ItemReferenceExists(ir_save_systemName))
                    ir_load_mgr.CreateItemReference(ir_save_systemName, referenceName);
                ir_load_mgr.UpdateSettings(ir_save_systemName, ir_save_settings);// update the itemreference settings with the object typesit contains
                _itemrefxml = ir_load_mgr.ItemReferencesXml;
                _ActInstDest.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = _itemrefxml;

            }

        }

        //checks resultproperty's metatdata->serviceelemnts->includeInitemreference = true
        private bool ShouldBeIncludedForReference(SmartProperty resultProperty)
        {

            // The first service element named IncludeInItemReference decides. Its value goes
            // through bool.Parse, so any text other than a boolean throws a FormatException.
            // Without such an element the answer is false.
            foreach (ServiceElement se in resultProperty.Metadata.ServiceElements)
            {
                if (se.Name.Equals("IncludeInItemReference"))
                {
                    return bool.Parse(se.Value);
                }
            }
            return false;
        }

        private bool ValidateSmORequiredProps(SmartMethodBase smartMethod)
        {
            // Returns false as soon as any required property is null or empty. A method with no
            // required properties passes.
            foreach (SmartProperty requiredProperties in smartMethod.RequiredProperties)
            {
                if (String.IsNullOrEmpty(requiredProperties.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private Filter CreateSmartObjectFilter(String xml)
        {
            // Builds a FilterExp from its serialized XML with ReadXml and returns it as a Filter.
            // Both readers are disposed when it returns.
            using (System.IO.StringReader stringreader = new System.IO.StringReader(xml))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stringreader))
                {
                    FilterExp filterexp = new FilterExp();
                    filterexp.ReadXml(reader);
                    return filterexp;
                }
            }
        }

        /// <summary>
        /// Copies one item per call into the save reference, using the integer in the data field
        /// named by IndexField as the position. When the position is within range, ResultField is
        /// set to "true" and the index moves on by one. Past the end, ResultField is set to "false"
        /// and the index goes back to 0. Example: with 3 items and index 2, items[2] is copied and
        /// the index becomes 3; the next call reports "false" and resets the index to 0.
        /// </summary>
        private void PopulateReference(String loadRefName, String saveRefName, XPathNavigator mxpn)
        {
            SOItemReferenceManager mgr = new SOItemReferenceManager(_itemrefxml);
            // With a load reference, its items are the source; without one, items are built from a
            // static-item save reference.
            if (!String.IsNullOrEmpty(loadRefName))
            {
                List<SOItem> items = null;
                items = mgr.GetItems(loadRefName);

                // Check whether it should go any further
                String indexField = mxpn.GetAttribute("IndexField", "");
                String resultField = mxpn.GetAttribute("ResultField", "");
                string itemValue = string.Empty;
                string indexValue = string.Empty;
                // The index stays 0 when IndexField is absent or not an integer, so every call
                // then copies the first item.
                int intIndex = 0;
                bool indexSpecified = false;
                bool resultSpecified = false;
                indexField = ResolveTokenizedControlName(indexField, true);
                resultField = ResolveTokenizedControlName(resultField, true);
                // IndexField and ResultField are resolved as tokens and then used as data field
                // names. Names that are not data fields leave the matching flag false.
                if (_ActInstDest.ActivityInstance.ProcessInstance.DataFields.Contains(indexField))
                {
                    String currentIndex = _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value == null ? String.Empty : _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value.ToString();
                    indexSpecified = true;
                    Int32.TryParse(currentIndex, out intIndex);
                }
                if (_ActInstDest.ActivityInstance.ProcessInstance.DataFields.Contains(resultField))
                {
                    itemValue = _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value == null ? String.Empty : _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value.ToString();
                    resultSpecified = true;
                }

                // With an empty load reference, items.Count - 1 is -1, so even index 0 takes the
                // "false" branch.
                if (intIndex <= items.Count - 1)
                {
                    if (resultSpecified)
                        _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "true";

                    // Save the current item in items[intIndex] into save reference of the SmartObject Method
                    if (!String.IsNullOrEmpty(saveRefName))
                    {
                        String ir_save_systemName = string.Empty;
                        String referenceName = string.Empty;
                        SOSettings ir_save_settings = null;
                        // Resolve the itemreference name
                        ir_save_systemName = ResolveReferenceSystemName(saveRefName);
                        referenceName = ir_save_systemName;
                        if (!String.IsNullOrEmpty(ir_save_systemName))
                        {
                            // The save reference takes over the load reference's settings, so it
                            // describes the same SmartObject method.
                            ir_save_settings = mgr.GetSettings(loadRefName);
                            mgr.UpdateSettings(ir_save_systemName, ir_save_settings);
                        }

                        // The save reference is emptied first, so it holds exactly the one current
                        // item.
                        mgr.ClearItems(ir_save_systemName);
                        mgr.AddItem(ir_save_systemName, items[intIndex]);
                        if (!mgr.ItemReferenceExists(ir_save_systemName))
                            mgr.CreateItemReference(ir_save_systemName, referenceName);
                        mgr.UpdateSettings(ir_save_systemName, ir_save_settings);

                        _itemrefxml = mgr.ItemReferencesXml;
                        _ActInstDest.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = _itemrefxml;
                    }
                    // The index is written back only when IndexField names a data field; the
                    // stored value is the next position.
                    intIndex++;
                    if (indexSpecified)
                        _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value = intIndex;
                }
                else
                {
                    // The index is reset to 0 only when ResultField also names a data field.
                    if (resultSpecified)
                    {
                        _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "false";
                        if (indexSpecified)
                            _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value = 0;
                    }
                }
            }
            else
            {
                // Get ItemRef Type user desired
                List<SOItem> isItems = new List<SOItem>();
                // Without a load reference, only a save reference of type staticitem (in any
                // letter case) is acted on; any other type does nothing.
                if (!String.IsNullOrEmpty(saveRefName))
                {
                    String ir_save_systemName = string.Empty;
                    String referenceName = string.Empty;
                    // Resolve the itemreference name
                    ir_save_systemName = ResolveReferenceSystemName(saveRefName);
                    referenceName = ir_save_systemName;
                    var isItemReference = mgr.GetSmartObjectItemReference(ir_save_systemName);
                    if (isItemReference.Type.ToLowerInvariant().Equals("staticitem"))
                    {
                        // The static item's settings XML holds one property element with a name
                        // and a value.
                        XElement settings = XElement.Parse(isItemReference.Settings.GetXml());
                        if (settings.Element("property") != null)
                        {
                            XElement prop = settings.Element("property");
                            var propName = prop.Element("name").Value;
                            // The value is resolved as tokens and split on ';', giving one item
                            // per piece. Example: "{Colors}" with Colors="red;blue" gives items
                            // red and blue. A literal "red;blue" without braces resolves to
                            // "redblue", because token resolution drops the ';' between plain
                            // words.
                            var vals = ResolveTokenizedControlName(prop.Element("value").Value, true).Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                            foreach (string val in vals)
                            {
                                SOItem isItem = new SOItem();
                                isItem.Properties.Add(new SOProperty { Name = propName, Value = val });
                                isItems.Add(isItem);
                            }
                        }

                        // Check whether it should go any further
                        String indexField = mxpn.GetAttribute("IndexField", "");
                        String resultField = mxpn.GetAttribute("ResultField", "");
                        string itemValue = string.Empty;
                        string indexValue = string.Empty;
                        // From here the index and result stepping works the same way as in the
                        // load-reference branch.
                        int intIndex = 0;
                        bool indexSpecified = false;
                        bool resultSpecified = false;

                        indexField = ResolveTokenizedControlName(indexField, true);
                        resultField = ResolveTokenizedControlName(resultField, true);
                        if (_ActInstDest.ActivityInstance.ProcessInstance.DataFields.Contains(indexField))
                        {
                            String currentIndex = _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value == null ? String.Empty : _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value.ToString();
                            indexSpecified = true;
                            Int32.TryParse(currentIndex, out intIndex);
                        }
                        if (_ActInstDest.ActivityInstance.ProcessInstance.DataFields.Contains(resultField))
                        {
                            itemValue = _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value == null ? String.Empty : _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value.ToString();
                            resultSpecified = true;
                        }

                        if (intIndex <= isItems.Count - 1)
                        {
                            if (resultSpecified)
                                _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "true";

                            // Save the current item in items[intIndex] into save reference of the SmartObject Method
                            mgr.ClearItems(ir_save_systemName);
                            // Unlike the load-reference branch, the save reference's settings are
                            // not changed here.
                            mgr.AddItem(ir_save_systemName, isItems[intIndex]);
                            if (!mgr.ItemReferenceExists(ir_save_systemName))
                                mgr.CreateItemReference(ir_save_systemName, referenceName);

                            _itemrefxml = mgr.ItemReferencesXml;
                            _ActInstDest.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = _itemrefxml;
                            intIndex++;
                            if (indexSpecified)
                                _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value = intIndex;
                        }
                        else
                        {
                            // Past the last static value, ResultField becomes "false", and the
                            // index is reset only when both fields exist.
                            if (resultSpecified)
                            {
                                _ActInstDest.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "false";
                                if (indexSpecified)
                                    _ActInstDest.ActivityInstance.ProcessInstance.DataFields[indexField].Value = 0;
                            }
                        }
                    }
                }
            }
        }


    }
}
