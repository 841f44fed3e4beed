using SourceCode.PersistableObjects.Dom.Properties;

using System;

using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace SourceCode.PersistableObjects.Dom
{
	/// <summary>
	/// Base of the tree; each node knows its parent container and the document it currently belongs
	/// to.
	/// </summary>
	public abstract class PoNode:ICloneable
	{
		private PoContainer _parent;
		
		public PoContainer Parent
		{
			get
			{
				return _parent;
			}
			// Setting the parent also moves the node between documents, so parent changes must go
			// through this setter.
			internal set
			{
				_parent = value;
				UpdateDocument();
			}
		}

		public PoDocument Document
		{
			get;
			private set;
		}

		public abstract void WriteTo(XmlWriter writer);


		public abstract object Clone();

		/// <summary>
		/// Replaces this node with the provided replacement. Can be used to replace values of an XML tree node conveniently. The parent container must be specified.
		/// 
		/// </summary>
		/// <param name="replacement">The replacement object</param>
		/// <exception cref="InvalidOperationException">This exception is thrown when the node has no parent node. Parent node must be specified.</exception>
		public void ReplaceWith(PoNode replacement)
		{
			if(Parent == null)
			{
				throw new InvalidOperationException(Resources.UnparentedNodeReplacement);
			}
			else
			{
				Parent.ReplaceChild(this, replacement);
			}

		}


		/// <summary>
		/// The document is the parent itself when the parent is a document, otherwise the parent's
		/// document; a node without a parent has none.
		/// </summary>
		internal virtual void UpdateDocument()
		{
			var oldDoc = Document;
			var newDoc = (Parent as PoDocument) ?? Parent?.Document;

			if(!ReferenceEquals(oldDoc, newDoc))
			{
				Document = newDoc;

				// The old document is told of the removal before the new one of the addition, and
				// only when the document actually changes.
				oldDoc?.NotifyRemove(this);
				Document?.NotifyAdd(this);
			}

		}



		public override string ToString()
		{
			return ToString(SaveOptions.None);
		}

		public string ToString(SaveOptions saveOptions)
		{

			// SaveOptions.None gives indented output with attributes on separate lines; any other
			// option writes compact text.
			using(StringWriter writer = new StringWriter())
			using(XmlWriter xwriter = XmlWriter.Create(writer, new XmlWriterSettings()
			{
				CloseOutput = false,
				Indent = saveOptions == SaveOptions.None,
				IndentChars = saveOptions == SaveOptions.None ? "  " : "",
				NewLineOnAttributes = saveOptions == SaveOptions.None,
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment
			})
			)
			{

				WriteTo(xwriter);
				// Fragment output may leave nothing to close, so a failure in WriteEndDocument is
				// ignored.
				try
				{
					xwriter.WriteEndDocument();
				}
				catch
				{
				}

				xwriter.Flush();

				return writer.ToString();
			}
		}




		/// <summary>
		/// The node counts as under itself, since the walk starts at this node.
		/// </summary>
		public virtual bool IsUnder(PoContainer parent)
		{
			if(parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			PoNode node = this;
			while(node != null)
			{
				if(ReferenceEquals(node, parent))
				{
					return true;
				}
				node = node.Parent;
			}
			return false;
		}
	}
}
