/*
 * Holds the four strings that describe a plugin attached to a context template: the plugin markup,
 * its init data, its user data and an image name. An instance is built either from the raw strings
 * or by parsing a wrapper element, where the Plugin, InitData and UserData children are required
 * and ImageName is optional. GetXml writes the same wrapper shape back. Several UserData children
 * are kept wrapped in a `<root>` element, and FixUserData strips that wrapper again on output, so
 * parsing followed by GetXml round-trips.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Text;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class ContextTemplatePlugin
	{
		private string _pluginXml;
		private string _initData;
		private string _userData;
		private string _imageName;

		public ContextTemplatePlugin(string pluginXml, string initData, string userData, string imageName)
		{
			_pluginXml = pluginXml;
			_initData = initData;
			_userData = userData;
			_imageName = imageName;
		}

		private void Init(XElement element)
		{
			// Only the first child element of Plugin is kept. Single throws if Plugin is missing
			// or repeated.
			_pluginXml = element.Elements().Single(tmp => tmp.Name == "Plugin").Elements().First().ToString();

			// Every child node of InitData is kept, including text, and written without
			// indentation so the inner markup stays as it was; for example
			// `<InitData>a<b/></InitData>` gives "a<b/>".
			string initData = string.Concat(element.Elements().Single(tmp => tmp.Name == "InitData").Nodes().Select(tmp => tmp.ToString(SaveOptions.DisableFormatting)));
			_initData = initData;

			// The child count picks the stored shape. One element is stored as it is. Several are
			// wrapped in `<root>…</root>` so the string stays a single well-formed document. None
			// gives the empty string.
			int countUserData = element.Elements().Single(tmp => tmp.Name == "UserData").Elements().Count();
			if (countUserData == 1)
			{
				_userData = element.Element("UserData").Elements().First().ToString();
			}
			else if (countUserData > 1)
			{
				StringBuilder strUserData = new StringBuilder();
				strUserData.Append("<root>");
				foreach (XElement uData in element.Elements("UserData").Elements())
				{
					strUserData.Append(uData.ToString());
				}
				strUserData.Append("</root>");
				_userData = strUserData.ToString();
			}
			else
			{
				_userData = string.Empty;
			}

			// ImageName may be absent, which gives the empty string; Single still throws if it
			// appears twice.
			_imageName = element.Elements().Count(tmp => tmp.Name == "ImageName") > 0 ? element.Elements().Single(tmp => tmp.Name == "ImageName").Value : string.Empty;
		}

		public ContextTemplatePlugin(XElement element)
		{
			Init(element);
		}

		public ContextTemplatePlugin(string xml)
		{
			XDocument doc = XDocument.Parse(xml);
			Init(doc.Root);
		}

		public string ImageName
		{
			get { return _imageName; }
		}

		public string PluginXml
		{
			get { return _pluginXml; }
		}

		public string InitData
		{
			get { return _initData; }
		}

		public string UserData
		{
			get { return _userData; }
			set { _userData = value; }
		}

		/// <summary>
		/// Values are inserted verbatim, so each must already be valid element content for the
		/// result to parse.
		/// </summary>
		public string GetXml()
		{
			StringBuilder strb = new StringBuilder();
			strb.Append("<ContextTemplatePlugin>");
			strb.Append("<" + "Plugin" + ">" + _pluginXml + "</" + "Plugin" + ">");
			strb.Append("<" + "InitData" + ">" + _initData + "</" + "InitData" + ">");
			strb.Append("<UserData>" + FixUserData(_userData) + "</UserData>");
			strb.Append("<" + "ImageName" + ">" + _imageName + "</" + "ImageName" + ">");
			strb.Append("</ContextTemplatePlugin>");
			return strb.ToString();
		}

		/// <summary>
		/// Reverses the `&lt;root&gt;` wrapping done in Init. For example,
		/// "&lt;root&gt;&lt;a/&gt;&lt;b/&gt;&lt;/root&gt;" returns "&lt;a/&gt;&lt;b/&gt;". Null,
		/// empty, unparseable input, or a document with any other root name, is returned unchanged.
		/// </summary>
		private string FixUserData(string userData)
		{
			try
			{
				if (!string.IsNullOrEmpty(userData))
				{
					System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(userData);
					if (doc.Root.Name == "root")
					{
						StringBuilder strb = new StringBuilder();
						foreach (XElement element in doc.Root.Elements())
						{
							strb.Append(element.ToString());
						}
						return strb.ToString();
					}
					return userData;
				}
				return userData;
			}
			catch
			{
				return userData;
			}
		}

		/// <summary>
		/// Overwrites all four values together; UserData is stored here as given, without the
		/// `&lt;root&gt;` wrapping that Init applies.
		/// </summary>
		public void ReplaceXml(string pluginXml, string initData, string userData, string imageName)
		{
			_pluginXml = pluginXml;
			_initData = initData;
			_userData = userData;
			_imageName = imageName;
		}
	}
}
