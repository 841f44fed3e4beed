/*
 * Checks that chosen nodes in an XML file hold expected values, and writes those values when they
 * do not. OnLoad reads the file path, a semicolon-separated list of XPaths, a matching list of
 * values and an inError flag. OnValidate yields a failure (inError), a repairable warning (any
 * mismatch) or a success. OnRepair writes every value through SetXPathValue, saves the file and
 * validates again.
 */
using System;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Reflection;
using System.IO;
using System.Xml;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class XmlUpdates : Task
    {
        public bool InError { get; private set; }
        public string FilePath { get; private set; }
        public string XPaths { get; private set; }
        public string Values { get; private set; }
        public string WarningNote { get; private set; }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            // The inError attribute defaults to "false"; it is parsed only after the log line, so
            // an invalid value such as "yes" is logged before bool.Parse throws FormatException.
            var InErrorResolver = new Resolver(element.SelectSingleNode("@inError") as XmlAttribute, "false");
            FilePath = (string)new Resolver(element.SelectSingleNode("@filePath") as XmlAttribute);
            XPaths = (string)new Resolver(element.SelectSingleNode("@xPaths") as XmlAttribute);
            Values = (string)new Resolver(element.SelectSingleNode("@values") as XmlAttribute);
            WarningNote = (string)new Resolver(element.SelectSingleNode("@warningnote") as XmlAttribute);

            Log.Write($"{nameof(XmlUpdates)} Task OnLoad - input parameters: name: '{Title}', InError: '{InErrorResolver}', filePath: '{FilePath}', xPaths: '{XPaths}', values:'{Values}'");

            InError = bool.Parse((string)InErrorResolver);
        }

        protected override void OnValidate()
        {
            Log.WriteIndent("{0} OnValidate", Title);

            if(InError)
            {
                new MyResult(this, false);
            }
            else
            {
                if (!File.Exists(FilePath))
                {
                    throw new FileNotFoundException(nameof(FilePath));
                }

                if (string.IsNullOrWhiteSpace(XPaths))
                {
                    throw new ArgumentNullException(nameof(XPaths));
                }

                File.ReadAllText(FilePath);
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(FilePath);

                var xPaths = XPaths.Split(';');
                var escapeDoubleSemiColon = @"_ESC_DBL_SEMICOLON_";
                // A doubled semicolon stands for a literal semicolon in a value: e.g. "a;;b;c"
                // becomes "a_ESC_DBL_SEMICOLON_b;c", splits into two items, and each is restored
                // to "a;b" and "c" before use. XPaths have no such escape.
                var values = Values.Replace(@";;", escapeDoubleSemiColon).Split(';');
                // Each XPath pairs with the value at the same index, so both lists must have the
                // same count; e.g. "x;y" with "1" throws.
                if (xPaths.Length != values.Length)
                {
                    throw new InvalidOperationException($"There is a mismatch between the number of Xpaths items: '{xPaths.Length}' and the number of Value items: '{values.Length}'");
                }

                for (int i = 0; i < xPaths.Length; i++)
                {
                    Log.Write($"{nameof(OnValidate)} - checking xpath: '{xPaths[i]}' and expecting value '{values[i].Replace(escapeDoubleSemiColon, ";")}' in '{FilePath}'");
                    var testxPathValue = xmlDoc.SelectSingleNode(xPaths[i]);

                    Log.Write($"{nameof(OnValidate)} - xPath value found: '{testxPathValue?.Value}'");
                    // The comparison ignores case. XmlNode.Value is null for element nodes, so
                    // each XPath should select an attribute or text node; a missing node or an
                    // element never matches.
                    if (testxPathValue == null || !string.Equals(testxPathValue.Value, values[i].Replace(escapeDoubleSemiColon, ";"), StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Write($"{nameof(OnValidate)} - returning warning as xPath values don't match");
                        // The first mismatch ends the check with a null result, which MyResult
                        // treats as a repairable warning; later paths are not examined.
                        new MyResult(this, null);
                        return;
                    }
                }

                Log.Write("{0} settings have already been applied.", Title);
                new MyResult(this, true);
            }
        }

        internal static void SetXPathValue(XmlDocument doc, string xPath, string value)
        {
            if (string.IsNullOrWhiteSpace(xPath))
            {
                throw new ArgumentNullException(nameof(xPath));
            }

            if (xPath.StartsWith("/") && xPath.Length > 1)
            {
                xPath = xPath.Substring(1);
            }

            var xPathParts = xPath.Split('/');

            var xpath = string.Empty;
            // The walk starts at the document's parent, which XmlDocument leaves null, so the
            // first segment must already match the existing root element.
            var node = doc.ParentNode;
            foreach (var xpathPart in xPathParts)
            {
                xpath += "/" + xpathPart;

                var testNode = doc.SelectSingleNode(xpath);
                if (testNode == null)
                {
                    if (!xpathPart.StartsWith("@"))
                    {
                        var newNode = doc.CreateElement(xpathPart);
                        node.AppendChild(newNode);
                        node = newNode;
                    }
                    else
                    {
                        var attribute = doc.CreateAttribute(xpathPart.TrimStart('@'));
                        node.Attributes.Append(attribute);
                        node = attribute;
                    }
                }
                else
                {
                    node = testNode;
                }
            }
            // Attributes and text nodes take a value here; an element at the end of the path
            // throws InvalidOperationException when its Value is set.
            node.Value = value;
        }

        protected override void OnRepair()
        {
            Log.WriteIndent("Start Repair for {0}",Title);
            try
            {
                // Nothing is written for an item marked inError, and validation is not run again.
                if (InError)
                {
                    return;
                }

                if (!File.Exists(FilePath))
                {
                    throw new FileNotFoundException(nameof(FilePath));
                }

                if (string.IsNullOrWhiteSpace(XPaths))
                {
                    throw new ArgumentNullException(nameof(XPaths));
                }

                File.ReadAllText(FilePath);
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(FilePath);

                var xPaths = XPaths.Split(';');
                var escapeDoubleSemiColon = @"_ESC_DBL_SEMICOLON_";
                var values = Values.Replace(@";;", escapeDoubleSemiColon).Split(';');
                if (xPaths.Length != values.Length)
                {
                    throw new InvalidOperationException($"There is a mismatch between the number of Xpaths items: '{xPaths.Length}' and the number of Value items: '{values.Length}'");
                }

                for (int i = 0; i < xPaths.Length; i++)
                {
                    Log.Write($"{nameof(OnRepair)} - updating xpath: '{xPaths[i]}' with value '{values[i].Replace(escapeDoubleSemiColon, ";")}' in '{FilePath}'");
                    SetXPathValue(xmlDoc, xPaths[i], values[i].Replace(escapeDoubleSemiColon, ";"));
                }

                // The file is saved only after every path has been set, so an exception part-way
                // leaves the file on disk unchanged.
                xmlDoc.Save(FilePath);
            }
            catch (Exception ex)
            {
                // Any exception, including those from the checks above, is only logged; the method
                // then returns without validating again, so no new result is produced here.
                Log.Write("Exception trying to Repair task: {0}", ex.ToString());
                return;
            }
            Validate();
        }

        public class MyResult : Result
        {
            /// <summary>
            /// The nullable flag gives three states: true is success, false is failure and null is
            /// a warning, the only state that allows repair.
            /// </summary>
            public MyResult(Task parent, bool? success) : base(parent, success ?? false)
            {
                IsInformation = false;
                IsSuccess = success ?? false;
                IsFailure = success.HasValue && !success.Value;
                IsWarning = !success.HasValue;
                CanRepair = IsWarning;
                CanRepairAll = IsWarning;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                var parent = Parent as XmlUpdates;
                base.GenerateView(view);

                if (IsFailure)
                {
                    view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
                    view.CreateTextWithLinks((string)Parent.FailureNote);
                }
                else if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText("The settings have been applied.");
                }
                else
                {
                    view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
                    view.CreateTextWithLinks(parent.WarningNote);
                }
            }
        }
    }
}
