using System;
using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	public class SetupReader
	{
		public static XmlNode GetConfigSection( string ConfigFilePath, string SectionName)
		{
			XmlDocument doc = new XmlDocument();
			// External entities and DTDs are not resolved while loading, so the config file never
			// pulls in other files or URLs.
			doc.XmlResolver = null;
			doc.Load( ConfigFilePath );
			// Returns null when the root element has no child matching SectionName; every getter
			// below treats a null node as "use the default".
			XmlNode setup = doc.DocumentElement.SelectSingleNode( SectionName );
			return setup;
		}

		/// <summary>
		/// A missing node, missing attribute or value that Convert.ToBoolean cannot parse all yield
		/// Default.
		/// </summary>
		public static bool GetBool( XmlNode Node, string Path, string Attribute, bool Default )
		{
			//If Node is null return default
			if ( Node == null )
				return Default;

			//safely navigate, ignore exceptions and return default
			try
			{
				XmlAttribute attribute;
				XmlNode node = GetNode( Node, Path );
				if ( node != null )
				{
					attribute = node.Attributes[Attribute];
					if ( attribute != null )
						return Convert.ToBoolean( attribute.Value );
				}
			}
			catch(Exception)
			{}

			//on failure return default
			return Default;
		}

		/// <summary>
		/// Same as the overload above with a default of true, so a missing setting reads as
		/// enabled.
		/// </summary>
		public static bool GetBool( XmlNode Node, string Path, string Attribute )
		{
			//If Node is null return default
			if ( Node == null )
				return true;

			//safely navigate, ignore exceptions and return default
			try
			{
				XmlAttribute attribute;
				XmlNode node = GetNode( Node, Path );
				if ( node != null )
				{
					attribute = node.Attributes[Attribute];
					if ( attribute != null )
						return Convert.ToBoolean( attribute.Value );
				}
			}
			catch(Exception)
			{}

			//on failure return default
			return true;
		}

		public static int GetInt( XmlNode Node, string Path, string Attribute, int Default )
		{
            //If Node is null or invalid return default
			if ( Node == null )
				return Default;
            //safely navigate, ignore exceptions and return default
			try
			{
				// A missing node or attribute throws a NullReferenceException here, which the
				// catch turns into Default.
				return Convert.ToInt32( GetNode( Node, Path ).Attributes[Attribute].Value );
			}
			catch(Exception)
			{}

			//on failure return default
			return Default;
		}

		public static int GetInt( XmlNode Node, string Path, string Attribute )
		{
			//If Node is null return default
			if ( Node == null )
				return 0;

			//safely navigate, ignore exceptions and return default
			try
			{
				// Any failure, including a missing attribute or a non-numeric value, yields 0.
				return Convert.ToInt32( GetNode( Node, Path ).Attributes[Attribute].Value );
			}
			catch(Exception)
			{}

			//on failure return default
			return 0;
		}

		public static string GetString( XmlNode Node, string Path, string Attribute, string Default )
		{
			//If Node is null return default
			if ( Node == null )
				return Default;

			//safely navigate, ignore exceptions and return default
			try
			{
				XmlAttribute attribute;
				XmlNode node = GetNode( Node, Path );
				if ( node != null )
				{
					attribute = node.Attributes[Attribute];
					if ( attribute != null )
						return attribute.Value;
				}
			}
			catch(Exception)
			{}

			//on failure return default
			return Default;
		}

		public static string GetString( XmlNode Node, string Path, string Attribute )
		{
			//If Node is null return default
			if ( Node == null )
				return string.Empty;

			//safely navigate, ignore exceptions and return default
			try
			{
				// A missing node or attribute throws here and the catch returns string.Empty.
				return GetNode( Node, Path ).Attributes[Attribute].Value;
			}
			catch(Exception)
			{}

			//on failure return default
			return string.Empty;
		}
		/// <summary>
		/// An empty or null Path returns Node itself, so attributes can be read from the section
		/// node directly.
		/// </summary>
		internal static XmlNode GetNode( XmlNode Node, string Path )
		{
			//attempt to get setup node
			if ( Node == null )
				return null;

			//If the Path is not empty
			if ( Path != null && Path.Length > 0 )
				{
					Node = Node.SelectSingleNode ( Path );
				}

			return Node;
		}
	}
}
