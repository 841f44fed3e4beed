using System;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents the SourceCode.Forms.Authoring schema version.
	/// </summary>
	internal sealed class Global
	{
		/// <summary>
		/// The schema version is the highest value defined in ApiVersion. It is computed once, by
		/// the static constructor.
		/// </summary>
		internal static int VERSION;
		/// <summary>The root XML node name.</summary>
		internal const string ROOT_NODE_NAME = "SourceCode.Forms";

		internal static int RENDER_VERSION = 3;


		static Global()
		{
			// Search for the highest API version in the enum...
			var apiVersions = (ApiVersion[])Enum.GetValues(typeof(ApiVersion));
			// Starting at 0 means a version of 0 results when the enum has only negative values.
			int maxApiVersion = 0;
			foreach (ApiVersion version in apiVersions)
			{
				var currentVersion = (int)version;
				if (currentVersion > maxApiVersion)
				{
					maxApiVersion = currentVersion;
				}
			}
			VERSION = maxApiVersion;
		}

		/// <summary>
		/// Reads and parses the version information from the specified stream object.
		/// </summary>
		/// <param name="reader">An XML reader containing the version information.</param>
		/// <returns><see langword="True"/> if version information found; otherwise returns <see langword="false"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null"/>.</exception>
		internal static Boolean ReadVersion(XmlReader reader, out Int32 version)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader", SR.GetString(SR.ErrorArgumentNull, "reader"));
			}
			version = 0;
			Boolean success = false;
			Boolean finish = false;
			// Only the first element is checked. Reading stops after it, or at the first end tag.
			while (!finish && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
			{
				XmlNodeType nodeType = reader.NodeType;
				if (nodeType == XmlNodeType.Element)
				{
					if (reader.Name == ROOT_NODE_NAME && reader.HasAttributes)
					{
						reader.MoveToFirstAttribute();
						do
						{
							switch (reader.Name)
							{
								case "Version":
									// A Version value that cannot be parsed leaves version at 0
									// but still reports success.
									Int32.TryParse(reader.Value, out version);
									success = true;
									break;
								default:
									break;
							}
						}
						while (reader.MoveToNextAttribute());
						reader.MoveToElement();
					}
					finish = true;
				}
			}
			return success;
		}

		/// <summary>
		/// Determine the type of CreationMethod from the
		/// values of isGenerated and IsUserModified
		/// </summary>
		/// <param name="isGenerated"></param>
		/// <param name="isUserModified"></param>
		/// <returns></returns>
		internal static CreationMethod GetCreationMethod(Boolean isGenerated, Boolean isUserModified)
		{
			CreationMethod creationMethod;
			if (isGenerated && !isUserModified)
			{
				creationMethod = CreationMethod.Generated;
			}
			else if (!isGenerated & isUserModified)
			{
				creationMethod = CreationMethod.UserModified;
			}
			else if (isUserModified)
			{
				creationMethod = CreationMethod.UserModified;
			}
			else
			{
				// Neither flag set gives Unknown.
				creationMethod = CreationMethod.Unknown;
			}
			return creationMethod;
		}
	}
}
