/*
 * Applies XML patch documents to target XML files. Run loads each registered patch, reads its
 * target path, loads that file, and merges the patch elements in that pass the filters into the
 * loaded target. PatchConfig finds the matching target element, ApplyPatchElement performs the
 * action, and ExecuteNodes recurses over the children, handing patch-namespace meta elements to
 * registered handlers. The shared _lastNode field is an insertion cursor that keeps added nodes in
 * patch order, so each nesting level saves and restores it. Variables are substituted into text
 * throughout, and failures are reported through ExceptionOccurred rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Install.IO
{
	public class PatchInformation
	{
		/// <summary>
		/// Run reports load, parse, patch and file failures here instead of throwing them.
		/// </summary>
		public event EventHandler<InstallExceptionEventArgs> ExceptionOccurred;

		public event EventHandler<FilenameEventArgs> PatchingFile;

		public static readonly XNamespace XmlPatch = "http://schemas.k2.com/2011/xml/patch";

		/// <summary>
		/// Static field initializers run before this body, so MetaNodes already exists even though
		/// it is declared below.
		/// </summary>
		static PatchInformation()
		{
			AddMetaNode(new CommentMetaNode());
			AddMetaNode(new AttributeMetaNode());
			AddMetaNode(new ValueOfNode());
			AddMetaNode(new CaseNode());
		}

		/// <summary>
		/// Maps the local name of a patch-namespace element to its handler; Add throws if two
		/// handlers share a name.
		/// </summary>
		private static readonly Dictionary<string, IMetaNode> MetaNodes = new Dictionary<string, IMetaNode>();

		/// <summary>
		/// Deferred loaders that Run invokes in order, so sources are read only when patching
		/// starts.
		/// </summary>
		private readonly List<Func<XDocument>> _patches = new List<Func<XDocument>>();

		private readonly List<Func<XElement, bool>> _filters = new List<Func<XElement, bool>>();
		private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

		/// <summary>
		/// Insertion cursor: new nodes go after it, or first in the container when it is null.
		/// </summary>
		private XNode _lastNode;

		private static void AddMetaNode(IMetaNode node)
		{
			MetaNodes.Add(node.LocalName, node);
		}

		public PatchInformation()
		{
		}

		/// <summary>
		/// Dispatches each item to the matching AddPatch overload; the index identifies the
		/// unsupported item in the exception.
		/// </summary>
		public PatchInformation(IEnumerable<object> patches)
		{
			int index = 0;
			foreach (object item in patches)
			{
				if (item is string)
					AddPatch((string)item);
				else if (item is Stream)
					AddPatch((Stream)item);
				else if (item is XmlReader)
					AddPatch((XmlReader)item);
				else if (item is TextReader)
					AddPatch((TextReader)item);
				else if (item is XDocument)
					AddPatch((XDocument)item);
				else
					throw new ArgumentOutOfRangeException($"patch[{index}]");

				index++;
			}
		}

		public PatchInformation(params object[] patches)
			: this((IEnumerable<object>)patches)
		{
		}

		/// <summary>
		/// Adds a patch from a filename.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public void AddPatch(string filename)
		{
			if (string.IsNullOrEmpty(filename))
				throw new ArgumentNullException("filename");

			AddPatch(() => XDocument.Load(filename));
		}

		/// <summary>
		/// Adds a patch from a stream.
		/// </summary>
		/// <param name="reader">The stream reader.</param>
		public void AddPatch(Stream reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			if (!reader.CanRead)
				throw new ArgumentOutOfRangeException("reader");

			// Disposing the StreamReader closes the stream, so this loader can produce the
			// document only once.
			AddPatch(() =>
			{
				using (StreamReader sr = new StreamReader(reader))
					return XDocument.Load(sr);
			});
		}

		/// <summary>
		/// Adds a patch from text reader.
		/// </summary>
		/// <param name="reader">The text reader.</param>
		public void AddPatch(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			AddPatch(() => XDocument.Load(reader));
		}

		/// <summary>
		/// Adds a patch from a XML reader.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		public void AddPatch(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			AddPatch(() => XDocument.Load(reader));
		}

		/// <summary>
		/// Adds a patch from XDocument.
		/// </summary>
		/// <param name="document">The XDocument.</param>
		public void AddPatch(XDocument document)
		{
			if (document == null)
				throw new ArgumentNullException("document");

			AddPatch(() => document);
		}

		/// <summary>
		/// Adds a patch from a XDocument creator.
		/// </summary>
		/// <param name="documentCreator">The XDocument creator.</param>
		public void AddPatch(Func<XDocument> documentCreator)
		{
			if (documentCreator == null)
				throw new ArgumentNullException("documentCreator");

			_patches.Add(documentCreator);
		}

		/// <summary>
		/// Adds a filter to select specific patches.
		/// </summary>
		/// <param name="patchFilter">The patch filter.</param>
		public void AddFilter(Func<XElement, bool> patchFilter)
		{
			if (patchFilter == null)
				throw new ArgumentNullException("patchFilter");

			_filters.Add(patchFilter);
		}

		/// <summary>
		/// Adds a version filter.
		/// </summary>
		/// <param name="product">The product name.</param>
		/// <param name="from">From version.</param>
		/// <param name="to">To version.</param>
		public void AddFilter(string product, Version from, Version to)
		{
			// Null bounds widen to the full version range.
			if (from == null)
				from = new Version(0, 0, 0, 0);
			if (to == null)
				to = new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);

			// The version attribute lists product:version pairs separated by semicolons, for
			// example Server:4.7;Client:2.1.
			string search = product + ":";

			_filters.Add(e =>
			{
				var attribValue = (string)e.Attribute("version");
				// A patch without a version attribute passes every version filter.
				if (attribValue == null)
					return true;
				foreach (var v in attribValue.Split(';'))
				{
					// Only the first pair for this product decides; when the product has no pair,
					// the patch is rejected.
					if (v.StartsWith(search, StringComparison.OrdinalIgnoreCase))
					{
						var version = new Version(v.Substring(search.Length));

						// Version's == compares values, so equal bounds require an exact match.
						// Otherwise the range excludes from and includes to: from 4.6 to 4.7
						// accepts 4.7 but not 4.6.
						if (from == to)
							return version == from;

						return VersionCompare(version, from) > 0 && VersionCompare(version, to) <= 0;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Adds a filter to only select some patches.
		/// </summary>
		/// <param name="patch">The patch with the match-target attribute.</param>
		public void AddMatchTargetFilter(XElement patch)
		{
			// The filter evaluates the match-target of whichever element it receives.
			_filters.Add(e => CheckPredicate(e, string.Empty));
		}

		/// <summary>
		/// Compares all four components in order; an unspecified Build or Revision is -1, so 4.7
		/// sorts below 4.7.0.
		/// </summary>
		private static int VersionCompare(Version a, Version b)
		{
			var result = a.Major.CompareTo(b.Major);
			if (result != 0)
				return result;
			result = a.Minor.CompareTo(b.Minor);
			if (result != 0)
				return result;
			result = a.Build.CompareTo(b.Build);
			if (result != 0)
				return result;
			result = a.Revision.CompareTo(b.Revision);
			return result;
		}

		/// <summary>
		/// Adds an variable to the install info instance
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <param name="variableValue">The variable value.</param>
		public void AddVariable(string variableName, string variableValue)
		{
			// Remove followed by Add makes a repeated name overwrite the earlier value.
			_variables.Remove(variableName);
			_variables.Add(variableName, variableValue);
		}

		/// <summary>
		/// Adds the variables.
		/// </summary>
		/// <param name="variables">The variables.</param>
		public void AddVariables(IEnumerable<KeyValuePair<string, string>> variables)
		{
			foreach (var kv in variables)
				AddVariable(kv.Key, kv.Value);
		}

		public void AddVariables(VariableStore.VariableCollection variables)
		{
			foreach (var kv in variables)
				AddVariable(kv.Name, kv.Value);
		}

		/// <summary>
		/// Run the XPatch Command
		/// </summary>
		public void Run()
		{
			// For each patch: load it, validate the root, load the target, apply the patch, then
			// replace the file by way of a .backup copy. A failing stage reports the error and
			// moves on to the next patch.
			foreach (var patch in _patches)
			{
				// Cursor state never carries over from the previous patch.
				_lastNode = null;

				XDocument patchDoc;
				try
				{
					patchDoc = patch();
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
					continue;
				}

				if (patchDoc.Root.Name.Namespace != XmlPatch)
				{
					RaiseErrorOccurred(new InvalidOperationException(XmlResources.InvalidRootElement));
					continue;
				}

				var targetFile = (string)patchDoc.Root.Attribute("target");
				if (targetFile == null)
				{
					RaiseErrorOccurred(new InvalidDataException(XmlResources.InvalidRootElement));
					continue;
				}

				targetFile = ApplyVariables(targetFile);

				var patchingFile = PatchingFile;
				if (patchingFile != null)
					patchingFile(this, new FilenameEventArgs(targetFile));

				XDocument doc;
				try
				{
					doc = XDocument.Load(targetFile);
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
					continue;
				}

				try
				{
					switch (patchDoc.Root.Name.LocalName)
					{
						// A patches root holds several patch elements, all applied to the same
						// loaded target.
						case "patches":
							ApplyPatches(patchDoc.Root, doc);
							break;
						case "patch":
							ApplyPatch(patchDoc.Root, doc);
							break;
						default:
							throw new InvalidOperationException(XmlResources.InvalidRootElement);
					}
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
					continue;
				}

				try
				{
					// The original file is moved aside before the save; if the save fails, the
					// .backup file is left in place with the previous content.
					if (File.Exists(targetFile + ".backup"))
						File.Delete(targetFile + ".backup");
					File.Move(targetFile, targetFile + ".backup");
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
				}

				try
				{
					doc.Save(targetFile);
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
					continue;
				}

				try
				{
					File.Delete(targetFile + ".backup");
				}
				catch (Exception ex)
				{
					RaiseErrorOccurred(ex);
				}
			}
		}

		private void ApplyPatches(XElement xElement, XDocument orig)
		{
			// A non-patch child throws, and Run reports it without saving anything for this
			// target.
			foreach (XElement e in xElement.Elements())
			{
				if (e.Name != XmlPatch + "patch")
					throw new InvalidOperationException(XmlResources.InvalidPatchElement);
				ApplyPatch(e, orig);
			}
		}

		/// <summary>
		/// Raises the exception raised event.
		/// </summary>
		/// <param name="ex"></param>
		private void RaiseErrorOccurred(Exception ex)
		{
			InstallExceptionEventArgs args = new InstallExceptionEventArgs(ex);
			var exceptionOccurred = ExceptionOccurred;
			if (exceptionOccurred != null)
				exceptionOccurred(this, args);
		}

		public string ApplyVariables(string input)
		{
			if (input == null)
				return null;
			// Replace handles every occurrence in one pass, so the loop repeats only when the
			// inserted value brings the key back. It stops after 21 passes, so a value that
			// contains its own key cannot loop forever.
			foreach (var variable in _variables)
			{
				int sentinel = 0;
				while (input.IndexOf(variable.Key, StringComparison.Ordinal) != -1)
				{
					sentinel++;
					input = input.Replace(variable.Key, variable.Value);

					if (sentinel > 20)
					{
						SourceCode.Install.Logging.Log.Write("Sentinel limit reached stop replacing.");
						break;
					}
				}
			}
			return input;
		}

		private void ApplyPatch(XElement xElement, XDocument orig)
		{
			// A match-target on the patch element registers an extra filter on this instance; all
			// filters must then accept the element.
			if (xElement.Attribute(XmlPatch + "match-target") != null)
				AddMatchTargetFilter(xElement);
			foreach (var filter in _filters)
				if (!filter(xElement))
					return;
			// Only the first child element is applied, against the document itself, so it must
			// name the target's root element.
			PatchConfig(xElement.Elements().FirstOrDefault(), orig);
		}

		private XElement PatchConfig(XElement patch, XContainer orig)
		{
			// Action defaults to ensure; p:id and p:where control how the target element is
			// matched.
			var action = (string)patch.Attribute(XmlPatch + "action") ?? "ensure";
			var node = (string)patch.Attribute(XmlPatch + "id");

			var nav = patch.CreateNavigator();

			// "each" merges into every same-named child that satisfies the optional p:where XPath,
			// always as ensure. It returns the last child visited so that the caller's cursor
			// moves past it.
			if (action == "each")
			{
				XElement lastElement = null;
				foreach (var childNode in orig.Elements(patch.Name))
				{
					lastElement = childNode;
					var where = (string)patch.Attribute(XmlPatch + "where");
					if (string.IsNullOrEmpty(where) || CheckPredicate(where, childNode))
						lastElement = ApplyPatchElement(patch, orig, "ensure", childNode);
				}
				return lastElement;
			}

			// A false match-target skips the element, and the null result leaves the caller's
			// cursor unchanged.
			if (!CheckPredicate(patch, action))
				return null;

			XElement origNode;
			if (string.IsNullOrEmpty(node))
			{
				// Without p:id, the first child with the same expanded name is the match.
				origNode = orig.Elements(patch.Name).FirstOrDefault();
			}
			else
			{
				// p:id is an XPath evaluated on the patch and on each candidate. The first
				// candidate whose value, after variable substitution, equals the patch's value is
				// the match, and the patch's navigator resolves prefixes for both.
				var patchValue = XPathEvaluateSingleValue(patch, nav, node);
				origNode =
					orig.Elements(patch.Name).Where(x => ApplyVariables(XPathEvaluateSingleValue(x, nav, node)) == patchValue).
						FirstOrDefault();
			}
			return ApplyPatchElement(patch, orig, action, origNode);
		}

		public bool CheckPredicate(XElement patch, string action)
		{
			// The match-target is evaluated against a prepared copy with variables applied; when
			// there is no match-target, the result is true.
			var predicate = ApplyVariables((string)patch.Attribute(XmlPatch + "match-target"));
			if (!string.IsNullOrEmpty(predicate))
			{
				var checkNode = PrepareNode(patch, action);
				return CheckPredicate(predicate, checkNode);
			}
			return true;
		}

		/// <summary>
		/// Checks the predicate.
		/// </summary>
		/// <param name="xPath">The predicate.</param>
		/// <param name="checkNode">The node to check the predicate against.</param>
		/// <returns></returns>
		public static bool CheckPredicate(string xPath, XElement checkNode)
		{
			string result = null;
			char op = ' ';

			// One operator applies per expression: a | makes it an OR of the parts, otherwise a &
			// makes it an AND. For example, @a='1'&@b='2' yields True only when both comparisons
			// hold.
			if (xPath.Contains('|'))
				op = '|';
			else if (xPath.Contains('&'))
				op = '&';

			if (op == '|' || op == '&')
			{
				var xpath = xPath.Split(op);
				if (xpath.Count() > 1)
				{
					bool opResult = false;
					foreach (var x in xpath)
					{
						if (x == xpath[0])
							opResult = Convert.ToBoolean(XPathEvaluateSingleValue(checkNode, null, x));
						else if (op == '&')
							opResult &= Convert.ToBoolean(XPathEvaluateSingleValue(checkNode, null, x));
						else if (op == '|')
							opResult |= Convert.ToBoolean(XPathEvaluateSingleValue(checkNode, null, x));
					}
					result = opResult.ToString();
				}
			}
			else
			{
				result = XPathEvaluateSingleValue(checkNode, null, xPath);
			}
			// Node sets give the first node's text, so an attribute whose value is false or 0,
			// empty text, or no match at all counts as false; any other text counts as true.
			switch (result)
			{
				case "false":
				case "False":
				case "0":
				case "":
				case null:
					return false;
			}

			return true;
		}

		private XElement ApplyPatchElement(XElement patch, XContainer orig, string action, XElement element)
		{
			// When false, text and comments from the patch are kept out of an element that already
			// existed.
			bool addOtherNodes = true;
			XElement newNode = null;

			switch (action)
			{
				case "delete":
					if (element != null)
					{
						// The cursor moves to the deleted element's former predecessor, so later
						// siblings take its place.
						_lastNode = element.PreviousNode;
						element.Remove();
					}
					return null;
				case "ensure":
					if (element == null)
					{
						// A new element starts without children; ExecuteNodes below fills them
						// from the patch.
						element = newNode = PrepareNode(patch, action);
						if (_lastNode == null)
							orig.AddFirst(newNode);
						else
							_lastNode.AddAfterSelf(newNode);
					}
					else
					{
						newNode = element;
						addOtherNodes = false;
					}
					break;
				case "replace":
					if (element != null)
					{
						// The full prepared copy, children included, takes the element's place.
						// Its children are not processed, and the null result leaves the outer
						// cursor unchanged; when the element is missing, nothing is added.
						element.AddBeforeSelf(newNode = PrepareNode(patch, action));
						element.Remove();
					}
					return null;
				// Unlike replace, recreate inserts even when no element existed, and it rebuilds
				// the children through ExecuteNodes.
				case "recreate":
					if (element != null)
					{
						_lastNode = element.PreviousNode;
						element.Remove();
					}
					newNode = element = PrepareNode(patch, action);
					if (_lastNode == null)
						orig.AddFirst(newNode);
					else
						_lastNode.AddAfterSelf(newNode);
					break;
			}

			// ExecuteNodes returns the cursor from before it ran, which restores this level's
			// cursor; the caller then advances it to newNode.
			_lastNode = ExecuteNodes(patch, element, addOtherNodes);

			return newNode;
		}

		/// <summary>
		/// Executes all nodes in patch node and addes them to the passed in element.
		/// </summary>
		/// <param name="patch"></param>
		/// <param name="element"></param>
		public XNode ExecuteNodes(XElement patch, XElement element, bool addOtherNodes)
		{
			// The reset makes the children insert from the start of the element, and the outer
			// value is returned so that the caller can restore it.
			var oldLastNode = _lastNode;
			_lastNode = null;

			foreach (var node in patch.Nodes())
			{
				var newNode = node;

				XElement childNode = newNode as XElement;
				if (childNode != null)
				{
					IMetaNode metaNode;
					// A registered meta element runs its handler, whose append callback inserts
					// prepared copies at the cursor and advances it; a false result falls through
					// to ordinary merging.
					if (childNode.Name.NamespaceName == XmlPatch && MetaNodes.TryGetValue(childNode.Name.LocalName, out metaNode))
					{
						if (metaNode.Execute(this, childNode, element, x =>
						{
							x = PrepareNode(x);

							if (_lastNode == null)
								element.AddFirst(x);
							else
								_lastNode.AddAfterSelf(x);
							_lastNode = x;
						}))
						{
							continue;
						}
					}
					// Any other element is matched and merged recursively; a null result from
					// delete, replace or a skip keeps the cursor where it was.
					_lastNode = PatchConfig(childNode, element) ?? _lastNode;
				}
				else
				{
					if (addOtherNodes)
					{
						newNode = PrepareNode(newNode);

						// Before a comment is inserted, every existing child comment with
						// identical text is removed.
						var comment = newNode as XComment;
						if (comment != null)
						{
							// Idea is here to make sure there are no duplicate comments in the final xml.
							bool changed = true;
							while (changed)
							{
								changed = false;
								foreach (var c in element.Nodes().OfType<XComment>())
								{
									if (c.Value == comment.Value)
									{
										c.Remove();
										changed = true;
										break;
									}
								}
							}
						}

						if (_lastNode == null)
							element.AddFirst(newNode);
						else
							_lastNode.AddAfterSelf(newNode);

						_lastNode = newNode;
					}
				}
			}

			return oldLastNode;
		}

		/// <summary>
		/// Runs the meta elements nested in patchNode against target and writes their output into
		/// patchNode itself, deleting each meta element that reports success, so that patchNode's
		/// text then holds the computed value. The ToArray snapshot allows these edits during the
		/// loop, and the caller's cursor is restored at the end.
		/// </summary>
		public void ExecuteMetaNodes(XElement patchNode, XContainer target)
		{
			var oldLastNode = _lastNode;
			_lastNode = null;
			foreach (var node in patchNode.Elements().Where(x => x.Name.Namespace == XmlPatch).ToArray())
			{
				IMetaNode metaNode;
				if (MetaNodes.TryGetValue(node.Name.LocalName, out metaNode))
				{
					// The handler receives a copy with variables applied, while removal acts on
					// the original node.
					var metaElement = (XElement)PrepareNode(node);
					if (metaNode.Execute(this, metaElement, target, x =>
					{
						x = PrepareNode(x);

						if (_lastNode == null)
							patchNode.AddFirst(x);
						else
							_lastNode.AddAfterSelf(x);

						_lastNode = x;

					}))
					{
						node.Remove();
					}
				}
			}
			_lastNode = oldLastNode;
		}

		private XNode CloneXNode(XNode item)
		{
			// XCData is tested before XText because it derives from it; any other node kind
			// throws.
			if (item is XCData)
				return new XCData((XCData)item);
			if (item is XText)
				return new XText((XText)item);
			if (item is XComment)
				return new XComment((XComment)item);
			throw new NotSupportedException();
		}

		public static string XPathEvaluateSingleValue(XContainer container, IXmlNamespaceResolver xmlNamespaceResolver, string xpathString)
		{
			// Without a resolver, prefixes resolve against the namespaces in scope at the
			// container.
			xmlNamespaceResolver = xmlNamespaceResolver ?? container.CreateNavigator();

			// The result is a bool, double, string or node sequence. A sequence reduces to its
			// first item and a node to its text, while numbers and booleans go through ToString:
			// count(item) over two items gives 2, and an empty sequence gives null.
			var result = container.XPathEvaluate(xpathString, xmlNamespaceResolver);
			if (result is string)
				return (string)result;

			if (result is IEnumerable)
			{
				result = ((IEnumerable)result).Cast<object>().FirstOrDefault();
			}

			if (result is XText)
				return ((XText)result).Value;

			if (result is XmlAttribute)
				return ((XmlAttribute)result).Value;

			if (result is XmlElement)
				return ((XmlElement)result).InnerText;

			if (result is XAttribute)
				return ((XAttribute)result).Value;

			if (result is XElement)
				return ((XElement)result).Value;

			if (result == null)
				return null;

			return result.ToString();
		}

		/// <summary>
		/// Returns a variable-substituted copy: an element gets a full copy with its patch
		/// attributes removed, while text, CDATA and comments are cloned.
		/// </summary>
		public XNode PrepareNode(XNode node)
		{
			if (node == null)
				return null;

			var element = node as XElement;
			if (element != null)
				return PrepareNode(element, "replace");

			node = CloneXNode(node);
			var c = node as XComment;
			if (c != null)
			{
				c.Value = ApplyVariables(c.Value);
			}
			else
			{
				var cdata = node as XCData;
				if (cdata != null)
				{
					cdata.Value = ApplyVariables(cdata.Value);
				}
				else
				{
					var t = node as XText;
					if (t != null)
					{
						t.Value = ApplyVariables(t.Value);
					}

				}
			}

			return node;
		}

		private XElement PrepareNode(XElement original, string action)
		{
			// Deep copy; for ensure and recreate the children are dropped, because ExecuteNodes
			// adds them one by one.
			original = new XElement(original);

			if (action == "ensure" || action == "recreate")
			{
				foreach (var item in original.Nodes().ToArray())
					item.Remove();
			}

			// Removes attributes in the patch namespace and any declaration binding that
			// namespace, so patch markup never reaches the target.
			foreach (var item in original.Attributes().Where(x => x.Name.Namespace == XmlPatch || x.IsNamespaceDeclaration && x.Value == XmlPatch.NamespaceName).ToArray())
				item.Remove();

			foreach (var item in original.Attributes())
			{
				item.Value = ApplyVariables(item.Value);
			}

			// Substitutes variables in the direct child text, CDATA and comments; XCData is
			// checked first because it derives from XText.
			foreach (var item in original.Nodes())
			{
				if (item is XCData)
				{
					((XCData)item).Value = ApplyVariables(((XCData)item).Value);
				}
				else if (item is XText)
				{
					((XText)item).Value = ApplyVariables(((XText)item).Value);
				}
				else if (item is XComment)
				{
					((XComment)item).Value = ApplyVariables(((XComment)item).Value);
				}
			}

			return original;
		}

		public static XName ResolveName(XContainer container, string name)
		{
			// Splits at the first colon only; x:id becomes id in the namespace bound to x in scope
			// at the container, and a name without a colon has no namespace.
			var parts = name.Split(new char[] { ':' }, 2);

			if (parts.Length == 1)
				return parts[0];

			var ns = container.CreateNavigator().LookupNamespace(parts[0]);
			if (ns == null)
				throw new InvalidOperationException(string.Format(XmlResources.NamespaceNotDefined, parts[0]));
			return XName.Get(parts[1], ns);
		}
	}

	public class InstallExceptionEventArgs : EventArgs
	{
		public Exception Exception { get; private set; }

		public InstallExceptionEventArgs(Exception ex)
		{
			// A null exception becomes an empty Exception, so handlers can always read Exception.
			this.Exception = ex ?? new Exception();
		}
	}

	public class FilenameEventArgs : EventArgs
	{
		public string Filename { get; private set; }

		public FilenameEventArgs(string filename)
		{
			this.Filename = filename;
		}
	}
}
