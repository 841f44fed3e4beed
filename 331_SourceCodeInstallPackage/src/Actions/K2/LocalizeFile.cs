namespace SourceCode.Install.Package.Actions.K2
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using SourceCode.Install.Package.Targets;
	using SourceCode.Install.Package.Actions.K2;
	using SourceCode.Install.Logging;
	using SourceCode.Install.IO;

	/// <summary>
	/// Writes the current culture name into one node or attribute of an XML file, selected by an
	/// XPath.
	/// </summary>
	public class LocalizeFile : RetryableAction
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {new TargetParameter("Filename", true), new TargetParameter("Parameter", true), new TargetParameter("AcceptableLocales", true), };

		/// <summary>
		/// Initializes the class
		/// </summary>
		public LocalizeFile()
		{
			RetryMethod = Perform;
		}

		/// <summary>
		/// Super simple, just a primitive xpath to set the value of the node/attribute
		/// to the culture from Globalization.CultureInfo.CurrentCulture.Name.
		/// </summary>
		private bool Perform(Target target)
		{
			var fileName = target.GetValue(TargetParameters["Filename"], true);
			var xPath = target.GetValue(TargetParameters["Parameter"], true);
			// Entries are not trimmed, so "en-US, de-DE" gives " de-DE", which never matches.
			var cultures = target.GetValue(TargetParameters["AcceptableLocales"], true).Split(',').ToList();

			var doc = new XmlDocument();
			doc.Load(fileName);
			
			// Sample File
			// ------------------
			//<?xml version="1.0" encoding="utf-8"?>
            //<configuration>
            //    <sourceCode>
            //        <localization locale="" source="language.xml" />
            //        <gateway server="localhost" endpoint="tcp" ... />
            //    </sourceCode>
            //</configuration>

			//Possible Parameters
            //---------------------
			//"/configuration/sourceCode/localization/@locale"
            //"/configuration/sourceCode/host/@culture"
            //"/server/logging/@locale"

			
			Log.Write("Start");

			var culture = CultureInfo.CurrentCulture.Name;
			
			Log.Write("Current culture: {0}",culture);

			var success = true;

			//Check if the file should be localized
			//Either read exactly that culture, or everything ('*ALL*')
			if (cultures.Contains(culture) || cultures.Contains("*ALL*"))
			{
				try
				{
					//Get the attribute name
					var nodes = xPath.Split('/');
					var attribute = nodes[nodes.Length - 1]; //Potential attribute name

					Log.Write("Potential attribute name: {0}",attribute);

					string nodeOnlyParameter;

					if (attribute.StartsWith("@"))
					{
						// Replace removes every occurrence of the last segment, not only the final
						// one. For example, "/a/@locale" gives "/a".
						nodeOnlyParameter = xPath.Replace(nodes[nodes.Length - 1], string.Empty).TrimEnd('/');
						attribute = attribute.Trim('@');
					}
					else
					{
						nodeOnlyParameter = xPath;
						attribute = string.Empty;
					}

					//Check if we are a node and not an attribute
					var nodeToBeUpdated = doc.SelectSingleNode(nodeOnlyParameter);

					if (nodeToBeUpdated != null)
					{
						if (!string.IsNullOrEmpty(attribute))
						{
							try
							{
								// A missing attribute makes the indexer return null, so the update
								// fails and is logged, but the file is still saved and success
								// stays true.
								nodeToBeUpdated.Attributes[attribute].Value = culture;
								Log.Write("Updated {0} attribute with culture", attribute);
							}
							catch (Exception ex)
							{
								Log.Write("Could not update attribute {0}, Exception {1}", attribute, ex.ToString());
							}
						}
						else
						{
							// InnerText replaces all children of the node with the culture text.
							nodeToBeUpdated.InnerText = culture;
							Log.Write("Updated {0} node with culture", nodeToBeUpdated.Name);
						}
				
						//Save the document
						doc.Save(fileName);
					}
					else
					{
						Log.Write("Could not update node, node not found");
					}
				}
				catch (Exception e)
				{
					// Load or save failures may come from a file lock, so the processes holding
					// the file are listed to help diagnose the failure.
					if (File.Exists(fileName))
					{
						Log.Write("Locking processes:");
						var processes = Handle.WhatIsLocking(fileName);
						foreach (var process in processes)
						{
							Log.Write($"\t-{process.ProcessName}");
						}
					}
					Log.Write($"Could not localize file. Exception: {e.Message}");
					success = false;
				}
			}
			else
			{
				Log.Write("Current culture not on list of acceptable cultures");
			}

			Log.Write($"Done. Successful: {success}");
			return success;
		}
	}
}
