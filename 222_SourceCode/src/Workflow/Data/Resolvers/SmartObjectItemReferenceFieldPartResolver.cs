/*
 * Reads SmartObject property values for the items held in a process's item references, running the
 * reference's SmartObject method when an item does not carry the value itself. Item references
 * come from the context's Process ItemReferences field and are narrowed by list options in the
 * same data. Method results go into the resolver manager's cache, so each item's method runs once
 * for as long as that cache lives. Static helpers fill a method's inputs and build filters that
 * combine equality conditions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Data.Resolvers
{
	public sealed class SmartObjectItemReferenceFieldPartResolver : RuntimeDataResolverBase
	{
		public override string Id { get { return "DCAB9253-08BC-4B14-A7B8-AD1D972642D9"; } }

		#region CACHING

		/// <summary>
		/// The cache belongs to the resolver manager, so entries last across reads and are seen by
		/// any resolver sharing that manager.
		/// </summary>
		private object GetFromCache(int soHash)
		{
			return ResolverManager.Cache[soHash];
		}

		/// <summary>
		/// The first value stored for a key is kept; a later add with the same key is ignored.
		/// </summary>
		private int AddToCache(int soHash, object objectToAdd)
		{
			if (!ResolverManager.Cache.ContainsKey(soHash))
				ResolverManager.Cache.Add(soHash, objectToAdd);

			return soHash;
		}

		private bool ExistsInCache(int soHash)
		{
			return ResolverManager.Cache.ContainsKey(soHash);
		}

		/// <summary>
		/// The key is the hash of "name;type;tag", for example "Orders;Order.Load;5".
		/// </summary>
		private int GetHashCode(string itemReferenceName, string itemReferenceType, string itemReferenceTag)
		{
			return string.Format("{0};{1};{2}", itemReferenceName, itemReferenceType, itemReferenceTag).GetHashCode();
		}

		#endregion

		#region Resolver Methods

		/// <summary>
		/// Dictionary.Add throws if two properties share a name.
		/// </summary>
		private static Dictionary<string, string> ConvertResultToDictionary(SmartPropertyCollection smartPropertyCollection)
		{
			var resultDictionary = new Dictionary<string, string>();
			foreach (SmartProperty prop in smartPropertyCollection)
			{
				resultDictionary.Add(prop.Name, prop.Value);
			}

			return resultDictionary;
		}

		/// <summary>
		/// First, Last and Index each keep one item, and an empty list or an index outside it
		/// throws; any other option keeps every item.
		/// </summary>
		private List<SOItem> FilterItems(List<SOItem> items, Tuple<SingleItemOption, int> options)
		{
			if (options.Item1 == SingleItemOption.First)
			{
				var result = new List<SOItem>();
				result.Add(items.ElementAt(0));
				return result;
			}
			else if (options.Item1 == SingleItemOption.Last)
			{
				var result = new List<SOItem>();
				result.Add(items.Last());
				return result;
			}
			else if (options.Item1 == SingleItemOption.Index)
			{
				var result = new List<SOItem>();
				result.Add(items.ElementAt(options.Item2));
				return result;
			}
			else
			{
				return items;
			}
		}

		/// <summary>
		/// Defaults to no option and index -1; ordering nodes are skipped, and a later node
		/// overwrites an earlier one of the same kind.
		/// </summary>
		private Tuple<SingleItemOption, int> GetListItemOptions(string data)
		{
			XmlDocument doc = XmlHelper.CreateXmlDocument(data, false);
			var listOption = SingleItemOption.None;
			int listIndex = -1;

			XmlNode optionsNode = doc.SelectSingleNode("/Properties/ListOptions");
			if (optionsNode != null)
			{
				foreach (XmlNode node in optionsNode.ChildNodes)
				{
					if (node.Name == "OrderBy" || node.Name == "OrderByPropertyName")
					{
						// Ignore
					}
					else if (node.Name == "SingleItemOption")
					{
						listOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), node.InnerText);
					}
					else if (node.Name == "SingleItemIndex")
					{
						// The index is stored as XML text: the Field tags are stripped, the rest
						// is parsed, and its text is resolved through the manager. A result that
						// is not an integer leaves -1, which makes FilterItems throw for Index.
						XElement xe = XElement.Parse(node.InnerText.Replace("<Field>", "").Replace("</Field>", ""));
						if (!int.TryParse(ResolverManager.GetValue(xe.Value).ToString(), out listIndex)) listIndex = -1;
					}
				}
			}

			return new Tuple<SingleItemOption, int>(listOption, listIndex);
		}

		/// <summary>
		/// Reads the property named in Prop from each item of the process's item reference named in
		/// Name: a value kept with the item answers, unless it is marked to be read from the
		/// SmartObject; else the reference's method runs with the item's properties as its inputs,
		/// once per item. A list is asked for as an array; else the values are joined.
		/// </summary>
		public override object OnGetValue(string data)
		{
			XElement properties = XElement.Parse(data);
			string name = (string)properties.Element("Name");
			string propertyName = (string)properties.Element("Prop");

			// The method is taken from the reference's settings once and used for every item.
			var manager = new SOItemReferenceManager(KOHelper.GetXmlField(ResolverManager.Context, "Process", "ItemReferences").Value);
			SOMethod method = manager.GetSettings(name).Method;
			var values = new List<string>();
			foreach (SOItem item in FilterItems(manager.GetItems(name), GetListItemOptions(data)))
			{
				SOProperty kept = item.Properties.FirstOrDefault(p => p.Name == propertyName && !p.AlwaysGetFromSmo);
				if (kept != null)
				{
					values.Add(kept.Value);
					continue;
				}

				// The reference name, object and method names plus the item ID form the cache key,
				// so each item of one reference gets its own result rows.
				int soHash = GetHashCode(name, method.ObjectName + "." + method.MethodName, item.ID.ToString());
				if (!ExistsInCache(soHash))
					AddToCache(soHash, Execute(method, item.Properties.ToDictionary(p => p.Name, p => p.Value)));
				// A list method may add several values for one item, and a row without the
				// property throws KeyNotFoundException.
				foreach (Dictionary<string, string> result in (List<Dictionary<string, string>>)GetFromCache(soHash))
					values.Add(result[propertyName]);
			}

			if (IsList)
				return values.ToArray();
			// For a single value, ["a","b"] becomes "ab", and no values gives null rather than an
			// empty string.
			return values.Count == 0 ? null : string.Concat(values);
		}

		/// <summary>
		/// Runs the method on the host server's SmartObject server: a list method gives a row per
		/// result, any other one row.
		/// </summary>
		private static List<Dictionary<string, string>> Execute(SOMethod method, Dictionary<string, string> inputs)
		{
			var server = new SmartObjectClientServer();
			server.CreateConnection();
			// Uses the HostServer connection string from the application configuration, and the
			// using block closes the connection once the result is built.
			server.Connection.Open(System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
			using (server.Connection)
			{
				SmartObject smo = server.GetSmartObject(method.ObjectName);
				AssignSmoInputProperties(smo, method.MethodName, inputs);
				// MethodType is compared ignoring case, so "List" and "LIST" also run ExecuteList.
				if (string.Equals(method.MethodType, "list", StringComparison.OrdinalIgnoreCase))
					return server.ExecuteList(smo).SmartObjectsList.Cast<SmartObject>().Select(row => ConvertResultToDictionary(row.Properties)).ToList();
				return new List<Dictionary<string, string>> { ConvertResultToDictionary(server.ExecuteScalar(smo).Properties) };
			}
		}

		/// <summary>
		/// Writes are ignored; this resolver only reads.
		/// </summary>
		public override void OnSetValue(string data, object value)
		{
		}

		public override void OnCommit()
		{
			// No need to commit anything here.
			return;
		}

		#endregion

		/// <summary>
		/// Finds the method by name ignoring case and makes it the one to execute. Each input key
		/// must name one of its input properties, except the site URL and list ID keys, which are
		/// skipped when the method lacks them.
		/// </summary>
		internal static void AssignSmoInputProperties(SmartObject smo, string methodName, Dictionary<string, string> properties)
		{
			if (smo == null) throw new ArgumentException("smo");
			if (string.IsNullOrEmpty(methodName)) throw new ArgumentException("methodName");
			if (properties == null) throw new ArgumentException("properties");
			var method = smo.AllMethods.FirstOrDefault(m => m.Name.Equals(methodName, StringComparison.CurrentCultureIgnoreCase));
			if (method == null)
			{
				throw new Exception(string.Format(Properties.Resources.MethodNotFound, methodName, smo.Name));
			}

			smo.MethodToExecute = methodName;

			foreach (var key in properties.Keys)
			{
				if ((key.Equals("com_k2_sharepoint_siteurl", StringComparison.OrdinalIgnoreCase) ||
					key.Equals("com_k2_sharepoint_listid", StringComparison.OrdinalIgnoreCase)) && 
						!method.InputProperties.Contains(key))
				{
					continue;
				}

				method.InputProperties[key].Value = properties[key];
			}
		}

		/// <summary>
		/// Each property becomes an equality filter on its name and typed value, ANDed onto the
		/// filter built so far and passed back through XML at each step. With properties A and B
		/// and no starting filter, the result is And(A equals, B equals) inside ClientFilter. With
		/// no properties, the starting filter is wrapped unchanged.
		/// </summary>
		internal static XElement BuildReferenceFilter(XElement referenceFilter, Dictionary<string, SmartProperty> propertiesRequiringFilters)
		{
			var rf = referenceFilter;
			foreach (var propertyName in propertiesRequiringFilters.Keys)
			{
				var p = new SmartObjects.Client.Filters.PropertyExpression(propertyName, propertiesRequiringFilters[propertyName].Type);
				var v = new SmartObjects.Client.Filters.ValueExpression(propertiesRequiringFilters[propertyName].Value, propertiesRequiringFilters[propertyName].Type);
				var eq = new SmartObjects.Client.Filters.Equals(p, v);

				var existing = new SmartObjects.Client.Filters.FilterExp();

				if (rf != null)
				{
					using (var stream = new MemoryStream())
					{
						using (var writer = new StreamWriter(stream))
						{
							// FilterExp reads the current filter back from this stream, so the
							// writer is flushed and the position rewound before reading.
							writer.Write(rf.ToString(SaveOptions.DisableFormatting));
							writer.Flush();
							stream.Position = 0;
							existing.ReadXml(XmlReader.Create(stream));
						}
					}

					existing = new SmartObjects.Client.Filters.FilterExp(new SmartObjects.Client.Filters.And((SmartObjects.Client.Filters.LogicalFilter)existing.Filter, (SmartObjects.Client.Filters.LogicalFilter)eq));
					rf = XElement.Parse(existing.GetFilterXml().OuterXml);
				}
				else
				{
					existing = new SmartObjects.Client.Filters.FilterExp(eq);
					rf = XElement.Parse(existing.GetFilterXml().OuterXml);
				}
			}

			return new XElement("ClientFilter", rf);
		}
	}
}
