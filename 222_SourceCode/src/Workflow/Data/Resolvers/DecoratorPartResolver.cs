/*
 * Resolves the nested expression in the Resolver element through the resolver manager, then
 * reshapes the result according to option elements in the same XML. Each read parses the options
 * into instance fields. The private list helpers read those fields instead of taking parameters,
 * so they only work after OnGetValue has set them. AdditionalData and DecoratorBullet are assigned
 * only when present, so an instance reused across reads keeps an earlier delimiter or bullet when
 * a later data string leaves them out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
	///<summary>
	///A decorator that formats a resolved value as a simple, numbered or bulleted list, joins it into a delimited string, converts it to XML or XML encodes/decodes it.
	///The options are read from the DecoratorPartOption, DecoratorPartFormatOption, AdditionalData and DecoratorBullet elements.
	///</summary>
	public class DecoratorPartResolver : RuntimeDataResolverBase
	{
		#region Enums

		/// <summary>
		/// Parsed by name from DecoratorPartOption. The first three members pick the list layout
		/// built by the helper methods, and the others each pick their own branch in OnGetValue.
		/// </summary>
		private enum DecoratorPartOptions : byte
		{
			SimpleList,
			NumberedList,
			BulletedList,
			
			XmlEncode,
			XmlDecode,
			FlattenList,
			XmlList,
		}

		/// <summary>
		/// Html wraps list items in tags and selects a TextValue's HtmlText; PlainText ends each
		/// item with a new line.
		/// </summary>
		private enum DecoratorPartFormatOptions : byte
		{
			Html,
			PlainText,
		}

		#endregion

		#region Fields
		DecoratorPartOptions _decoratorPartOption;
		DecoratorPartFormatOptions _decoratorFormatOption;
		string _additionalData;
		string _decoratorBullet;
		#endregion

		#region Public Properties
		public override string Id { get { return "BC27DFC2-A4ED-4A54-99FE-9A0C69FAE13C"; } }
		#endregion

		#region Public Methods
		public override object OnGetValue(string data)
		{
			XmlDocument xdocument = XmlHelper.CreateXmlDocument(data, true);
			object returnValue;

			XmlNode node = xdocument.DocumentElement.SelectSingleNode("Resolver");
			object obj = this.ResolverManager.GetValue(node.OuterXml);

			XmlNode option = xdocument.DocumentElement.SelectSingleNode("DecoratorPartOption");
			// Enum.Parse is case-sensitive here, so the option text must match a member name
			// exactly, and an unknown name throws.
			_decoratorPartOption = (DecoratorPartOptions)Enum.Parse(typeof(DecoratorPartOptions), option.InnerText);

			XmlNode formatOption = xdocument.DocumentElement.SelectSingleNode("DecoratorPartFormatOption");
			_decoratorFormatOption = (DecoratorPartFormatOptions)Enum.Parse(typeof(DecoratorPartFormatOptions), formatOption.InnerText);

			XmlNode additionalData = xdocument.DocumentElement.SelectSingleNode("AdditionalData");
			if (additionalData != null)
				_additionalData = additionalData.InnerText;

			XmlNode decoratorBullet = xdocument.DocumentElement.SelectSingleNode("DecoratorBullet");
			if (decoratorBullet != null)
				_decoratorBullet = decoratorBullet.InnerText;

			if (_decoratorPartOption == DecoratorPartOptions.XmlEncode || _decoratorPartOption == DecoratorPartOptions.XmlDecode)
			{
				Func<string, string> codeFunc;
				if (_decoratorPartOption == DecoratorPartOptions.XmlDecode)
					codeFunc = ValueTypePartResolver.XmlDecode;
				else
					codeFunc = ValueTypePartResolver.XmlEncode;
				// For lists, each array element is encoded on its own, a single value becomes a
				// one-element array, and a null value gives an empty array.
				if (IsList)
				{
					List<string> r = new List<string>();
					if (obj != null && obj.GetType().IsArray)
						foreach (object o in (obj as System.Collections.ICollection))
							r.Add(codeFunc(o.ToString()));
					else if (obj != null)
						r.Add(codeFunc(obj.ToString()));
					return r.ToArray();
				}
				else
					return codeFunc(K2FieldResolver.FlattenIfList(obj).ToString());
			}
			else if (_decoratorPartOption == DecoratorPartOptions.FlattenList)
			{
				// Join the values using the supplied delimiter.
				if (obj.GetType().IsArray)
				{
					// The delimiter goes only between values: ["a","b","c"] with AdditionalData
					// "," gives "a,b,c", and a one-element array gives just its value.
					StringBuilder sb = new StringBuilder();
					int size = (obj as Array).Length;

					for (int index = 0; index < size; index++)
					{
						if (index < size - 1)
						{
							sb.Append((obj as Array).GetValue(index));
							sb.Append(_additionalData);
						}
						else
						{
							sb.Append((obj as Array).GetValue(index));
						}
					}

					return sb.ToString();
				}
				else
				{
					return obj;
				}
			}
			else if (_decoratorPartOption == DecoratorPartOptions.XmlList)
			{
				// Convert to a well-defined XML document using the supplied settings
				// Format: rootname=[xs:name,cat:categories];elementname=row;childelementnames=name:description;childasattribute=true;multiplerows=true"

				returnValue = obj;

				// AdditionalData is split into name=value pairs, and absent settings read as
				// empty. So no rootname means no wrapping root element, and a failed TryParse
				// leaves its flag false.
				string[] settings = _additionalData.Split(';');
				string rootname = GetSetting("rootname", settings);
				string elementname = GetSetting("elementname", settings);
				bool norootnode = String.IsNullOrEmpty(rootname);
				bool childasattribute = false;
				Boolean.TryParse(GetSetting("childasattribute", settings), out childasattribute);
				bool multiplerows = false;
				Boolean.TryParse(GetSetting("multiplerows", settings), out multiplerows);
				string[] childelementnames = GetSetting("childelementnames", settings).Split(':');

				// A value that is not an array is returned unchanged.
				if (obj.GetType().IsArray)
				{
					StringBuilder sb = new StringBuilder();

					if ((obj is Array) && ((obj as Array).Length > 0))
					{
						// Each row must itself be an array with no more values than
						// childelementnames, since its values are named by position. Example:
						// rootname=items, elementname=row, childelementnames=name:desc and rows
						// [["a","b"]] give <items><row><name>a</name><desc>b</desc></row></items>,
						// or <items><row name="a" desc="b"/></items> with childasattribute=true.
						if (!multiplerows)
						{
							// Assume that we have a collection of 1-dimenstion values which can be named individually or in a list
							if (!norootnode)
								sb.AppendFormat("<{0}>", rootname);

							foreach (object objrow in (obj as Array))
							{
								if (childasattribute)
									sb.AppendFormat("<{0}", elementname);
								else
									sb.AppendFormat("<{0}>", elementname);

								// EncodeXml leaves quotes, so attribute values escape them here.
								for (int ix = 0; ix < (objrow as Array).Length; ix++)
								{
									if (childasattribute)
										sb.AppendFormat(" {0}=\"{1}\"", childelementnames[ix], EncodeXml((objrow as Array).GetValue(ix).ToString()).Replace("\"", "&quot;"));
									else
										sb.AppendFormat("<{0}>{1}</{0}>", childelementnames[ix], EncodeXml((objrow as Array).GetValue(ix).ToString()));
								}

								// Rows shorter than the name list are padded with empty children
								// or attributes, so row ["a"] with names name:desc still gets an
								// empty desc.
								for (int ix = (objrow as Array).Length; ix < childelementnames.Length; ix++)
								{
									if (childasattribute)
										sb.AppendFormat(" {0}=\"\"", childelementnames[ix]);
									else
										sb.AppendFormat("<{0}></{0}>", childelementnames[ix]);
								}

								if (childasattribute)
									sb.Append("/>");
								else
									sb.AppendFormat("</{0}>", elementname);
							}

							if (!norootnode)
								sb.AppendFormat("</{0}>", rootname);
						}
						else
						{
							// Assume that we only have one childelementname value, but are working with multiple rows as a group.
							// Using this setting ensures that the output is well-format for malformed xml content such as "99%;99%;99%;99%;99%;99%;99%"
							if (!norootnode)
								sb.AppendFormat("<{0}>", rootname);

							// Each value of each row becomes its own element, named only with the
							// first child name. Rows [["1","2"]] with elementname=row and
							// childelementnames=v give <row><v>1</v></row><row><v>2</v></row>.
							foreach (object objrow in (obj as Array))
							{
								for (int ix = 0; ix < (objrow as Array).Length; ix++)
								{
									if (childasattribute)
										sb.AppendFormat("<{0}", elementname);
									else
										sb.AppendFormat("<{0}>", elementname);

									if (childasattribute)
										sb.AppendFormat(" {0}=\"{1}\"", childelementnames[0], EncodeXml((objrow as Array).GetValue(ix).ToString()).Replace("\"", "&quot;"));
									else
										sb.AppendFormat("<{0}>{1}</{0}>", childelementnames[0], EncodeXml((objrow as Array).GetValue(ix).ToString()));

									if (childasattribute)
										sb.Append("/>");
									else
										sb.AppendFormat("</{0}>", elementname);
								}
							}

							if (!norootnode)
								sb.AppendFormat("</{0}>", rootname);
						}

					}
					else
					{
						// An empty array yields just a self-closing element named by rootname.
						sb.AppendFormat("<{0} />", rootname);
					}

					returnValue = sb.ToString();
				}
				return returnValue;
			}
			else
			{
				// Default: format the values as a list
				returnValue = obj;
				// Array items are numbered from 1 for AppendFormattedText and get the header and
				// trailer only for Html. A TextValue gives the text form that matches the format
				// option, and any other value is returned as it is.
				if (obj.GetType().IsArray)
				{
					string s = string.Empty;
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						s = CreateHeaderData();
					int count = 0;
					foreach (object item in obj as Array)
					{
						count++;
						s += AppendFormattedText(item, count);
					}
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						s += CreateTrailerData();
					returnValue = s;
				}
				else if (obj is TextValue)
				{
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						returnValue = ((TextValue)obj).HtmlText;
					else
						returnValue = ((TextValue)obj).PlainText;
				}
			}

			return returnValue;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Escapes the string as XML text content by writing it through an XmlTextWriter into a
		/// StringWriter and returning what was written.
		/// </summary>
		private static string EncodeXml(string value)
		{
			StringWriter stringwriter = new StringWriter();
			XmlTextWriter xmlwriter = new XmlTextWriter(stringwriter);
			xmlwriter.WriteValue(value);
			return stringwriter.ToString();
		}

		// Create the header start to our decorator formatting.
		private string CreateHeaderData()
		{
			// Only bulleted and numbered lists get an opening tag; a simple list gets none because
			// its items carry their own <br>.
			string returnValue = string.Empty;

			switch (_decoratorPartOption)
			{
				case DecoratorPartOptions.BulletedList:
					returnValue = "<ul>";
					break;
				case DecoratorPartOptions.NumberedList:
					returnValue = "<ol>";
					break;
			}

			return returnValue;
		}

		// Appends the formatted text.
		private string AppendFormattedText(object item, int iterator)
		{
			// Example for item "x" at position 2: plain numbered gives "2 x" plus a new line, and
			// plain bulleted gives "  * x", or "  - x" with bullet "- ". The bullet sits directly
			// before the item, so any spacing must be part of the bullet. Options outside the
			// three list kinds give an empty string.
			string returnValue = string.Empty;

			switch (_decoratorPartOption)
			{
				case DecoratorPartOptions.BulletedList:
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						returnValue = "<li>" + item + "</li>";
					else
					{
						if (string.IsNullOrEmpty(_decoratorBullet))
							returnValue = "  * " + item + Environment.NewLine;
						else
							returnValue = "  " + _decoratorBullet + item + Environment.NewLine;
					}
					break;
				case DecoratorPartOptions.NumberedList:
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						returnValue = "<li>" + item + "</li>";
					else
						returnValue = iterator.ToString() + " " + item + Environment.NewLine;
					break;
				case DecoratorPartOptions.SimpleList:
					if (_decoratorFormatOption == DecoratorPartFormatOptions.Html)
						returnValue = item + "<br>";
					else
						returnValue = item + Environment.NewLine;
					break;
			}

			return returnValue;
		}

		// Create the trailer to our decorator formatting.
		private string CreateTrailerData()
		{
			// Closes the tag that CreateHeaderData opened, so the two switches must stay in step.
			string returnValue = string.Empty;

			switch (_decoratorPartOption)
			{
				case DecoratorPartOptions.BulletedList:
					returnValue = "</ul>";
					break;
				case DecoratorPartOptions.NumberedList:
					returnValue = "</ol>";
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// Matches the name ignoring case, and the first match wins. It returns the text between
		/// the first and second '=', so "rootname=items" gives "items"; an absent name gives an
		/// empty string.
		/// </summary>
		private string GetSetting(string name, string[] settings)
		{
			string returnvalue = string.Empty;
			foreach (string item in settings)
			{
				string[] setting = item.Split('=');
				if (string.Compare(name, setting[0], true) == 0)
					return setting[1];
			}
			return returnvalue;
		}

		#endregion
	}
}
