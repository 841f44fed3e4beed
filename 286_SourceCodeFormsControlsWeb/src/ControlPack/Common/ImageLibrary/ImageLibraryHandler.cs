/*
 * Serves an HTTP endpoint that reads image rows from a SmartObject list method and answers with
 * generated client code. The code is either JavaScript that defines a nested object of image
 * records, or CSS that sets each icon's background image per state and screen resolution.
 * ProcessRequest reads query parameters, falls back to the constants and the constructor's state
 * mapping, then sends control by Type to GenerateIconScript or GenerateIconStyle. Both load rows
 * through GetSmartObjectTable and write one whole document to the response; the style path also
 * uses the SmartObject's Guid to build image URLs. A request may replace StatesMapping, and this
 * stays per request because IsReusable is false, so no instance serves two requests.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common.ImageLibrary
{
	/// <summary>
	/// Handler class that will look up the icons from the image library
	/// </summary>
	[ClientAjaxHandler("SourceCode.Forms.Controls.Web.ControlPack.ImageLibraryScript.handler")]
	[IgnoreAntiXSRFTokenValidation]
	public class ImageLibraryHandler : IHttpHandler
	{
		#region Local Variables

		/// <summary>
		/// Method run when the query does not name both a SmartObject and a method; it is also the
		/// one method name that the decryption step below skips.
		/// </summary>
		private const string defaultListMethod = "GetList";
		/// <summary>
		/// SmartObject read when the query does not supply both SmartObject and SmartObjectMethod.
		/// </summary>
		private const string defaultSMO = "com_K2_System_Workspace_SmartObject_ImageLibrary";
		/// <summary>
		/// Default CSS selector placed before every non-Normal state selector, so those states
		/// apply only when the icon sits inside an element with this class.
		/// </summary>
		private const string stateContainer = ".iconStateContainer";

		#endregion Local Variables

		#region Constructor

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public ImageLibraryHandler()
		{
			// Identity mapping from stored State values to emitted states. Only rows whose State
			// is a key here produce CSS. A StateMapping of {"Hover":"Hover,Focus"} keeps only
			// Hover rows and emits both a hover and a focus selector for them.
			StatesMapping = new Dictionary<string, string>();
			StatesMapping.Add("Normal", "Normal");
			StatesMapping.Add("Hover", "Hover");
			StatesMapping.Add("Focus", "Focus");
			StatesMapping.Add("Active", "Active");
			StatesMapping.Add("Selected", "Selected");
		}

		#endregion Constructor

		#region Public Property

		/// <summary>
		/// HttpHandler Base property, returns false so each request gets its own instance
		/// </summary>
		public bool IsReusable
		{
			// False makes ASP.NET create a handler per request, so a StatesMapping replaced from
			// one request's query never reaches another request.
			get { return false; }
		}

		#endregion Public Property

		#region Internal Property

		/// <summary>
		/// List for mapping the states
		/// </summary>
		internal Dictionary<string, string> StatesMapping { get; private set; }

		#endregion Internal Property

		#region Public Methods

		/// <summary>
		/// Process the request receieved. (Handler Base Method)
		/// </summary>
		/// <param name="context"></param>
		public void ProcessRequest(HttpContext context)
		{
			try
			{
				// Default request variables
				string ImgSize = "16px";
				string Type = "Script";
				string SMO = "";
				string SMOMethod = "";
				string IconStateContainer = stateContainer;

				// Get query variables
				var Query = context.Request.QueryString;

				// Both parameters must be present to override the source; if only one is given,
				// both fall back to the defaults, so a custom method is never run against the
				// default SmartObject.
				if (!String.IsNullOrEmpty(Query["SmartObject"]) && !String.IsNullOrEmpty(Query["SmartObjectMethod"]))
				{
					SMO = Query["SmartObject"];
					SMOMethod = Query["SmartObjectMethod"];
				}
				else
				{
					SMO = defaultSMO;
					SMOMethod = defaultListMethod;
				}
				// Optional overrides; an empty or absent value keeps the default, e.g. no ImgSize
				// leaves background-size at 16px.
				if (!String.IsNullOrEmpty(Query["ImgSize"]))
					ImgSize = Query["ImgSize"];

				if (!String.IsNullOrEmpty(Query["Type"]))
					Type = Query["Type"];

				if (!String.IsNullOrEmpty(Query["StateContainer"]))
					IconStateContainer = Query["StateContainer"];

				// Replaces rather than merges the constructor mapping, so any state left out of
				// the JSON is dropped from the style output.
				if (!string.IsNullOrEmpty(Query["StateMapping"]))
					StatesMapping = JsonConvert.DeserializeObject<Dictionary<string, string>>(Query["StateMapping"]);

				// Fresh set per request, so every namespace guard is written into this response.
				HashSet<string> namespacesChecked = new HashSet<string>(StringComparer.Ordinal);

				// Decrypt the method name when method names are obfuscated
				if (ControlHelper.ObfuscateMethodNames && SMOMethod != defaultListMethod)
					SMOMethod = ControlHelper.DecryptSmartObjectMethodName(SMOMethod, SMO);

				// based on the type of document requested, either get list or style
				switch (Type)
				{
					case "Style":
						GenerateIconStyle(context, SMO, SMOMethod, ImgSize, !String.IsNullOrEmpty(IconStateContainer) ? IconStateContainer : stateContainer);
						break;
					// Any Type other than Style, including an unknown one, produces the script.
					case "Script":
					default:
						GenerateIconScript(context, SMO, SMOMethod, namespacesChecked);
						break;
				}
			}
			catch (Exception error)
			{
				// A failure in any step, such as SmartObject access or JSON parsing, yields an XML
				// error document whatever Type was asked for. Each generator writes its text only
				// at its end, so no partial script or CSS comes before the error.
				context.Response.ContentType = "text/xml";
				context.Response.Write(ExceptionHandler.BuildError(error, Resources.ImageLibraryFailedToCreateAssets, Forms.Utilities.LoggingCategoryType.Error, true, Forms.Utilities.LogType.ClientSide));
			}
		}

		#endregion Public Methods

		#region Script Methods

		/// <summary>
		/// Writes a script that creates the nested object for the SmartObject if it does not exist
		/// yet, filled with one entry per row plus GetImageObject.
		/// </summary>
		private void GenerateIconScript(HttpContext context, string smartObject, string smartObjectMethod, HashSet<string> namespacesChecked)
		{
			var smoTable = GetSmartObjectTable(smartObject, smartObjectMethod);
			var result = new StringBuilder();

			// Get the path for our new array
			var Path = smartObject;

			// Underscores become dots, so a SmartObject named a_b yields the root prefix followed
			// by .a.b, one nested object per segment.
			Path = "K2ImageLibrary." + Path.Replace('_', '.');

			// The CDATA markers sit inside JavaScript comments so the script also parses when
			// embedded in XHTML.
			result.AppendLine("//<![CDATA[");
			result.AppendLine(String.Format("// Generated on {0}", DateTime.UtcNow.ToString("o")));

			// Walks each dot to emit a guard for every proper prefix: for root.a.b it writes
			// guards for root and root.a, and the block below creates root.a.b itself. A guard
			// creates an object only when the name is undefined or null, so existing objects are
			// kept.
			var ns = Path.IndexOf('.');
			while (ns > 0)
			{
				var namespaceValue = Path.Substring(0, ns);
				if (!namespacesChecked.Contains(namespaceValue))
				{
					result.AppendLine(String.Format("if (typeof {0} === \"undefined\" || {0} === null) {0} = {{}};", namespaceValue));
					namespacesChecked.Add(namespaceValue);
				}
				ns = Path.IndexOf('.', ns + 1);
			}

			// The full path is assigned only when it does not exist, so loading the script twice
			// leaves the first object as it was.
			result.AppendLine(String.Format("if (typeof {0} === \"undefined\" || {0} === null)", Path));
			result.AppendLine("{");
			result.AppendLine(String.Format("\t{0} =", Path));
			result.AppendLine("\t{");

			GenerateScriptContent(result, smartObject, smoTable);

			result.AppendLine("\t}");
			result.AppendLine("}");
			result.AppendLine("//]]>");

			context.Response.ContentType = "text/javascript";
			context.Response.Write(result.ToString());
		}

		/// <summary>
		/// Emits the members of the object literal. Each row becomes an Image_&lt;ID&gt; entry
		/// whose properties are every column except Image, all written as strings, and
		/// GetImageObject follows them.
		/// </summary>
		private void GenerateScriptContent(StringBuilder result, string smartObject, DataTable smoTable)
		{
			int ImageCount = 0;

			// Loop over the table and create a new JSON object for each image state
			foreach (DataRow Image in smoTable.Rows)
			{
				// Write the object
				result.AppendLine("\t\tImage_" + Image["ID"] + ":");
				result.AppendLine("\t\t{");
				// cols counts every column, including the skipped Image one, so comparing it with
				// Count - 1 finds the table's final column; with four columns, the column at index
				// 3 is written without a trailing comma.
				int cols = 0;

				// Loop over all columns in the table and create a pair for them
				foreach (DataColumn column in smoTable.Columns)
				{
					// skip the image column
					if (column.ColumnName == "Image")
					{
						cols++;
						continue;
					}

					// check if its the last column in the table in order for us to correctly append the ','
					if (cols == smoTable.Columns.Count - 1)
						result.AppendLine("\t\t\t\"" + column + "\":\"" + Image[column] + "\"");
					else
						result.AppendLine("\t\t\t\"" + column + "\":\"" + Image[column] + "\",");
					cols++;
				}

				// Every entry ends with a comma because GetImageObject is always appended after it
				// as the last member.
				result.AppendLine("\t\t},");
				ImageCount++;
				cols = 0;
			}

			// The generated lookup returns the entry whose IconID matches and whose State is
			// Normal, or null when checkExists rejects the id; with no match the loop ends and the
			// function returns undefined.
			result.AppendLine("\t\tGetImageObject:function(IconId)");
			result.AppendLine("\t\t{");
			result.AppendLine("\t\t\tif(!checkExists(IconId))");
			result.AppendLine("\t\t\t{");
			result.AppendLine("\t\t\t\treturn null;");
			result.AppendLine("\t\t\t}");

			result.AppendLine("");
			result.AppendLine(String.Format("\t\t\tfor(var k in K2ImageLibrary.{0})", smartObject.Replace('_', '.')));
			result.AppendLine("\t\t\t{");
			result.AppendLine(String.Format("\t\t\t\tif(K2ImageLibrary.{0}[k].IconID == IconId && K2ImageLibrary.{0}[k].State == 'Normal')", smartObject.Replace('_', '.')));
			result.AppendLine("\t\t\t\t{");
			result.AppendLine(String.Format("\t\t\t\t\treturn K2ImageLibrary.{0}[k];", smartObject.Replace('_', '.')));
			result.AppendLine("\t\t\t\t}");
			result.AppendLine("\t\t\t}");
			result.AppendLine("\t\t}");
		}

		#endregion Script Methods

		#region Style Methods

		/// <summary>
		/// Sorts rows by their Resolution column into 1x, 2x and 3x lists, then writes one
		/// media-query block per non-empty list, each holding a rule per icon. Rows with any other
		/// Resolution value, or whose State is not a StatesMapping key, are left out.
		/// </summary>
		private void GenerateIconStyle(HttpContext context, string smartObject, string smartObjectMethod, string imageSize, string iconStateContainer)
		{
			var currentSMO = new SmartObject();
			var smoTable = GetSmartObjectTable(smartObject, smartObjectMethod, out currentSMO);
			var result = new StringBuilder();
			var iconDic = new Dictionary<string, ArrayList>();

			result.AppendLine(String.Format("/* Generated on {0} */", DateTime.UtcNow.ToString("o")));

			// DEFINE THE DIFFERENT STYLES FOR THE VARIOUS RESOLUTIONS
			// DEFINE NORMAL RES 1 ARRAY LIST
			iconDic["NormalRes1x"] = new ArrayList();

			// DEFINE HI RES 2 ARRAY LIST
			iconDic["HiRes2x"] = new ArrayList();

			// DEFINE HI RES 3 ARRAY LIST
			iconDic["HiRes3x"] = new ArrayList();

			// POPULATE ALL THE LISTS WITH IMAGES
			foreach (DataRow image in smoTable.Rows)
			{
				// DYNAMICALLY GENERATING THE SIZES, EG: GENERATING THE PATH
				switch (image["Resolution"].ToString())
				{
					// NORMAL
					case "1":
						{
							// The URL points File.ashx at this SmartObject's Guid and the row's
							// Id, asks for the Image property, and ends with the name plus .png.
							// All three cases build the object the same way and differ only in the
							// target list.
							var iconObject = new ImageObject();
							// generate the path
							iconObject.FilePath = "File.ashx?_SOID=" + currentSMO.Guid.ToString() + "&" + "_RETURNPROPERTY=Image&ID=" + image["Id"] + "&" + "Name=" + image["Name"] + ".png";
							iconObject.IconName = image["Name"].ToString();
							iconObject.Id = image["ID"].ToString();
							iconObject.ClassName = image["ClassName"].ToString();

							// The mapped value, not the stored state, is kept, so a mapping can
							// rename a state or expand it into a comma-separated list.
							if (StatesMapping.ContainsKey(image["State"].ToString()))
							{
								// generate the State
								iconObject.State = StatesMapping[image["State"].ToString()];
								// append to the correct resolution list
								iconDic["NormalRes1x"].Add(iconObject);
							}
							break;
						}
					// HIRES
					case "2":
						{
							var iconObject = new ImageObject();
							// generate the path
							iconObject.FilePath = "File.ashx?_SOID=" + currentSMO.Guid.ToString() + "&" + "_RETURNPROPERTY=Image&ID=" + image["Id"] + "&" + "Name=" + image["Name"] + ".png";
							iconObject.IconName = image["Name"].ToString();
							iconObject.Id = image["ID"].ToString();
							iconObject.ClassName = image["ClassName"].ToString();

							if (StatesMapping.ContainsKey(image["State"].ToString()))
							{
								// generate the State
								iconObject.State = StatesMapping[image["State"].ToString()];
								// append to the correct resolution list
								iconDic["HiRes2x"].Add(iconObject);
							}
							break;
						}
					case "3":
						{
							var iconObject = new ImageObject();
							iconObject.FilePath = "File.ashx?_SOID=" + currentSMO.Guid.ToString() + "&" + "_RETURNPROPERTY=Image&ID=" + image["Id"] + "&" + "Name=" + image["Name"] + ".png";
							iconObject.IconName = image["Name"].ToString();
							iconObject.Id = image["ID"].ToString();
							iconObject.ClassName = image["ClassName"].ToString();

							if (StatesMapping.ContainsKey(image["State"].ToString()))
							{
								// generate the State
								iconObject.State = StatesMapping[image["State"].ToString()];
								// append to the correct resolution list
								iconDic["HiRes3x"].Add(iconObject);
							}
							break;
						}
				}
			}

			// GENERATE EACH INSTANCE

			if (iconDic["NormalRes1x"].Count > 0)
			{
				result.AppendLine("/*Images - normal*/");
				// Matches screens up to 1.5 device pixels per CSS pixel; the 2x block starts at
				// that same ratio, so at exactly 1.5 both apply and the later 2x rules win.
				result.AppendLine("@media only screen and (max-resolution: 1.5dppx), (max-resolution: 144dpi), (-webkit-max-device-pixel-ratio: 1.5), (-o-max-device-pixel-ratio: 3/2)");
				result.AppendLine("{");
				GenerateCssClassAndStyle(result, iconDic["NormalRes1x"], imageSize, smartObject, iconStateContainer);
				result.AppendLine("}");
			}

			// GENERATING HI RES 2x

			if (iconDic["HiRes2x"].Count > 0)
			{
				result.AppendLine("/*Images@2x - hi-dpi*/");
				result.AppendLine("@media only screen and (min-resolution: 1.5dppx), (min-resolution: 144dpi), (-webkit-min-device-pixel-ratio: 1.5), (-o-min-device-pixel-ratio: 3/2)");
				result.AppendLine("{");
				GenerateCssClassAndStyle(result, iconDic["HiRes2x"], imageSize, smartObject, iconStateContainer);
				result.AppendLine("}");
			}

			// GENERATING HI RES 3x

			if (iconDic["HiRes3x"].Count > 0)
			{
				result.AppendLine("/*Images@3x - dpr3*/");
				// Requires a ratio of 3, and in most of these queries a width of at least 768px;
				// as the last block with the same selectors and !important, its rules win where 2x
				// also matches.
				result.AppendLine("@media only screen and (-webkit-min-device-pixel-ratio: 3) and (min-width: 768px), only screen and (min--moz-device-pixel-ratio: 3) and (min-width: 768px), only screen and (-o-min-device-pixel-ratio: 3/1) and (min-width: 768px), only screen and (min-device-pixel-ratio: 3) and (min-width: 768px),only screen and (min-resolution: 3dppx)");
				result.AppendLine("{");
				GenerateCssClassAndStyle(result, iconDic["HiRes3x"], imageSize, smartObject, iconStateContainer);
				result.AppendLine("}");
			}

			context.Response.ContentType = "text/css";
			context.Response.Write(result.ToString());
		}

		/// <summary>
		/// Maps a state, ignoring case, to the suffix written after the container: pseudo-classes
		/// for Hover, Focus and Active, a .selected class for Selected, and nothing for Normal. Any
		/// other state becomes a descendant element selector, e.g. Custom gives a space followed by
		/// custom.
		/// </summary>
		private string DetermineState(string state)
		{
			switch (state.ToUpper())
			{
				case "HOVER":
					{
						return ":hover";
					}

				case "FOCUS":
					{
						return ":focus";
					}

				case "ACTIVE":
					{
						return ":active";
					}
				case "SELECTED":
					{
						return ".selected";
					}

				// THERE IS NO NORMAL STATE FOR CSS (THIS IS JUST A WAY OF REFERENCING THE NORMAL STATE OF ANY OBJECT)
				case "NORMAL":
					{
						return string.Empty;
					}

				default:
					{
						return (" " + state.ToLower());
					}
			}
		}

		/// <summary>
		/// Writes one rule per image, with one selector per comma-separated state. For class x,
		/// state Hover,Normal and the default container, the selectors are
		/// .iconStateContainer:hover .x and .x. The Normal check is case-sensitive, so normal goes
		/// through DetermineState and yields the container, a space and the class.
		/// </summary>
		private void GenerateCssClassAndStyle(StringBuilder sb, ArrayList Images, string imgSize, string smo, string iconStateContainer)
		{
			foreach (ImageObject Image in Images)
			{
				string[] states = Image.State.Split(',');
				int i = 0;
				foreach (string state in states)
				{
					// The first selector is only indented; each later one is preceded by a comma.
					if (i == 0)
						sb.Append("\t");
					if (i != 0)
					{
						sb.Append(",");
						sb.Append("\t");
					}

					// class name using icon state and if state selector is normal, just use the class name
					if (state != "Normal")
						sb.Append(iconStateContainer + DetermineState(state) + " ");
					sb.Append("." + Image.ClassName);

					i++;
				}

				sb.AppendLine("{");
				sb.Append("\t\t");
				// !important lets these values override other background rules on the same
				// element; imgSize is inserted as given, e.g. 16px.
				sb.AppendLine("background-image:url(\"" + Image.FilePath + "\") !important;");
				sb.Append("\t\t");
				sb.AppendLine("background-position:center;");
				sb.Append("\t\t");
				sb.AppendLine("background-size:" + imgSize + " !important;");
				sb.Append("\t\t");
				sb.AppendLine("background-repeat:no-repeat !important; ");
				sb.Append("\t");
				sb.AppendLine("}");
			}
		}

		#endregion Style Methods

		#region Database Methods

		/// <summary>
		/// Overload for the script path, which does not need the SmartObject itself.
		/// </summary>
		private DataTable GetSmartObjectTable(string smartObject, string smartObjectMethod)
		{
			var tempSMO = new SmartObject();
			return GetSmartObjectTable(smartObject, smartObjectMethod, out tempSMO);
		}

		/// <summary>
		/// Loads the named SmartObject, selects the list method and returns its rows as a
		/// DataTable. The loaded SmartObject is also handed back, so the style path can read its
		/// Guid without loading it again.
		/// </summary>
		private DataTable GetSmartObjectTable(string smartObject, string smartObjectMethod, out SmartObject currentSMO)
		{
			var dtSMObject = new DataTable();

			SmartObjectClientServer ConnMgmtClient = ConnectionClass.GetSmartObjectClient();
			// Data Table for the Image Assets
			var smo = ConnMgmtClient.GetSmartObject(smartObject);
			smo.MethodToExecute = smartObjectMethod;
			// OUT A SMO SO WE DON'T HAVE TO REGET THE SMO FOR Guid LATER ON
			currentSMO = smo;
			dtSMObject = ConnMgmtClient.ExecuteListDataTable(smo);
			return dtSMObject;
		}

		#endregion Database Methods
	}

	#region Struct

	// Struct to simplify the hi-res and normal res variables
	/// <summary>
	/// Struct for keeping values together relating to images
	/// </summary>
	public struct ImageObject
	{
		// E.g. of FilePath ==> "File.ashx?_SOID=" + currentSMO.Guid.ToString() + "&" + "_RETURNPROPERTY=Image&ID=" + image["Id"] + "&" + "Name=" + image["Name"]
		public string FilePath { get; set; }

		public string IconName { get; set; }

		public string Id { get; set; }

		public string ClassName { get; set; }

		/// <summary>
		/// Holds the mapped state, which may be a comma-separated list that
		/// GenerateCssClassAndStyle splits into several selectors.
		/// </summary>
		public string State { get; set; }
	}

	#endregion Struct
}
