using System;
using System.Collections;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents the hierarchical layout of the object on the view
	/// </summary>
	public class Canvas : BaseObject
	{
		/// <summary>
		/// The "Canvas" item XML node name
		/// </summary>
		internal const string ITEM_NODE_NAME = "Canvas";

		/// <summary>
		/// Backing store for Layout. It stays null until the Layout getter or setter runs, so a
		/// canvas that was never given a layout saves no Layout property and writes no layout XML.
		/// </summary>
		private ILayoutInternal _layout;

		/// <summary>
		/// Parameterless constructor, which lets base cloning and loading create an empty instance
		/// before its state is copied in.
		/// </summary>
		private Canvas() { }

		internal Canvas(BaseObject parent)
		{
			// Owned by the parent object. No layout is created here; one is made on first access
			// to Layout.
			Container = parent;
		}

		/// <summary>
		/// Construct a new instance of the <see cref="Canvas"/> class.
		/// </summary>
		/// <param name="layout">An <see cref="ILayout"/> implementation to set the root of the canvas as.</param>
		public Canvas(ILayout layout)
		{
			Layout = layout;
		}

		/// <summary>
		/// The <see cref="ILayout"/> object that is the root of this canvas.
		/// </summary>
		public ILayout Layout
		{
			get
			{
				// Lazy default: the first read of Layout on an empty canvas creates a FlowLayout
				// root, which also marks the layout as a property change.
				if (_layout == null)
				{
					// create a flowlayout as the root
					FlowLayout inner = new FlowLayout(this);
					this.Layout = inner; // cant set _layout because we need to pass it to Layout.Set() first
				}

				return _layout;
			}

			set
			{
				// A canvas always keeps a root layout. To drop one, dispose the canvas instead of
				// assigning null.
				if (value == null)
					throw new ArgumentNullException("value");

				// Detach the old root before attaching the new one, so the old layout no longer
				// reports this canvas as its container.
				if (_layout != null)
					_layout.Container = null;

				if (value != null)
					(value as ILayoutInternal).Container = this;

				// The value must implement ILayoutInternal. If it does not, the Container
				// assignment above throws NullReferenceException before this point is reached.
				base.OnNotifyPropertyChanged<ILayoutInternal>("Layout", ref _layout, value as ILayoutInternal);
			}
		}

		/// <summary>
		/// Returns null. <see cref="Canvas"/> is not a list object.
		/// </summary>
		protected override IEnumerable ContainedList { get { return null; } }

		/// <summary />
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// When the content has no Layout property, the current layout is kept as it is; it is
			// not reset to the default.
			if (content.HasProperty("Layout"))
				this.Layout = (ILayout)content.GetPropertyAsPersistableObject("Layout");
		}

		/// <summary />
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Checks the field rather than the property, so saving never creates the default
			// FlowLayout as a side effect.
			if (_layout != null)
				content.SetProperty("Layout", (PersistableObject)Layout);
		}

		/// <summary />
		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				// clear up any resource here that need to be "manually" cleared up        
				if (disposing)
				{
					// set any large objects/reference types to null
					if (_layout != null && _layout is IDisposable)
						(_layout as IDisposable).Dispose();
				}

				// Cleared even when not disposing, so a finalized canvas drops its reference
				// without touching the layout object itself.
				_layout = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the XML string back into the current view collection.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read the XML from.</param>
		/// <param name="defaultLayoutType">The <see cref="LayoutType"/> to apply to the reader.</param>
		/// <exception cref="System.ObjectDisposedException">Occurs if the instance has been disposed.</exception>
		/// <exception cref="System.ArgumentNullException">Occurs if <paramref name="reader"/> is null.</exception>
		internal void ReadXml(XmlReader reader, LayoutType defaultLayoutType)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);

			if (reader == null)
				throw new ArgumentNullException("reader");

			// Read node properties
			LayoutType layoutType = defaultLayoutType;

			if (reader.HasAttributes)
			{
				// Attributes are scanned before the element is consumed. MoveToElement returns the
				// reader to the element so ReadStartElement works.
				reader.MoveToFirstAttribute();

				do
				{
					string attributeName = reader.Name;
					// Only LayoutType is read here. Other attributes are ignored, and a value that
					// cannot be parsed makes EnumParser throw.
					if (attributeName == "LayoutType")
						layoutType = EnumParser<LayoutType>.Parse(reader.Value, true);

				} while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			//end of the parent node element
			string endNodeName = reader.Name;

			// IsEmptyElement has to be read before ReadStartElement, because afterwards the reader
			// sits on the next node. An element like <Canvas/> has no end tag to consume.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
				return;

			// The loop stops on an end tag with the same name as the opening element. If several
			// layout elements appear, the last one read replaces the earlier ones.
			while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(endNodeName))
			{
				if (LayoutUtil.IsLayoutElement(reader.Name))
				{
					this.Layout = LayoutUtil.ReadLayoutXml(this, reader, false, false, layoutType);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the current view collection as an XML string.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the viewcollection to.</param>
		/// <param name="defaultLayoutType">The default <see cref="LayoutType"/> to apply to the writer.</param>
		/// <exception cref="System.ObjectDisposedException">Occurs if the instance has been disposed.</exception>
		/// <exception cref="System.ArgumentNullException">Occurs if the <paramref name="writer"/> is null.</exception>
		internal void WriteXml(XmlWriter writer, LayoutType defaultLayoutType)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);

			if (writer == null)
				throw new ArgumentNullException("writer");

			// The LayoutType attribute is written only when it differs from the default, which
			// ReadXml uses when the attribute is missing. This keeps round trips symmetric.
			if (_layout != null && _layout.LayoutType != defaultLayoutType)
				writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());

			if (_layout != null)
				_layout.WriteXml(writer);
		}

		/// <summary />
		protected override ValidationErrorCollection Validate()
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			var baseErrors = base.Validate();

			// Because a Guid is a value type, it will never be null therefore we only need to test for it being empty
			if (this.Guid.Equals(Guid.Empty))
				baseErrors.Add(new ValidationError(Resources.ValidationCanvasGuidNullOrEmpty, false, this, "ValidationCanvasGuidNullOrEmpty"));

			return baseErrors;
		}

		internal override void UpdateClonedGuids()
		{
			// Only the layout subtree gets new identifiers here; this canvas's own Guid is left to
			// the base implementation.
			if (_layout is BaseObject)
				((BaseObject)_layout).UpdateClonedGuids();
		}

		/// <summary />
		public override T Clone<T>()
		{
			Canvas result = base.Clone<Canvas>();

			// The layout is deep-cloned through its own Clone. Assigning it through the setter
			// reparents the copy to the result canvas.
			if (_layout != null)
				result.Layout = (ILayoutInternal)_layout.Clone<PersistableObject>();

			return result as T;
		}

	}
}
