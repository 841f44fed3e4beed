/*
 * Static validation helpers for workflow wizard pages that check user input held in K2TextBox
 * controls, K2Field part lists or plain strings. The K2TextBox overloads use GetK2TextBoxField to
 * copy the box's parts into a fresh K2Field and then call the K2Field overload. Many K2Field
 * overloads check only fields made entirely of ValueTypePart and accept anything else unchecked.
 * The string overloads do the real regex, Uri, file-system or network work. IsWebServer and
 * IsSMTPServer make real HTTP, ping and TCP calls that block the caller. XML schema validation
 * adds its error text and count to two public static fields that every caller shares.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Design.Activities;
using System.IO.Compression;

namespace SourceCode.Workflow.Wizards.Validation
{
    public static class StandardValidation
    {
        #region General
        /// <summary>
        /// Collects one line per XML/XSD problem found by EvaluateXMLWithXSD and XSDHandler. It is
        /// only appended to in this class, never cleared, so text from earlier runs stays unless a
        /// caller resets it.
        /// </summary>
        public static System.Text.StringBuilder _XMLXSDErrorMessage = new StringBuilder();
        /// <summary>
        /// Running total of XML/XSD problems. It is shared by all callers and only ever incremented
        /// here, so EvaluateXMLWithXSD returns this total rather than a per-run count unless the
        /// caller zeroes it first.
        /// </summary>
        public static Int32 _XMLXSDErrorCount = 0;
        /// <summary>
        /// Picks the extension test used by IsMimeType. ANY accepts any path that has a non-empty
        /// extension.
        /// </summary>
        public enum MimeType
        {
            ASPX = 1,
            ASP = 2,
            HTML = 3,
            ANY = 4
        }

        /// <summary>
        /// Both tests always run. The box counts as empty if the control says so, or if the field
        /// copy is empty under the K2Field overload, which also treats whitespace-only literal text
        /// as empty. Building the copy throws InvalidOperationException when the box's
        /// PluginContext is not a Process, Activity or Event.
        /// </summary>
        public static bool IsEmpty(K2TextBox k2TextBox)
        {
            bool returnValue = false;
            if (k2TextBox.IsEmpty)
            {
                returnValue = true;
            }
            if (IsEmpty(GetK2TextBoxField(k2TextBox)))
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// The part count is checked first because IsValuePartTypeField returns true for a field
        /// with no parts. A literal-only field is empty when its combined text trims to nothing, so
        /// "   " gives true. A field holding any non-literal part counts as not empty whatever it
        /// resolves to later.
        /// </summary>
        public static bool IsEmpty(K2Field k2Field)
        {
            if (k2Field.Parts.Count == 0)
            {
                return true;
            }
            if (IsValuePartTypeField(k2Field))
            {
                if (k2Field.DesignTimeValue.Trim().Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsEmptyString(K2TextBox k2TextBox)
        {
            return IsEmptyString(GetK2TextBoxField(k2TextBox));
        }

        /// <summary>
        /// Unlike IsEmpty, this is an exact comparison with no trimming, so a value of two spaces
        /// is not empty here.
        /// </summary>
        public static bool IsEmptyString(K2Field k2Field)
        {
            if (k2Field.DesignTimeValue == string.Empty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A format check through IsUrl (length 1 to 260, absolute http or https, host and query
        /// screened) comes first. Then a real GET is sent with the current Windows credentials. Any
        /// response that GetResponse hands back counts as reachable. Anything that throws yields
        /// false, with the failure's text in errorMessage.
        /// </summary>
        public static bool IsWebServer(string input, out string errorMessage)
        {
            errorMessage = String.Empty;
            if (IsUrl(input) == false)
            {
                errorMessage = SPSharedResources.errorInvalidURL;
                return false;
            }

            Uri validateURI = new Uri(input);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(validateURI.OriginalString);
            webRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET";

            // The certificate helper is given the request before GetResponse, so whatever it
            // configures on it applies to this call.
            ProxyCertification cert = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
            cert.GetCertificateForSsl(webRequest);
            try
            {
                // The response is disposed at once; only the fact that one arrived is used.
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    errorMessage = String.Empty;
                    return true;
                }
            }
            catch (WebException wex)
            {
                // Only one level of inner exception is looked at; its message is preferred over
                // the outer one when present.
                if (wex.InnerException != null)
                {
                    errorMessage = wex.InnerException.Message;
                }
                else
                {
                    errorMessage = wex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }
                else
                {
                    errorMessage = ex.Message;
                }
                return false;
            }
        }
        #endregion

        #region Numbers
        public static bool IsSMTPServer(string Input)
        {
            return IsSMTPServer(Input, true);
        }

        /// <summary>
        /// Input is either "host" or "host:port". The host is rejected if EvaluateExpression flags
        /// any of its characters. It must answer a ping, and then a TCP connection is opened to the
        /// address from the ping reply, on the given port or on 25. For example, "relay:587" pings
        /// relay and then connects to the reply address on port 587. Every exception becomes false.
        /// </summary>
        public static bool IsSMTPServer(string Input, bool ping)
        {
            TcpClient tcpClient = null;
            Ping tcpPing = new Ping();
            try
            {
                string[] hostAndPort = new string[0];
                PingReply reply;
                // With more than one colon the split gives more than two pieces, and only the
                // first two are used as host and port.
                if (Input.IndexOf(":") != -1)
                {
                    hostAndPort = Input.Split(':');
                    if (EvaluateExpression(hostAndPort[0]))
                    {
                        return false;
                    }

                    // Ping.Send throws for a host that cannot be resolved; the catch below turns
                    // that into false.
                    reply = tcpPing.Send(hostAndPort[0]);
                }
                else
                {
                    if (EvaluateExpression(Input))
                    {
                        return false;
                    }

                    reply = tcpPing.Send(Input);
                }

                IPEndPoint destination;

                if (reply.Status == IPStatus.Success)
                {
                    //Test IP and port
                    
                    if (hostAndPort.Length != 0)
                    {
                        // Int32.Parse throws for an empty or non-numeric port, as in "relay:", and
                        // IPEndPoint throws for a port outside 0 to 65535. Both end up in the
                        // catch and give false.
                        destination = new IPEndPoint(reply.Address, Int32.Parse(hostAndPort[1]));
                        tcpClient = new TcpClient(destination.AddressFamily);
                        tcpClient.Connect(destination);
                    }
                    else
                    {
                        destination = new IPEndPoint(reply.Address, 25);
                        tcpClient = new TcpClient(destination.AddressFamily);
                        tcpClient.Connect(destination);
                    }

                    // TcpClient.Connect is synchronous and throws when the connection fails, so
                    // this line is reached only after a successful connect.
                    return tcpClient.Connected;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns. It pumps the
                // Windows Forms message queue once after the blocking network calls, then closes
                // the socket and disposes the Ping.
                Application.DoEvents();
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }
                tcpPing.Dispose();
                tcpPing = null;
            }
        }

        public static bool IsSMTPServer(K2TextBox Input)
        {
            return IsSMTPServer(GetK2TextBoxField(Input));
        }

        public static bool IsSMTPServer(K2Field Input)
        {
            return IsSMTPServer(Input, true);
        }

        public static bool IsSMTPServer(K2Field Input, bool ping)
        {
            if (!IsValuePartTypeField(Input))
                return true;
            return IsSMTPServer(Input.DesignTimeValue, ping);
        }

        /// <summary>
        /// Callback for an asynchronous connect. It finishes the connect only while the client
        /// still has a socket and discards any exception it raises.
        /// </summary>
        static void TCPCb(IAsyncResult ar)
        {
            try
            {
                TcpClient tcpClient = ar.AsyncState as TcpClient;
                if (tcpClient.Client != null)
                {
                    tcpClient.EndConnect(ar);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The value must be all ASCII digits with at least one non-zero digit. "007" gives true,
        /// while "000" and "" give false because the second pattern then finds no match.
        /// </summary>
        public static bool IsNaturalNumber(string Input)
        {
            Regex NonNumberExpression = new Regex(@"[^0-9]");
            Regex naturalNumberExpression = new Regex(@"0*[1-9][0-9]*");
            return !NonNumberExpression.IsMatch(Input) && naturalNumberExpression.IsMatch(Input);
        }

        /// <summary>
        /// Only rejects characters other than digits, so "" and "000" both pass. There is no length
        /// limit, so a value can be longer than any integer type can hold.
        /// </summary>
        public static bool IsWholeNumber(string Input)
        {
            Regex NonNumberExpression = new Regex(@"[^0-9]");
            return !NonNumberExpression.IsMatch(Input);
        }

        /// <summary>
        /// Accepts only an optional single leading minus followed by digits, checked by the
        /// anchored alternatives. "-12" gives true; "1-2", "-" and "" give false.
        /// </summary>
        public static bool IsInteger(string Input)
        {
            Regex NonNumberExpression = new Regex(@"[^0-9-]");
            Regex integerExpression = new Regex(@"^-[0-9]+$|^[0-9]+$");
            return !NonNumberExpression.IsMatch(Input) && integerExpression.IsMatch(Input);
        }

        /// <summary>
        /// Allows digits and at most one dot, and the text must end in a digit. ".5" and "3.5"
        /// pass. "5." fails because nothing matches a trailing digit. "1.2.3" fails the
        /// multiple-dot check, and "-1" fails the character filter. "0" passes.
        /// </summary>
        public static bool IsPositiveNumber(string Input)
        {
            Regex NonNumberExpression = new Regex(@"[^0-9.]");
            Regex posNumberExpression = new Regex(@"^[.][0-9]+$|[0-9]*[.]*[0-9]+$");
            Regex multipleDecimals = new Regex(@"[0-9]*[.][0-9]*[.][0-9]*");
            if (NonNumberExpression.IsMatch(Input) || !posNumberExpression.IsMatch(Input) || multipleDecimals.IsMatch(Input))
                return false;
            return true;
        }

        /// <summary>
        /// A K2Field with no ValueType is unwrapped only when it has exactly one part; with two or
        /// more parts the answer is false. A literal part is judged by IsWholeNumber on its text,
        /// so "" passes and "-5" fails. Typed parts pass only for the six listed integer types;
        /// byte and sbyte are not among them.
        /// </summary>
        public static bool IsNumberTypeField(SourceCode.Workflow.Authoring.K2FieldPart part)
        {
            SourceCode.Workflow.Authoring.K2FieldPart test = part;
            if (part is SourceCode.Workflow.Authoring.K2Field && (part as SourceCode.Workflow.Authoring.K2Field).ValueType == null)
            {
                if ((part as SourceCode.Workflow.Authoring.K2Field).Parts.Count != 1)
                    return false;
                else
                    test = (part as SourceCode.Workflow.Authoring.K2Field).Parts[0];
            }

            if (test is SourceCode.Workflow.Design.ValueTypePart)
            {
                if (IsWholeNumber((test as SourceCode.Workflow.Design.ValueTypePart).DesignTimeValue))
                    return true;
                else
                    return false;
            }

            if (test.ValueType == typeof(short) ||
                test.ValueType == typeof(int) ||
                test.ValueType == typeof(long) ||
                test.ValueType == typeof(ushort) ||
                test.ValueType == typeof(uint) ||
                test.ValueType == typeof(ulong))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The part is unwrapped the same way as in IsNumberTypeField. A literal part is judged by
        /// IsNumber, so "-2.5" passes. Typed parts pass only for decimal or double, so float and
        /// every integer type give false.
        /// </summary>
        public static bool IsDecimalTypeField(SourceCode.Workflow.Authoring.K2FieldPart part)
        {
            SourceCode.Workflow.Authoring.K2FieldPart test = part;
            if (part is SourceCode.Workflow.Authoring.K2Field && (part as SourceCode.Workflow.Authoring.K2Field).ValueType == null)
            {
                if ((part as SourceCode.Workflow.Authoring.K2Field).Parts.Count != 1)
                    return false;
                else
                    test = (part as SourceCode.Workflow.Authoring.K2Field).Parts[0];
            }

            if (test is SourceCode.Workflow.Design.ValueTypePart)
            {
                if (IsNumber((test as SourceCode.Workflow.Design.ValueTypePart).DesignTimeValue))
                    return true;
                else
                    return false;
            }

            if (test.ValueType == typeof(decimal) ||
                test.ValueType == typeof(double))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Allows only digits, '.' and '-', with at most one of each separator, and the text must
        /// fit the real or integer pattern. For example, "-3.14" and ".5" pass, "1.2.3" fails the
        /// multiple-dot check, and "3-" fails both patterns because it ends in '-'.
        /// </summary>
        public static bool IsNumber(string Input)
        {
            Regex NonNumberExpression = new Regex(@"[^0-9.-]");
            Regex multipleDecimals = new Regex(@"[0-9]*[.][0-9]*[.][0-9]*");
            Regex multipleNegatives = new Regex(@"[0-9]*[-][0-9]*[-][0-9]*");
            string realNumberExpression = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            string integerExpression = @"^([-]|[0-9])[0-9]*$";
            Regex numberExpression = new Regex("(" + realNumberExpression + ")" + "|" + "(" + integerExpression + ")");
            if ( NonNumberExpression.IsMatch(Input) ||
                multipleDecimals.IsMatch(Input) ||
                multipleNegatives.IsMatch(Input) ||
                !numberExpression.IsMatch(Input))
                return false;
            return true;
        }

        /// <summary>
        /// Only ASCII letters are allowed, so accented letters fail. An empty string passes here
        /// and in IsAlphaNumeric, since no bad character is found.
        /// </summary>
        public static bool IsAlpha(string Input)
        {
            Regex nonAlphaExpression = new Regex(@"[^a-zA-Z]");
            return !nonAlphaExpression.IsMatch(Input);
        }

        public static bool IsAlphaNumeric(string Input)
        {
            Regex nonAlphaNumericExpression = new Regex(@"[^a-zA-Z0-9]");
            return !nonAlphaNumericExpression.IsMatch(Input);
        }

        /// <summary>
        /// Each selected return's Type string is parsed by name into PropertyType, and every one
        /// must be Number or YesNo. A selection with no returns gives true. Enum.Parse throws
        /// ArgumentException for a name that is not a PropertyType member, and that is not caught
        /// here.
        /// </summary>
        public static bool IsValidSmartObjectPropertyType(SourceCode.Workflow.Design.SmartObjectFieldPart part)
        {
            foreach (SourceCode.Workflow.Design.Return relatedProperty in part.GetSelectedReturn)
            {
                SourceCode.SmartObjects.Client.PropertyType propertyType = (SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), relatedProperty.Type);
                if (!propertyType.Equals(SourceCode.SmartObjects.Client.PropertyType.Number) && !propertyType.Equals(SourceCode.SmartObjects.Client.PropertyType.YesNo))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only for exactly one selected return whose name's second dot-separated segment
        /// equals "Content", ignoring case. Later segments are not looked at, so "Item.Content.X"
        /// also passes.
        /// </summary>
        public static bool IsValidSmartObjectItemContent(SourceCode.Workflow.Design.SmartObjectFieldPart part)
        {
            List<Return> returnValues = part.GetSelectedReturn;
            if(returnValues.Count == 1)
            {
                string[] returnPropertyName = returnValues[0].Name.Split('.');
                if (string.Compare(returnPropertyName[1], "Content", true) == 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Every part must pass the rule for its kind; a failing part does not stop the loop, it
        /// only clears the result. Literal text must pass IsNumber, data fields must be Integer,
        /// Long, Decimal or Double, and each selected SmartObject return must be Number or
        /// Autonumber. XML parts are skipped, function parts must return a 32- or 64-bit integer,
        /// and any other part kind fails. A field with no parts gives false.
        /// </summary>
        public static bool IsIntegerTypeField(SourceCode.Workflow.Authoring.K2Field Input)
        {
            bool returnValue = true;
            if (Input.Parts.Count == 0)
            {
                returnValue = false;
            }
            else
            {
                foreach (K2FieldPart part in Input.Parts)
                {
                    if (part is ValueTypePart)
                    {
                        if (!IsNumber((part as ValueTypePart).DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                    else if (part is DataFieldPart)
                    {
                        if (!IsNumericDataType((part as DataFieldPart).Type))
                        {
                            returnValue = false;
                        }
                    }
                    else if (part is SmartObjectFieldPart)
                    {
                        foreach (Return smoArg in (part as SmartObjectFieldPart).GetSelectedReturn)
                        {
                            SourceCode.SmartObjects.Client.PropertyType type = (SourceCode.SmartObjects.Client.PropertyType)System.Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), smoArg.Type);
                            if (type != SourceCode.SmartObjects.Client.PropertyType.Number && type != SourceCode.SmartObjects.Client.PropertyType.Autonumber)
                            {
                                returnValue = false;
                            }
                        }
                    }
                    else if (part is XmlFieldPart)
                    {
                        continue;
                    }
                    else if (part is FunctionFieldPart)
                    {
                        FunctionFieldPart functionPart = part as FunctionFieldPart;
                        // Int32 and int are the same type, so this test allows Int32 or Int64
                        // return types.
                        if (functionPart.ReturnType != typeof(Int32) && functionPart.ReturnType != typeof(int) && functionPart.ReturnType != typeof(Int64))
                        {
                            returnValue = false;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }
        #endregion

        #region Integrity / Misc
        /// <summary>
        /// The fields must have the same number of parts. When both hold a single literal part,
        /// their texts are compared ignoring case. Otherwise the parts are compared pairwise in
        /// order by exact runtime type and case-sensitive Text, so "Ab" and "ab" literals mixed
        /// with other parts do not match. Two fields with no parts match.
        /// </summary>
        public static bool IsMatchingK2Fields(K2Field field1, K2Field field2)
        {
            if (field1.Parts.Count.Equals(field2.Parts.Count))
            {
                int index = 0;
                // field2.Parts[0] is read only after the counts are found equal and field1 has
                // exactly one part, so field2 also has one.
                if (field1.Parts.Count.Equals(1) && field1.Parts[0].GetType().Equals(typeof(ValueTypePart)) && field2.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                {
                    if (field1.DesignTimeValue.ToUpper().Equals(field2.DesignTimeValue.ToUpper()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                foreach (SourceCode.Workflow.Authoring.K2FieldPart field1Part in field1.Parts)
                {
                    if (field1Part.GetType().Equals(field2.Parts[index].GetType()) && field1Part.Text.Equals(field2.Parts[index].Text))
                    {
                        index++;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A blank or whitespace-only name is rejected before ValidateName is called. A
        /// DuplicateNameException maps to the duplicate-name resource text, and any other exception
        /// passes its own message through. errmessage is set on every path and is empty on success.
        /// </summary>
        public static bool IsValidK2ObjectName(K2Object k2object, string newvalue, out string errmessage)
        {
            bool isValid = true;
            if (newvalue.Trim() != "")
            {
                errmessage = string.Empty;
                try
                {
                    k2object.ValidateName(newvalue);
                }
                catch (DuplicateNameException)
                {
                    errmessage = ValidationResources.K2ObjectNameDuplicate;
                    isValid = false;
                }
                catch (Exception ex)
                {
                    errmessage = ex.Message;
                    isValid = false;
                }
            }
            else
            {
                errmessage = ValidationResources.K2ObjectNameEmpty;
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Same flow as IsValidK2ObjectName but calls ValidateDisplayName. A duplicate display name
        /// reports the same name-duplicate message.
        /// </summary>
        public static bool IsValidK2ObjectDisplayName(K2Object k2object, string newvalue, out string errmessage)
        {
            bool isValid = true;
            if (newvalue.Trim() != "")
            {
                errmessage = string.Empty;
                try
                {
                    k2object.ValidateDisplayName(newvalue);
                }
                catch (DuplicateNameException)
                {
                    errmessage = ValidationResources.K2ObjectNameDuplicate;
                    isValid = false;
                }
                catch (Exception ex)
                {
                    errmessage = ex.Message;
                    isValid = false;
                }
            }
            else
            {
                errmessage = ValidationResources.K2ObjectNameEmpty;
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        ///	Checks if the K2TextBox value length not exceed Char Count Value of the control
        /// </summary>
        public static bool IsValidCharCount(K2TextBox textBox, int allowedCharCount)
        {
            // Only literal parts are copied into a scratch field, so parts resolved later add
            // nothing to the measured length. The limit compared is allowedCharCount + 2. For
            // example, an allowed count of 10 passes 12 characters and fails 13.
            K2Field original = GetK2TextBoxField(textBox);
            K2Field copy = new K2Field();
            foreach (K2FieldPart part in original.Parts)
            {
                if (part.GetType().Equals(typeof(ValueTypePart)))
                {
                    copy.Parts.Add(part);
                }
            }
            if (copy.DesignTimeValue.Length > (allowedCharCount + 2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The part's XPath must be one character long and the process XML field must carry
        /// metadata. That metadata is parsed, and the Type attribute of a root element named Items
        /// is read. Only the listed values (ignoring case) or an empty value go on; any other value
        /// gives false. Then itemTypes is scanned: a File entry sets one flag, and an entry whose
        /// name equals Type exactly, or an empty Type, sets the other. The result is true as soon
        /// as both flags are set. Any exception gives false.
        /// </summary>
        public static bool IsValidSPIntegrationField(SourceCode.Workflow.Authoring.Process process, SourceCode.Workflow.Design.XmlFieldPart xmlFieldPart, params ItemTypes[] itemTypes)
        {
            try
            {
                bool returnValue = false;
                bool hasItemType = false;
                bool isFile = false;
                if (xmlFieldPart.XPath.Length.Equals(1) && process.XmlFields[xmlFieldPart.XmlFieldName].MetaData.Length != 0)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, loading the document does not fetch external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.LoadXml(process.XmlFields[xmlFieldPart.XmlFieldName].MetaData);
                    // This path is relative to the document node, so it finds the element only
                    // when Items is the root element.
                    XmlNode node = doc.SelectSingleNode("Items");
                    if (node != null)
                    {
                        XmlAttribute attrib = node.Attributes["Type"];
                        if (attrib != null)
                        {
                            switch (attrib.Value.ToUpper())
                            {
                                case "PAGES":
                                case "DOCUMENTS":
                                case "LISTITEMS":
                                case "RECORDS":
                                case "":
                                    returnValue = true;
                                    break;
                                default:
                                    return false;
                            }

                            if (returnValue)
                            {
                                foreach (ItemTypes itemType in itemTypes)
                                {
                                    if (itemType == ItemTypes.File)
                                    {
                                        if (attrib.Value == string.Empty)
                                        {
                                            isFile = true;
                                        }
                                        else if (attrib.Value != string.Empty)
                                        {
                                            isFile = true;
                                        }
                                    }
                                    else if (attrib.Value != string.Empty && itemType.ToString() == attrib.Value)
                                    {
                                        hasItemType = true;
                                    }
                                    else if (attrib.Value == string.Empty)
                                    {
                                        hasItemType = true;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    if (hasItemType && isFile)
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// An XPath of at most one character counts as the root, including an empty XPath.
        /// </summary>
        public static bool IsXmlRootNode(XmlFieldPart xmlFieldPart)
        {
            if (xmlFieldPart.XPath.Length > 1)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region String Validation
        /// <summary>
        /// True when the pattern matches anywhere in the text, not only the whole of it.
        /// </summary>
        public static bool EvaluateExpression(Regex regex, string expression)
        {
            return regex.Match(expression).Success;
        }

        /// <summary>
        /// True means the text is not acceptable: it holds at least one listed character, such as
        /// '@', ':', '&amp;' or '='. Each entry is a one-character pattern, escaped where the
        /// character is a regex metacharacter, so each is matched literally. An empty string gives
        /// false.
        /// </summary>
        public static bool EvaluateExpression(string expression)
        {
            string[] regularExpressions = { @"\\", ":", @"\?", "<", ">", @"\|", "\"", "#", "{", "}", "%", "&", ",", "!", "@", @"\^", @"\(", @"\)", @"\+", "=", ";" };

            string compare = expression;
            foreach (string value in regularExpressions)
            {
                Regex expressionEvaluator = new Regex(value, RegexOptions.IgnoreCase);
                if (expressionEvaluator.Match(compare).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result has the opposite sense to the one-argument overload: true means the whole
        /// expression, at least one character long, matches the permitted-character pattern. The
        /// caller's options, such as IgnoreCase, are passed to that pattern.
        /// </summary>
        public static bool EvaluateExpression(string expression, RegexOptions options)
        {
            string[] regularExpressions = { @"\\", ":", @"\*", @"\?", "<", ">", @"\|", "\"", "#", "{", "}", "%", "&", ",", "!", "@", @"\^", @"\(", @"\)", @"\+", "=", ";" };

            Regex expressionEvaluator = new Regex(@"^[a-zA-Z0-9]*[a-zA-Z0-9\s\\;,@`~!#$%^&amp;()_-{}'.]+$", options);
            return expressionEvaluator.Match(expression).Success;
        }

        /// <summary>
        /// Same check as EvaluateExpression(string) without '@', so address text is not flagged for
        /// its at-sign. True still means a forbidden character was found.
        /// </summary>
        public static bool EvaluateEmailExpression(string expression)
        {
            string[] regularExpressions = { @"\\", ":", @"\?", "<", ">", @"\|", "\"", "#", "{", "}", "%", "&", ",", "!", @"\^", @"\(", @"\)", @"\+", "=", ";" };

            string compare = expression;
            foreach (string value in regularExpressions)
            {
                Regex expressionEvaluator = new Regex(value, RegexOptions.IgnoreCase);
                if (expressionEvaluator.Match(compare).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for text that is empty, starts with '_', ends with '.' or contains "..".
        /// Otherwise it returns true when the text holds '*', '"', '&lt;', '&gt;', '{' or '}'.
        /// IsUrl passes Uri.Query here, which is empty when there is no query, so a URL with no
        /// query string is not flagged.
        /// </summary>
        public static bool EvaluateUrlQueryStringExpression(string expression)
        {
            string[] regularExpressions = { @"\*", "\"", "<", ">", @"\{", @"\}" };
            if (expression.Length == 0 || expression.StartsWith("_") || expression.EndsWith(".") || expression.IndexOf("..") != -1)
            {
                return false;
            }

            foreach (string value in regularExpressions)
            {
                Regex expressionEvaluator = new Regex(value.ToString(), RegexOptions.IgnoreCase);
                if (expressionEvaluator.Match(expression).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The length test combined with the contains test means the whole scheme must be exactly
        /// "http" or "https", ignoring case.
        /// </summary>
        public static bool EvaluateUrlSchemeExpression(string expression)
        {
            if (expression.Length == 4 && expression.ToUpper().IndexOf("HTTP") != -1)
            {
                return true;
            }
            if (expression.Length == 5 && expression.ToUpper().IndexOf("HTTPS") != -1)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Filename / Path

        /// <summary>
        /// For each literal part, the field's combined design-time text is checked with the string
        /// overload, and the first failure returns with its message. A field with no literal parts
        /// passes.
        /// </summary>
        public static bool IsFileName(K2Field Input, out string errmessage)
        {
            errmessage = string.Empty;
            foreach (K2FieldPart fieldpart in Input.Parts)
            {
                 if (fieldpart is ValueTypePart)
                 {
                     if (!IsFileName(Input.DesignTimeValue, out errmessage))
                     {
                         return false;
                     }
                 }
            }
            return true;
        }

        /// <summary>
        /// An empty name fails with the empty-value message. At the first invalid file-name
        /// character found, the message becomes the resource text followed by every invalid
        /// character with a code from 33 to 126, so the user sees the printable characters that are
        /// not allowed.
        /// </summary>
        public static bool IsFileName(string Input, out string errmessage)
        {
            errmessage = string.Empty;
            if (Input.Length == 0)
            {
                errmessage = SPSharedResources.errorEmptyValue;
                return false;
            }
            foreach (char invalidchar in Path.GetInvalidFileNameChars())
            {
                if (Input.IndexOf(invalidchar) > -1)
                {
                    errmessage = ValidationResources.InvalidCharactersFilenameFolder;
                    foreach (char validchar in Path.GetInvalidFileNameChars())
                    {
                        int validcharval = (int)validchar;
                        if (validcharval > 32 && validcharval < 127)
                        {
                            string invalid = Convert.ToString((char)validcharval);
                            errmessage += Convert.ToString(validchar);
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When includeWildCard is true, the '*' branch does nothing, so '*' is let through while
        /// every other invalid character is still rejected with the same message as the
        /// two-argument overload.
        /// </summary>
        public static bool IsFileName(string Input, bool includeWildCard, out string errmessage)
        {
            errmessage = string.Empty;
            if (Input.Length == 0)
            {
                errmessage = SPSharedResources.errorEmptyValue;
                return false;
            }
            foreach (char invalidchar in Path.GetInvalidFileNameChars())
            {
                if (includeWildCard && Convert.ToString(invalidchar) == "*")
                {
                    if (Input.IndexOf(invalidchar) > -1)
                    {
                    }
                }
                else if (Input.IndexOf(invalidchar) > -1)
                {
                    errmessage = ValidationResources.InvalidCharactersFilenameFolder;
                    foreach (char validchar in Path.GetInvalidFileNameChars())
                    {
                        int validcharval = (int)validchar;
                        if (validcharval > 32 && validcharval < 127)
                        {
                            string invalid = Convert.ToString((char)validcharval);
                            errmessage += Convert.ToString(validchar);
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors IsFileName(K2Field): each literal part triggers a check of the whole field's
        /// text with the string overload, and a field with no literal parts passes.
        /// </summary>
        public static bool IsPath(K2Field Input, out string errmessage)
        {
            errmessage = string.Empty;
            foreach (K2FieldPart fieldpart in Input.Parts)
            {
                if (fieldpart is ValueTypePart)
                {
                    if (!IsPath(Input.DesignTimeValue, out errmessage))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Invalid path characters are rejected first, with the printable list appended to the
        /// message. The remainder is then stripped of directory, alternate and volume separators
        /// and checked as a file name. On Windows, "C:\Temp\a.txt" becomes "CTempa.txt" before that
        /// check. An empty path, or one made only of separators, ends up empty and fails with the
        /// empty-value message.
        /// </summary>
        public static bool IsPath(string Input, out string errmessage)
        {
            errmessage = string.Empty;
            string test = Input;

            foreach (char invalidchar in Path.GetInvalidPathChars())
            {
                if (Input.IndexOf(invalidchar) > -1)
                {
                    errmessage = ValidationResources.InvalidCharactersFilenameFolder;
                    foreach (char validchar in Path.GetInvalidPathChars())
                    {
                        int validcharval = (int)validchar;
                        if (validcharval > 32 && validcharval < 127)
                        {
                            string invalid = Convert.ToString((char)validcharval);
                            errmessage += Convert.ToString(validchar);
                        }
                    }
                    return false;
                }
                else
                {
                    test = test.Replace(invalidchar.ToString(), string.Empty);
                }
            }
            // Remvoe Directory Seperator
            test = test.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
            // Alt Seperator
            test = test.Replace(Path.AltDirectorySeparatorChar.ToString(), string.Empty);
            // Volume Seperator
            test = test.Replace(Path.VolumeSeparatorChar.ToString(), string.Empty);

            return IsFileName(test, out errmessage);
        }
        #endregion
        #region URl
        /// <summary>
        /// Delegates to the K2Field overload, which validates literal-only text and accepts mixed
        /// fields.
        /// </summary>
        static public bool IsUrl(K2TextBox Input)
        {
            return IsUrl(GetK2TextBoxField(Input));
        }

        static public bool IsUrl(K2Field Input)
        {
            return IsUrl(Input, true);
        }

        /// <summary>
        /// A field holding any non-literal part is accepted without checking; only fields made
        /// entirely of literal text are parsed as URLs.
        /// </summary>
        static public bool IsUrl(K2Field Input, bool format)
        {
            if (IsValuePartTypeField(Input))
            {
                return IsUrl(Input.DesignTimeValue, format);
            }
            return true;
        }

        static public bool IsUrl(string Input)
        {
            return IsUrl(Input, true);
        }

        /// <summary>
        /// The Authoring data types treated as numeric for data-field parts: Integer, Long, Decimal
        /// and Double.
        /// </summary>
        static bool IsNumericDataType(SourceCode.Workflow.Authoring.DataTypes type)
        {
            return type == SourceCode.Workflow.Authoring.DataTypes.Integer || type == SourceCode.Workflow.Authoring.DataTypes.Long
                || type == SourceCode.Workflow.Authoring.DataTypes.Decimal || type == SourceCode.Workflow.Authoring.DataTypes.Double;
        }

        static public bool IsUrl(string Input, bool format)
        {
            if (Input.Length == 0 || Input.Length > 260)
            {
                return false;
            }

            try
            {
                string compare = Input;
                Uri url = new Uri(compare);
                if (SharePointValidation.EvaluateSharePointSiteExpression(url.Host))
                {
                    return false;
                }
                if (!EvaluateUrlSchemeExpression(url.Scheme))
                {
                    return false;
                }
                if (EvaluateUrlQueryStringExpression(url.Query))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        #region Email Validation
        /// <summary>
        /// Splits a mixed field into one field per segment at each delimiter inside literal parts.
        /// Non-literal parts stay in the segment where they appear, and empty pieces are dropped
        /// while still closing a segment. With ';', the parts [literal "x;", data D, literal ";y"]
        /// become three fields: {x}, {D} and {y}.
        /// </summary>
        private static K2Field[] SplitK2Field(K2Field field, char delimeter)
        {

            List<K2Field> ov = new List<K2Field>();
            K2Field curK2 = new K2Field();

            foreach (K2FieldPart part in field.Parts)
            {
                if (part is ValueTypePart)
                {
                    var _controlPartValue = (part as ValueTypePart).DesignTimeValue;

                    if (_controlPartValue.Contains(delimeter.ToString()))
                    {
                        var pieces = _controlPartValue.Split(delimeter);
                        ValueTypePart[] parts = new ValueTypePart[pieces.Length];
                        for (int i = 0; i < pieces.Length; i++)
                            parts[i] = new ValueTypePart(pieces[i]);

                        if (parts.Length >= 1)
                        {
                            if(parts[0].DesignTimeValue.Length>0)
                                curK2.Parts.Add(parts[0]);
                            ov.Add(curK2);
                            curK2 = new K2Field();
                        }

                        //since we have already added the 1 item from the array let the next loop start 
                        // off with # 2
                        for (int i = 1; i < parts.Length - 1; i++)
                        {
                            // Each middle piece becomes a field of its own, and an empty middle
                            // piece still adds a field with no parts.
                            if (parts[i].DesignTimeValue.Length > 0)
                                curK2.Parts.Add(parts[i]);
                            ov.Add(curK2);
                            curK2 = new K2Field();
                        }

                        // The last piece opens the next segment, so non-literal parts that follow
                        // it join the same field.
                        if (parts.Length > 1 && parts[parts.Length - 1].DesignTimeValue.Length > 0)
                            curK2.Parts.Add(parts[parts.Length - 1]);
                    }
                    else
                    {
                        curK2.Parts.Add(new ValueTypePart(_controlPartValue));
                    }
                }
                else
                {
                    curK2.Parts.Add(part);
                }

            }
            // A trailing segment is added only if it has parts, so text ending in the delimiter
            // adds no empty last field.
            if (curK2.Parts.Count > 0)
                ov.Add(curK2);
            return ov.ToArray();
        }

        /// <summary>
        /// Tests value to see if it contains a semei colon and checks if its valid
        /// </summary>
        static public bool IsEmail(K2TextBox Input)
        {
            return IsEmail(GetK2TextBoxField(Input));
        }
        /// <summary>
        /// Tests value to see if it contains a semei colon and checks if its valid
        /// </summary>
        static public bool IsEmail(K2Field Input)
        {
            // A literal-only field is checked as one string, which may itself hold several
            // ';'-separated addresses. Otherwise the field is split on ';'. A literal-only segment
            // fails only if its trimmed text is non-blank and not a valid address. A mixed segment
            // fails only when it holds a list-type SmartObject part together with any other part.
            // Other dynamic parts are accepted.
            if (IsValuePartTypeField(Input))
            {
                return IsEmail(Input.DesignTimeValue);
            }

            K2Field[] values = SplitK2Field(Input, ';');

            foreach (K2Field value in values)
            {
                if (IsValuePartTypeField(value))
                {
                    if (!String.IsNullOrEmpty(value.DesignTimeValue.Trim()) && !IsEmail(value.DesignTimeValue.Trim()))
                    {
                        return false;
                    }
                }
                else
                {
                    foreach (var part in value.Parts)
                    {
                        if (part is SmartObjectFieldPart && (part as SmartObjectFieldPart).IsList &&
                            value.Parts.Count > 1)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Tests value to see if it contains a semei colon and checks if its valid
        /// </summary>
        static public bool IsEmail(string Input)
        {
            // The pattern requires a local part ending in a letter or digit, then '@', then a
            // domain with at least one dot, then a final label of letters (dots may appear inside)
            // that is at least two characters long.
            Regex validator = new Regex(@"^(([a-zA-Z])|([\w\.-]))*[a-zA-Z0-9]@(([a-zA-Z0-9])|([\w\.-]))*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");
            // Pieces between semicolons are not trimmed, so a space after ';' or a trailing ';'
            // yields a piece that fails the pattern, and the whole value is rejected.
            if (Input.IndexOf(";") != -1)
            {
                string[] emails = Input.Split(';');
                foreach (string email in emails)
                {
                    // A true result here means a forbidden character such as ',' or '<' is
                    // present, so the piece is rejected before the pattern is tried.
                    if (EvaluateEmailExpression(email))
                    {
                        return false;
                    }
                    if (!validator.IsMatch(email))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (EvaluateEmailExpression(Input))
                {
                    return false;
                }
                return validator.IsMatch(Input);
            }
            return true;
        }

        /// <summary>
        /// A K2Field with no ValueType is unwrapped only when it holds exactly one part; otherwise
        /// the result is false. A typed part passes only when its ValueType is string.
        /// </summary>
        public static bool IsStringType(SourceCode.Workflow.Authoring.K2FieldPart part)
        {
            SourceCode.Workflow.Authoring.K2FieldPart test = part;
            if (part is SourceCode.Workflow.Authoring.K2Field && part.ValueType == null)
            {
                SourceCode.Workflow.Authoring.K2Field field = part as SourceCode.Workflow.Authoring.K2Field;
                if (field.Parts.Count != 1)
                    return false;
                else
                    test = field.Parts[0];
            }

            if (test != null && test is SourceCode.Workflow.Design.ValueTypePart)
            {
                return IsEmail((test as SourceCode.Workflow.Design.ValueTypePart).DesignTimeValue);
            }

            if (test.ValueType == typeof(string))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Type
        /// <summary>
        /// DateTime.Parse uses the current culture, so the same text can pass on one machine and
        /// fail on another. A null or unparseable value throws and is reported as false.
        /// </summary>
        static public bool IsDate(string Input)
        {
            try
            {
                DateTime convert = DateTime.Parse(Input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ASPX, ASP and HTML are case-insensitive suffix tests, so "page.aspx" fails under ASP and
        /// ".htm" fails under HTML. ANY builds a FileInfo and passes any non-empty extension.
        /// </summary>
        static public bool IsMimeType(string Input, MimeType Mime)
        {
            FileInfo i = null;
            switch (Mime)
            {
                case MimeType.ASPX:
                    if (Input.ToUpper().EndsWith(".ASPX"))
                    {
                        return true;
                    }
                    break;
                case MimeType.ASP:
                    if (Input.ToUpper().EndsWith(".ASP"))
                    {
                        return true;
                    }
                    break;
                case MimeType.HTML:
                    if (Input.ToUpper().EndsWith(".HTML"))
                    {
                        return true;
                    }
                    break;
                case MimeType.ANY:
                    i = new FileInfo(Input);
                    if (i.Extension.Length > 0)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Tests if data is a match for the given Type. Returns error string and true/false
        /// </summary>
        static public bool IsType(object Input, TypeCode TypeCode, out string Error)
        {
            // Maps the TypeCode to its System type and to a matching resource message. Error is
            // always set to that message, even when the conversion succeeds, so callers should
            // read it only on false. For example, "42" with Int32 converts and gives true, while
            // "4.2" throws FormatException and gives false. TypeCode.Empty leaves the type null,
            // so ChangeType throws and the result is false.
            Type typecode = null;
            string error = SPSharedResources.errorUnknownType;
            switch (TypeCode)
            {
                case TypeCode.Boolean:
                    typecode = Type.GetType("System.Boolean");
                    error = SPSharedResources.errorTypeSystemBoolean;
                    break;
                case TypeCode.Byte:
                    typecode = Type.GetType("System.Byte");
                    error = SPSharedResources.errorTypeSystemByte;
                    break;
                case TypeCode.Char:
                    typecode = Type.GetType("System.Char");
                    error = SPSharedResources.errorTypeSystemChar;
                    break;
                case TypeCode.DBNull:
                    typecode = Type.GetType("System.DBNull");
                    error = SPSharedResources.errorTypeSystemDBNull;
                    break;
                case TypeCode.DateTime:
                    typecode = Type.GetType("System.DateTime");
                    error = SPSharedResources.errorTypeSystemDateTime;
                    break;
                case TypeCode.Decimal:
                    typecode = Type.GetType("System.Decimal");
                    error = SPSharedResources.errorTypeSystemDecimal;
                    break;
                case TypeCode.Double:
                    typecode = Type.GetType("System.Double");
                    error = SPSharedResources.errorTypeSystemDouble;
                    break;
                case TypeCode.Empty:
                    error = SPSharedResources.errorTypeEmpty;
                    break;
                case TypeCode.Int16:
                    typecode = Type.GetType("System.Int16");
                    error = SPSharedResources.errorTypeSystemInt16;
                    break;
                case TypeCode.Int32:
                    typecode = Type.GetType("System.Int32");
                    error = SPSharedResources.errorTypeSystemInt32;
                    break;
                case TypeCode.Int64:
                    typecode = Type.GetType("System.Int64");
                    error = SPSharedResources.errorTypeSystemInt64;
                    break;
                case TypeCode.Object:
                    typecode = Type.GetType("System.Object");
                    error = SPSharedResources.errorTypeSystemObject;
                    break;
                case TypeCode.SByte:
                    typecode = Type.GetType("System.SByte");
                    error = SPSharedResources.errorTypeSystemSByte;
                    break;
                case TypeCode.Single:
                    typecode = Type.GetType("System.Single");
                    error = SPSharedResources.errorTypeSystemSingle;
                    break;
                case TypeCode.String:
                    typecode = Type.GetType("System.String");
                    error = SPSharedResources.errorTypeSystemString;
                    break;
                case TypeCode.UInt16:
                    typecode = Type.GetType("System.UInt16");
                    error = SPSharedResources.errorTypeSystemUInt16;
                    break;
                case TypeCode.UInt32:
                    typecode = Type.GetType("System.UInt32");
                    error = SPSharedResources.errorTypeSystemUInt32;
                    break;
                case TypeCode.UInt64:
                    typecode = Type.GetType("System.UInt64");
                    error = SPSharedResources.errorTypeSystemUInt64;
                    break;
            }
            Error = error;
            try
            {
                // Convert.ChangeType uses the current culture for string input. Every exception is
                // swallowed by the empty catch and falls through to false.
                Input = Convert.ChangeType(Input, typecode);
                if (Input.GetType().Equals(typecode))
                {
                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// True when every part is a ValueTypePart, which includes a field with no parts at all.
        /// Callers that need non-empty input check the count separately, as IsEmpty does.
        /// </summary>
        public static bool IsValuePartTypeField(K2Field Input)
        {
            bool retVal = true;
            foreach (var part in Input.Parts)
            {
                if (!(part is ValueTypePart))
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// True only for a field made of exactly one user part.
        /// </summary>
        public static bool IsUserPartTypeField(K2Field value)
        {
            if (value.Parts.Count == 1 && value.Parts[0] is UserFieldPart)
                return true;
            return false;
        }

        #endregion

        #region XML
        /// <summary>
        /// Both out messages are always empty. The field's design-time text is parsed as XML, and
        /// an XmlException from malformed text is not caught here.
        /// </summary>
        public static bool IsXmlComplexType(K2Field xmlNode, out string errorMessage, out string exceptionMessage)
        {
            errorMessage = string.Empty;
            exceptionMessage = string.Empty;
            return IsXmlComplexType(xmlNode.DesignTimeValue);
        }

        /// <summary>
        /// Any child node of the root counts, text included. "&lt;a&gt;x&lt;/a&gt;" gives true and
        /// "&lt;a/&gt;" gives false.
        /// </summary>
        public static bool IsXmlComplexType(string xmlNode)
        {
            bool returnValue = false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlNode);
            XmlNode root = doc.DocumentElement;
            if (root.HasChildNodes)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// The embedded schema resource and the text stored in the process XML field's SchemaURI
        /// are both parsed and their OuterXml compared. Formatting whitespace dropped by LoadXml
        /// does not matter, but attribute order and prefixes do. A missing field or text that
        /// cannot be parsed gives false.
        /// </summary>
        public static bool EvaluateXmlFieldPartWithSchema(SourceCode.Workflow.Authoring.Process process, SourceCode.Workflow.Design.XmlFieldPart xmlFieldPart, string schemaFile)
        {
            XmlDocument xsdDoc1 = new XmlDocument();
            XmlDocument xsdDoc2 = new XmlDocument();
            xsdDoc1.XmlResolver = null;
            xsdDoc2.XmlResolver = null;
            try
            {
                xsdDoc1.LoadXml(SourceCode.Workflow.Design.SharePoint.ProcessFields.StaticClass.GetEmbeddedResource(schemaFile));
                xsdDoc2.LoadXml(process.XmlFields[xmlFieldPart.XmlFieldName].SchemaURI);

                if (xsdDoc1.OuterXml.Equals(xsdDoc2.OuterXml))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                xsdDoc1 = null;
                xsdDoc2 = null;
            }
            return false;
        }
        
        /// <summary>
        /// Same comparison as the Process overload, but reads the schema text from the activity's
        /// XML fields.
        /// </summary>
        public static bool EvaluateXmlFieldPartWithSchema(SourceCode.Workflow.Authoring.Activity activity, SourceCode.Workflow.Design.XmlFieldPart xmlFieldPart, string schemaFile)
        {
           XmlDocument xsdDoc1 = new XmlDocument();
            XmlDocument xsdDoc2 = new XmlDocument();
            xsdDoc1.XmlResolver = null;
            xsdDoc2.XmlResolver = null;
            try
            {
                xsdDoc1.LoadXml(SourceCode.Workflow.Design.SharePoint.ProcessFields.StaticClass.GetEmbeddedResource(schemaFile));
                xsdDoc2.LoadXml(activity.XmlFields[xmlFieldPart.XmlFieldName].SchemaURI);

                if (xsdDoc1.OuterXml.Equals(xsdDoc2.OuterXml))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                xsdDoc1 = null;
                xsdDoc2 = null;
            }
            return false;
        }

        /// <summary>
        /// Both file names must have an extension, or an exception is counted. The XML and XSD text
        /// are then written to those paths, replacing existing files. Validation reads MyXml
        /// through an in-memory copy, not the files. Each failure adds to the shared static
        /// counters, and the returned value is the running total, not this run's count.
        /// </summary>
        public static int EvaluateXMLWithXSD(XmlDocument MyXml, string XML, string XMLFile, string XSD, string XSDFile)
        {
            try
            {
                FileInfo f = new FileInfo(XMLFile);
                if (f.Extension.Length == 0)
                {
                    throw new Exception(SPSharedResources.errorXMLFileNameInvalid);
                }

                f = new FileInfo(XSDFile);
                if (f.Extension.Length == 0)
                {
                    throw new Exception(SPSharedResources.errorXSDFileNameInvalid);
                }

                if (File.Exists(XMLFile))
                {
                    File.Delete(XMLFile);
                }

                if (!File.Exists(XMLFile))
                {
                    StreamWriter x = File.CreateText(XMLFile);
                    x.Write(XML);
                    x.Close();
                }

                if (File.Exists(XSDFile))
                {
                    File.Delete(XSDFile);
                }

                if (!File.Exists(XSDFile))
                {
                    StreamWriter s = File.CreateText(XSDFile);
                    s.Write(XSD);
                    s.Close();
                }

                // The document is saved to memory and rewound to position 0 so the validating
                // reader starts at the beginning.
                Stream docStream = new MemoryStream();
                MyXml.Save(docStream);
                docStream.Position = 0;
                XmlTextReader xmlreader = new XmlTextReader(docStream);
                XmlValidatingReader valreader = new XmlValidatingReader(xmlreader);
                valreader.ValidationType = ValidationType.Schema;
                valreader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(XSDHandler);
                // Each Read advances validation. Problems go to XSDHandler through the event
                // instead of stopping the loop, so a document with several errors reports all of
                // them.
                while (valreader.Read())
                {
                    //loop through all elements of the XML to validate against the XSD
                }
                valreader.Close();
                return _XMLXSDErrorCount;
            }
            catch (Exception ex)
            {
                _XMLXSDErrorMessage.Append(ex.Message);
                _XMLXSDErrorMessage.Append("\r\n");
                _XMLXSDErrorCount++;
            }
            return _XMLXSDErrorCount;
        }

        /// <summary>
        /// Each validation event adds one line (its message, then the exception's message in
        /// brackets) and one to the shared count.
        /// </summary>
        static void XSDHandler(object sender, System.Xml.Schema.ValidationEventArgs ve)
        {
            _XMLXSDErrorMessage.Append(ve.Message);
            _XMLXSDErrorMessage.Append("[");
            _XMLXSDErrorMessage.Append(ve.Exception.Message);
            _XMLXSDErrorMessage.Append("]\r\n");
            _XMLXSDErrorCount++;
        }

        /// <summary>
        /// True if any part is an XML field part, even when other kinds of part are present.
        /// </summary>
        public static bool IsXmlField(K2Field Input)
        {
            foreach (K2FieldPart part in Input.Parts)
            {
                if (part is XmlFieldPart)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Formatting Statics

        /// <summary>
        /// A blank box returns null with an empty error, rather than an empty field, so callers
        /// must check for null.
        /// </summary>
        public static K2Field GetFormattedUri(K2TextBox sharePointSite, out string error)
        {
            error = string.Empty;
            if (sharePointSite.IsEmpty || IsEmpty(GetK2TextBoxField(sharePointSite)))
                return null;
            return GetFormattedUri(GetK2TextBoxField(sharePointSite), out error);
        }

        /// <summary>
        /// The parts go into a new field with the same parent. If the text contains ".ASPX", a
        /// literal-only value is cut at its last '/', so ".../sites/a/default.aspx" becomes
        /// ".../sites/a". A mixed field is left whole but flagged as not editable. A literal value
        /// without "HTTP" is rebuilt through UriBuilder. The final URL check overwrites error with
        /// the invalid-URL message when it fails.
        /// </summary>
        public static K2Field GetFormattedUri(K2Field sharePointSite, out string error)
        {
            K2Field returnUri = new K2Field(sharePointSite.Parent);
            error = string.Empty;
            returnUri.Parts.AddRange(sharePointSite.Parts.ToArray());

            // If a asp file remove any parts after the last '/'
            if (returnUri.DesignTimeValue.ToUpper().Contains(".ASPX"))
            {
                if (!IsValuePartTypeField(sharePointSite))
                {
                    error = SPSharedResources.errorFieldIsNotUserEditable;
                }
                else
                {
                    string value = returnUri.DesignTimeValue;
                    returnUri.Parts.Clear();
                    returnUri.Parts.Add(new ValueTypePart(value.Substring(0, value.LastIndexOf("/"))));
                }
            }

            // verify that uri is a valid uri and contains the http, if not try to convert it to a valid uri
            if (IsValuePartTypeField(sharePointSite) && returnUri.DesignTimeValue.ToUpper().IndexOf("HTTP") == -1)
            {
                UriBuilder testInput = new UriBuilder(returnUri.DesignTimeValue);
                if (testInput.ToString().ToUpper().IndexOf("HTTP") == -1 && testInput.ToString().IndexOf(":") != -1)
                {
                    returnUri.Parts.Clear();
                    returnUri.Parts.Add(new ValueTypePart("HTTP://" + testInput.ToString()));
                }
                else
                {
                    returnUri.Parts.Clear();
                    returnUri.Parts.Add(new ValueTypePart(testInput.ToString()));
                }
            }
            // Validation runs on the rewritten copy, not on the field as passed in.
            if (!IsUrl(returnUri))
            {
                error = SPSharedResources.errorInvalidURL;
            }
            return returnUri;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Builds a new field owned by the given field's parent that holds the box's parts; this
        /// overload is not called within this class.
        /// </summary>
        static private K2Field GetK2TextBoxField(K2TextBox K2, K2Field persistableField)
        {
            K2Field field = new K2Field(persistableField.Parent);
            field.Parts.AddRange(K2.K2Field.Parts.ToArray());
            return field;
        }

        /// <summary>
        /// Same as the previous overload, but the caller supplies the owning container directly.
        /// </summary>
        static private K2Field GetK2TextBoxField(K2TextBox K2, PersistableContainerObject persistableContainerObject)
        {
            K2Field field = new K2Field(persistableContainerObject);
            field.Parts.AddRange(K2.K2Field.Parts.ToArray());
            return field;
        }

        /// <summary>
        /// The new field's parent is the WizardDefinition of the box's PluginContext, which must be
        /// a Process, Activity or Event; anything else throws InvalidOperationException. The
        /// K2TextBox overloads in this class call it, except when GetFormattedUri returns early for
        /// an empty box.
        /// </summary>
        static private K2Field GetK2TextBoxField(K2TextBox K2)
        {
            K2Field field;
            if (K2.PluginContext is SourceCode.Workflow.Authoring.Process)
            {
                field = new K2Field((K2.PluginContext as SourceCode.Workflow.Authoring.Process).WizardDefinition);
            }
            else if (K2.PluginContext is Activity)
            {
                field = new K2Field((K2.PluginContext as Activity).WizardDefinition);
            }
            else if (K2.PluginContext is SourceCode.Workflow.Authoring.Event)
            {
                field = new K2Field((K2.PluginContext as SourceCode.Workflow.Authoring.Event).WizardDefinition);
            }
            else
            {
                throw new InvalidOperationException(SPSharedResources.errorK2TextBoxPlugInContextMissing);
            }

            // The parts are added to a new list, so adding or removing parts on the returned field
            // leaves the box's own part list unchanged.
            field.Parts.AddRange(K2.K2Field.Parts.ToArray());
            return field;
        }
        #endregion
    }

}
