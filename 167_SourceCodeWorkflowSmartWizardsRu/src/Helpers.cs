/*
 * Turns SmartWizard definition tokens into runtime values: control and data field names, control
 * values, reference and SmartObject system names, SmartObject methods, and the result of execute
 * conditions. Most paths go through ResolveTokenizedControlName. It strips the braces from {Name}
 * tokens, or with getValue true replaces them through GetControlValue, which reads
 * SavedPropertyValues first, then the configuration object, then the definition's controls.
 * Bracketed tokens become system names through an external definitions list: either the instance
 * copy or the static copy that each new instance overwrites. Callers set SerialNumber and
 * SavedPropertyValues, which are read during resolution.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.Repository;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Datafields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Events;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.References;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    public partial class Helpers
    {

        private SmartWizardDefinition _smartWizardDefinition;

        /// <summary>
        /// Static, so every Helpers instance shares the list set by the most recently constructed
        /// one, and the public static ResolveToken reads it.
        /// </summary>
        private static ExternalDefinitionsList _externalReferenceDefinitionList;

        /// <summary>
        /// Holds the same list as the static field at construction, but per instance, so
        /// ResolveInstanceToken is not affected by Helpers objects built later.
        /// </summary>
        private ExternalDefinitionsList _instanceExternalReferenceDefinitionList;

        /// <summary>
        /// Event configuration read by GetControlValue through ExtenderConfigurationResolver; when
        /// it is null, control values come only from SavedPropertyValues or the defaultValue
        /// fallback.
        /// </summary>
        private object _configuration;

        /// <summary>
        /// Returned in place of the special token "[SN]" by ResolveSpecialTokenValue.
        /// </summary>
        private string _serialNumber;

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// Checked before the configuration in GetControlValue, so an entry here hides the
        /// configured value of a control with the same name; a null dictionary skips the check.
        /// </summary>
        public Dictionary<string, string> SavedPropertyValues { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Helpers" /> class.
        /// </summary>
        /// <param name="smartWizardDefinition">The smart wizard definition.</param>
        /// <param name="externalReferenceDefinitionList">The external reference definition list.</param>
        /// <param name="configuration">The configuration.</param>
        public Helpers(SmartWizardDefinition smartWizardDefinition, ExternalDefinitionsList externalReferenceDefinitionList, object configuration)
        {
            _smartWizardDefinition = smartWizardDefinition;
            _externalReferenceDefinitionList = externalReferenceDefinitionList;
            _instanceExternalReferenceDefinitionList = externalReferenceDefinitionList;
            _configuration = configuration;
        }

        /// <summary>
        /// Gets the event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <returns></returns>
        public SmartWizardDefinitionEvent GetEvent(string eventName)
        {
            // Linear search by exact, case-sensitive name: events with empty names are skipped and
            // the first match wins. Returns null when nothing matches, like GetSmartObjectMapping
            // and GetDataMappingSet, whereas GetReference and GetSmartWizardDataField throw.
            foreach (SmartWizardDefinitionEvent swde in _smartWizardDefinition.events)
            {
                if (!string.IsNullOrEmpty(swde.name) && swde.name.Equals(eventName))
                {
                    return swde;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the smart object mapping.
        /// </summary>
        /// <param name="smartObjectMappingName">Name of the smart object mapping.</param>
        /// <returns></returns>
        public SmartObjectMapping GetSmartObjectMapping(string smartObjectMappingName)
        {
            foreach (SmartObjectMapping dataMapping in _smartWizardDefinition.smartObjectMappings)
            {
                if (!string.IsNullOrEmpty(dataMapping.name) && dataMapping.name.Equals(smartObjectMappingName))
                {
                    return dataMapping;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the data mapping set.
        /// </summary>
        /// <param name="dataMappingSetName">Name of the data mapping set.</param>
        /// <returns></returns>
        public DataMappingSet GetDataMappingSet(string dataMappingSetName)
        {
            foreach (DataMappingSet dataMappingSet in _smartWizardDefinition.dataMappingSets)
            {
                if (!string.IsNullOrEmpty(dataMappingSet.name) && dataMappingSet.name.Equals(dataMappingSetName))
                {
                    return dataMappingSet;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the name of the tokenized control.
        /// </summary>
        /// <param name="possibleTokenValue">The possible token value.</param>
        /// <param name="getValue">if set to <c>true</c> [get value].</param>
        /// <returns></returns>
        public string ResolveTokenizedControlName(string possibleTokenValue, bool getValue)
        {
            // The "[SN]" special token is tried first. If the input is not that token, or
            // SerialNumber is null or empty, the input is tokenized normally, and "[SN]" then
            // yields just "SN".
            string specialTokenValue = ResolveSpecialTokenValue(possibleTokenValue);
            if (string.IsNullOrEmpty(specialTokenValue))
            {
                return ResolveTokenizedControlName(possibleTokenValue, getValue, string.Empty, null, false);
            }

            return specialTokenValue;
        }

        /// <summary>
        /// Resolves the name of the tokenized control.
        /// </summary>
        /// <param name="possibleTokenValue">The possible token value.</param>
        /// <param name="getValue">if set to <c>true</c> [get value].</param>
        /// <param name="itemRefName">Name of the item reference.</param>
        /// <param name="referenceXml">The reference XML.</param>
        /// <param name="isSmartObject"></param>
        /// <returns></returns>
        public string ResolveTokenizedControlName(string possibleTokenValue, bool getValue, string itemRefName, XNode referenceXml, bool isSmartObject)
        {
            // Scans the input for two forms: bare words of letters, digits and underscores, which
            // are copied as they are, and {Name} or {!Name} tokens, which are resolved. Input
            // characters outside those forms, such as spaces, dots, commas or brackets, are not
            // matched and are not copied, so "Order Total" becomes "OrderTotal".
            StringBuilder retVal = new StringBuilder();
            if (!string.IsNullOrEmpty(possibleTokenValue))
            {
                string tokenPattern = @"([A-Za-z_0-9]+)|({[!]{0,1}[A-Za-z_0-9]+})";

                foreach (Match match in Regex.Matches(possibleTokenValue, tokenPattern))
                {
                    // Captures the text between the braces; a bare-word match has no braces, so
                    // this match fails and the word is appended literally below.
                    string regexPattern = @"(?<={).*(?=})";
                    Match regexMatch = Regex.Match(match.Value, regexPattern);
                    
                    if (regexMatch.Success)
                    {
                        // If Not - e.g.: {!SomeControlName}
                        if (regexMatch.Value.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                        {
                            // With getValue false the result is the name with its '!' kept, so
                            // "{!Done}" gives "!Done"; with getValue true it is the value of
                            // control Done.
                            string invertedValue = getValue ? GetControlValue(regexMatch.Value.Substring(1), string.Empty) : regexMatch.Value;
                            
                            if (getValue)
                            {
                                bool result = false;
                                // A boolean value is negated, so "True" becomes "False"; any other
                                // value is kept behind a '!', and the null of an unknown control
                                // gives just "!".
                                if (bool.TryParse(invertedValue, out result))
                                    retVal.Append(((!result).ToString()));
                                else
                                    retVal.Append("!" + invertedValue);
                            }
                            else
                            {
                                retVal.Append(invertedValue);
                            }
                        }
                        else
                        {
                            // Without getValue the token yields its bare name; DataMappingResolver
                            // and GetReferenceSystemName use this to strip braces.
                            string controlValue = getValue ? GetControlValue(regexMatch.Value, string.Empty) : regexMatch.Value;
                            
                            // When the token equals the load item reference name, ignoring case,
                            // the reference XML is queried for that itemReference's
                            // settings/method/objectName, and the object name found is resolved
                            // again with values.
                            if (!string.IsNullOrEmpty(itemRefName) && itemRefName.Equals(controlValue, StringComparison.OrdinalIgnoreCase))
                            {
                                string resolvedToken = ResolveInstanceToken(controlValue);
                                controlValue = (referenceXml.XPathSelectElement(@"itemReference[@name='" + resolvedToken + "']/settings/method/objectName")).Value;
                                controlValue = ResolveTokenizedControlName(controlValue, true);
                            }
                            else if (isSmartObject && IsExternalDefinitionToken(controlValue))
                            {
                                // Only when resolving SmartObject names is a bracketed control
                                // value turned into a system name here, using this instance's
                                // definition list.
                                controlValue = ResolveInstanceToken(controlValue);
                            }
                            retVal.Append(controlValue);
                        }

                        // For SmartObject names, an empty result after a brace token returns null,
                        // so GetSmartObjectName moves on to its next comma-separated candidate.
                        // Otherwise the loop continues and skips the literal append below.
                        if (!isSmartObject || !string.IsNullOrEmpty(retVal.ToString())) continue;
                        return null;
                    }
                    
                    retVal.Append(match.Value);
                }
            }

            // A result of exactly one space is kept as is; anything else is trimmed, so "  x "
            // becomes "x".
            return string.Equals(retVal.ToString(), " ") ? retVal.ToString() : retVal.ToString().Trim();
        }

        /// <summary>
        /// Resolves the special token value.
        /// </summary>
        /// <param name="possibleTokenValue">The possible token value.</param>
        /// <returns></returns>
        public string ResolveSpecialTokenValue(string possibleTokenValue)
        {
            if (!string.IsNullOrEmpty(possibleTokenValue))
            {
                // Upper-casing lets "[sn]" and "[Sn]" match as well.
                string possibleToken = possibleTokenValue.ToUpperInvariant();

                if (possibleToken == "[SN]")
                {
                    return SerialNumber;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <param name="controlName">Name of the control.</param>
        /// <returns></returns>
        public SmartWizardControl GetControl(string controlName)
        {
            // Pages are searched in order, and in each page its own controls come before the
            // controls of its rows; the first ordinal name match wins. Null means no control in
            // the definition has this name.
            foreach (SmartWizardPage swp in _smartWizardDefinition.pages)
            {
                foreach (SmartWizardControl swc in swp.controls)
                {
                    if (swc.name == controlName)
                    {
                        return swc;
                    }
                }

                foreach (SmartWizardRow swr in swp.rows)
                {
                    foreach (SmartWizardControl swc in swr.controls)
                    {
                        if (swc.name == controlName)
                        {
                            return swc;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the value of a control: a value saved by an earlier SmartObject method of this run,
        /// else the control's value in the event's configuration (lists are joined with ';'). A
        /// control of the definition without a value gives defaultValue; an unknown name gives null.
        /// </summary>
        public string GetControlValue(string controlName, string defaultValue)
        {
            string savedValue;
            if (SavedPropertyValues != null && SavedPropertyValues.TryGetValue(controlName, out savedValue))
            {
                return savedValue;
            }

            // The configuration is looked up by the control name itself, either as a dictionary
            // key or as a property name.
            object value = _configuration == null ? null : ExtenderConfigurationResolver.GetConfigurationValue(_configuration, controlName);
            if (value == null)
            {
                return GetControl(controlName) == null ? null : defaultValue;
            }

            // String arrays are flattened by joinValues; any other value uses its ToString.
            string[] values = value as string[];
            return values != null ? joinValues(values) : value.ToString();
        }

        private static string joinValues(string[] values)
        {
            StringBuilder strOut = new StringBuilder();

            foreach (string value in values)
            {
                // Each element may hold ';'-separated items of its own, and empty items are
                // dropped: {"a;b", ";c;"} gives "a;b;c", and an empty array gives an empty string.
                string[] items = value.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in items)
                {
                    strOut.Append(item);
                    strOut.Append(";");
                }
            }

            // Removes the separator appended after the last item.
            return strOut.ToString().TrimEnd(";".ToCharArray());
        }
        
        /// <summary>
        /// Gets the name of the smart object.
        /// </summary>
        /// <param name="jsonSmartObjectName">Name of the json smart object.</param>
        /// <param name="loadReferenceName">Name of the load reference.</param>
        /// <param name="referenceXml">The reference XML.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jsonSmartObjectName</exception>
        public string GetSmartObjectName(string jsonSmartObjectName, string loadReferenceName, XNode referenceXml)
        {
            if (string.IsNullOrEmpty(jsonSmartObjectName))
            {
                throw new ArgumentNullException("jsonSmartObjectName");
            }

            string retVal = string.Empty;

            // Ex. "objectName": "AdventureWorks.Customers.Details, SomeRandomJunk, SomeMoreRandomJunk"
            //      splits up into 3 parts: "AdventureWorks.Customers.Details" " SomeRandomJunk" " SomeMoreRandomJunk"
            string[] items = jsonSmartObjectName.Split(new[] { ',' });
            // Candidates are tried left to right and the first non-empty result wins, so later
            // parts matter only when earlier ones resolve to nothing.
            foreach (string item in items)
            {
                // A candidate containing a bracketed token is taken raw, without control-value
                // resolution.
                if (IsExternalDefinitionToken(item))
                {
                  retVal = item;
                }
                else
                {
                  // With isSmartObject true this returns null when a brace token resolves empty.
                  // For example, in "{Obj}, x" with Obj empty, resolution falls through to " x",
                  // which resolves to "x".
                  retVal = ResolveTokenizedControlName(item, true, loadReferenceName, referenceXml, true);
                }
                
                if (!string.IsNullOrEmpty(retVal))
                {
                    // Bracketed results are resolved to a system name here only when no load
                    // reference is given; with a load reference the raw token is returned.
                    if(string.IsNullOrEmpty(loadReferenceName) && IsExternalDefinitionToken(retVal))
                    {
                        return ResolveInstanceToken(retVal);
                    }

                    return retVal;
                }
            }

            // When every candidate is empty, the last candidate's result is returned, which may be
            // null or empty.
            return retVal;
        }

        public static string ResolveToken(string token)
        {
          return ResolveToken(token, _externalReferenceDefinitionList);
        }

        /// <summary>
        /// Resolves the token against this instance's definition list.
        /// </summary>
        internal string ResolveInstanceToken(string token)
        {
          return ResolveToken(token, _instanceExternalReferenceDefinitionList);
        }

        private static string ResolveToken(string token, ExternalDefinitionsList externalReferenceDefinitionList)
        {
          // Null or empty tokens come back unchanged.
          if (string.IsNullOrEmpty(token))
          {
            return token;
          }

          string returnValue = token;
          ComponentController controller = new ComponentController();

          // Only tokens containing a bracketed part are looked up; any other token is returned as
          // given.
          if (IsExternalDefinitionToken(returnValue))
          {
            // The token is first resolved as an external reference definition, whose systemName is
            // read through dynamic binding.
            ExternalReferenceDefinition externalReferenceDefinition = controller.ResolveReferenceWithObject<ExternalReferenceDefinition>(returnValue, externalReferenceDefinitionList);
            if (externalReferenceDefinition != null)
            {
              returnValue = ((dynamic)externalReferenceDefinition).systemName;
            }
            else
            {
              // Otherwise the token is resolved as an item reference after every "configuration."
              // substring is removed; if both lookups give null, the token is returned unchanged.
              WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ItemReference itemReferenceDefinition = controller.ResolveReferenceWithObject<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ItemReference>(returnValue.Replace("configuration.", ""), externalReferenceDefinitionList);
              if (itemReferenceDefinition != null)
              {
                returnValue = itemReferenceDefinition.systemName;
              }
            }
          }

          return returnValue;
        }

        public static bool IsExternalDefinitionToken(string token)
        {
          if (string.IsNullOrEmpty(token))
          {
            return false;
          }

          // Matches when the token contains '[' followed later by ']' anywhere in the string: "Sys
          // [x]" and "[]" match, but "Name" does not.
          Regex regex = new Regex(@".*?(\[.*?\])", RegexOptions.IgnoreCase | RegexOptions.Singleline);
          return regex.Match(token).Success;
        }

        /// <summary>
        /// Gets the name of the reference system.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <returns></returns>
        public string GetReferenceSystemName(string referenceName)
        {
            // Passes resolveToken true and isLoad false, so the load fallback below is never taken
            // from this overload.
            return GetReferenceSystemName(referenceName, true);
        }

        /// <summary>
        /// Gets the name of the load reference system.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="resolveToken">If set to <c>true</c> [resolve token].</param>
        /// <returns></returns>
        public string GetLoadReferenceSystemName(string referenceName, bool resolveToken)
        {
            return GetReferenceSystemName(referenceName, resolveToken, true);
        }

        /// <summary>
        /// Gets the name of the reference system.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="resolveToken">If set to <c>true</c> [resolve token].</param>
        /// <param name="isLoad">if set to <c>true</c> [is load].</param>
        /// <returns></returns>
        public string GetReferenceSystemName(string referenceName, bool resolveToken, bool isLoad = false)
        {
            string retVal = string.Empty;

            Reference reference = GetReference(referenceName);

            if (reference != null)
            {
                // The first pass strips braces, so a systemName of "{Cust}" becomes "Cust".
                retVal = ResolveTokenizedControlName(reference.systemName, false);

                // The second pass reads the value of the control named
                // "<name>_ItemReferenceSystemName", for example "Cust_ItemReferenceSystemName"; an
                // unset or unknown control gives an empty string.
                retVal = ResolveTokenizedControlName("{" + retVal + "_ItemReferenceSystemName}", true);

                // If the Systemname is blank, ie we are using token styles.

                if (string.IsNullOrEmpty(retVal) & isLoad)
                {
                    // For load references with no stored system name, the reference's own
                    // systemName is resolved with values instead.
                    retVal = ResolveTokenizedControlName(reference.systemName, true);
                    if (IsExternalDefinitionToken(retVal))
                    {
                        if (resolveToken)
                        {
                            retVal = ResolveInstanceToken(retVal);
                        }

                        // A bracketed result returns here, resolved only when resolveToken is
                        // true, and skips the character replacement below; a result without
                        // brackets falls through to it.
                        return retVal;
                    }
                }

            }

            // Ampersands, double and single quotes and angle brackets are each replaced by '_',
            // and then spaces as well, so "A & B" becomes "A___B".
            string replaceValue = "&\"<>\'";

            for (int i = 0; i < replaceValue.Length; i++)
            {
                if (retVal.Contains(replaceValue[i]))
                {
                    retVal = retVal.Replace(replaceValue[i], '_');
                }
            }

            return retVal.Replace(" ", "_");
        }

        /// <summary>
        /// Gets the name of the reference.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Resource.Reference_Not_Found</exception>
        public Reference GetReference(string referenceName)
        {
            // Exact, case-sensitive name match; an unknown name throws ArgumentException, so this
            // method never returns null.
            foreach (Reference reference in _smartWizardDefinition.references)
            {
                if (!string.IsNullOrEmpty(reference.name) && reference.name.Equals(referenceName))
                    return reference;
            }

            var message = string.Format(CultureInfo.CurrentCulture, Resource.Reference_Not_Found, referenceName);
            throw new ArgumentException(message);
        }

        /// <summary>
        /// Gets the smart object method.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">smartObject</exception>
        /// <exception cref="MissingMethodException"></exception>
        public SmartMethodBase GetSmartObjectMethod(SmartObject smartObject, string methodName)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            // The method name may be a token or a control value; a bracketed result is resolved to
            // a system name through this instance's list.
            string resolvedMethodName = ResolveTokenizedControlName(methodName, true);
            if (IsExternalDefinitionToken(resolvedMethodName))
            {
                resolvedMethodName = ResolveInstanceToken(resolvedMethodName);
            }

            foreach (SmartMethodBase method in smartObject.AllMethods)
            {
                // The comparison against each method's Name is ordinal and case-sensitive.
                if (resolvedMethodName.Equals(method.Name))
                {
                    return method;
                }
            }

            // The message reports methodName as passed in, before resolution.
            var message = string.Format(CultureInfo.CurrentCulture, Resource.Method_Not_Found, methodName, smartObject.Name);
            throw new MissingMethodException(message);
        }

        /// <summary>
        /// Gets the name of the data field.
        /// </summary>
        /// <param name="smartWizardDataFieldName">Name of the smart wizard data field.</param>
        /// <returns></returns>
        public string GetDataFieldName(string smartWizardDataFieldName)
        {
            // Throws ArgumentException when no data field of the definition has this name.
            Datafield datafield = GetSmartWizardDataField(smartWizardDataFieldName);

            // It is the data field's title, not its name, that is resolved with values;
            // DataMappingResolver uses the result as the process data field key.
            if (!string.IsNullOrEmpty(datafield.title))
            {
                return ResolveTokenizedControlName(datafield.title, true);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the smart wizard data field.
        /// </summary>
        /// <param name="smartWizardDataFieldName">Name of the smart wizard data field.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Resource.Datafield_Not_Found</exception>
        public Datafield GetSmartWizardDataField(string smartWizardDataFieldName)
        {
            foreach (Datafield datafield in _smartWizardDefinition.dataFields)
            {
                if (!string.IsNullOrEmpty(datafield.name) && datafield.name.Equals(smartWizardDataFieldName))
                    return datafield;
            }

            var message = string.Format(CultureInfo.CurrentCulture, Resource.Datafield_Not_Found, smartWizardDataFieldName);
            throw new ArgumentException(message);
        }

        /// <summary>
        /// Gets the static reference property values.
        /// Useful commonly for Load methods and static property references.
        /// </summary>
        /// <param name="itemRef">The item reference.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">itemRef</exception>
        public ICollection<SOItem> GetStaticReferencePropertyValues(ItemReference itemRef)
        {
            if (itemRef == null)
            {
                throw new ArgumentNullException("itemRef");
            }

            List<SOItem> retValList = new List<SOItem>();

            XElement refParent = XElement.Parse(itemRef.Settings.GetXml());

            // Only the first property child of the settings root is read; without one, an empty
            // list is returned.
            if (refParent.Element("property") != null)
            {
                XElement xeProperty = refParent.Element("property");

                string propertyName = xeProperty.Element("name").Value;

                // The value is resolved with control values and split on ';' with empty parts
                // dropped, and each part becomes its own SOItem with one property. So "{Ids}"
                // holding "1;;2" yields two items, with values "1" and "2".
                string[] propertyValues = ResolveTokenizedControlName(xeProperty.Element("value").Value, true).Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string propertyValue in propertyValues.ToList())
                {
                    SOItem retVal = new SOItem();
                    retVal.Properties.Add(new SOProperty() { Name = propertyName, Value = propertyValue });
                    retValList.Add(retVal);
                }
            }

            return retValList;
        }

        /// <summary>
        /// Determines whether this instance [can execute] the specified execute value.
        /// </summary>
        /// <param name="executeValue">The execute value.</param>
        /// <returns></returns>
        public bool CanExecute(string executeValue)
        {
            // Conditions are comma-separated and all of them must pass; a null or empty value
            // means no conditions, and the result is true.
            string[] executeData = string.IsNullOrEmpty(executeValue) ? new string[] { } : executeValue.Split(new char[] { ',' });

            // Starts true only when there are no parts. If every part is skipped below, as with
            // "," or "!,", the method returns false.
            var retVal = (executeData.Length == 0);

            foreach (var value in executeData)
            {
                var dataValue = string.Empty;
                var invert = false;
                
                // Comparison form, such as "{Status}==Approved" or "{Status}!=Approved".
                if (value.Contains("==") || value.Contains("!="))
                {
                  // The left side is everything up to and including the first '}', resolved with
                  // values; without a '}', IndexOf gives -1 and the left side is empty.
                  dataValue = ResolveTokenizedControlName(value.Substring(0, value.IndexOf("}", StringComparison.OrdinalIgnoreCase) + 1), true);

                    var marker = 0;
                    // When both operators appear, '==' is used.
                    if (value.Contains("=="))
                    {
                      marker = value.IndexOf("==", StringComparison.OrdinalIgnoreCase) + 2;
                    }
                    else if (value.Contains("!="))
                    {
                      marker = value.IndexOf("!=", StringComparison.OrdinalIgnoreCase) + 2;
                      invert = true;
                    }

                    // The right side, after the operator, is resolved too, so it can be a literal
                    // or another {Control}.
                    var dataValueCheck = ResolveTokenizedControlName(value.Substring(marker), true);
                    
                    // Case-insensitive: a Status of "approved" against "Approved" passes with '=='
                    // and fails with '!='.
                    retVal = string.Equals(dataValue, dataValueCheck, StringComparison.OrdinalIgnoreCase);
                                        
                    retVal = invert ? !retVal : retVal;

                }
                else
                {
                  // Empty parts and a lone '!' are ignored.
                  if (string.IsNullOrEmpty(value) || value.Equals("!"))
                  {
                    continue;
                  }

                    // Plain form, such as "{Flag}" or "{!Flag}"; ResolveTokenizedControlName has
                    // already applied the brace-level '!' to boolean values.
                    dataValue = ResolveTokenizedControlName(value, true);
                    
                    // A leading '!' here comes from a {!Name} token whose value was not boolean,
                    // or from a control value starting with '!'. It inverts the parsed result, and
                    // Trim removes '!' from both ends.
                    if (dataValue.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                    {
                        invert = true;
                        dataValue = dataValue.Trim('!');
                    }

                    // A control value of "false" fails the condition, and "{!Flag}" with Flag set
                    // to "true" arrives as "False" and fails too.
                    if (Boolean.TryParse(dataValue, out retVal))
                    {
                      retVal = invert ? !retVal : retVal;
                    }
                    else
                    {
                      // Values that are not booleans, including an empty string, count as passing.
                      retVal = true;
                    }
                }

                // The first failing condition ends the check, and later conditions are not
                // resolved.
                if (!retVal)
                {
                  return false;
                }
            }

            // True when every evaluated condition passed or there were no parts; false only when
            // parts existed but all were skipped.
            return retVal;
        }
    }
}
