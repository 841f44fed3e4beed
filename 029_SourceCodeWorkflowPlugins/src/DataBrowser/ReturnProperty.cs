/*
 * Represents one return property of a process dependency as a draggable browser node. File and
 * Image returns expand to .XML, .FileName and .Content sub-nodes, and Hyperlink returns expand to
 * .Display and .Link sub-nodes, each built as an extended ReturnProperty. Other types do not
 * expand. On the first drag the dependency's property is cloned into ClonedPart and
 * SetSelectedPropertiesForClone marks which returns are chosen. The chosen properties are then
 * wrapped in a ComplexTypeReferenceFieldPart named after the dependency and serialized to a
 * stream. The return's Type string is parsed into PropertyType in four places, and each of them
 * needs it to name a valid member.
 */
using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using DD = SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	public class ReturnProperty : ObjectBrowserItem
	{
		private ProcessDependency _processDependency;
		private Return _returnProp;
		private ComplexTypeReferenceFieldPart _complexTypeReferenceFieldPart;
		private ISmartFormat _clonedPart;
		/// <summary>
		/// This is true for sub-nodes created by OnLoadItems. Such nodes display the text after the
		/// dot and never expand.
		/// </summary>
		private bool _extendedProp = false;

		public ReturnProperty(ObjectBrowserPlugin plugin, ProcessDependency dependency, Return returnProp) : this(plugin, dependency, returnProp, false) { }

		public ReturnProperty(ObjectBrowserPlugin plugin, ProcessDependency dependency, Return returnProp, bool extendedProp) : base(plugin)
		{
			_processDependency = dependency;
			_returnProp = returnProp;
			_extendedProp = extendedProp;

			this.Text = DisplayText();
			this.AllowDrag = true;
			// Both calls read _extendedProp, so they must come after it is assigned.
			this.AllowQuery = AllowQueryProperty();
		}
		internal ProcessDependency Dependancy
		{
			get { return _processDependency; }
		}
		internal SourceCode.Workflow.Design.ISmartFormat ClonedPart
		{
			get
			{
				// The clone is made once and cached, so later selection changes all land on the
				// same object.
				if (_clonedPart == null)
				{
					_clonedPart = _processDependency.Property.Clone<K2FieldPart>() as SourceCode.Workflow.Design.ISmartFormat;
				}
				return _clonedPart;
			}
		}
        internal Return ReturnProp
        {
            get { return _returnProp; }
        }
        public object GetDragData()
        {
            return DragData;
        }
        public override string DragDataFormat
        {
            get
            {
                return DD.ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }
        public override object DragData
        {
            get
            {
                try
                {
                    // The part is built only on the first drag. Later drags serialize the cached
                    // part again.
                    if (_complexTypeReferenceFieldPart == null)
                    {
                        SetSelectedPropertiesForClone();
                        var sft = ClonedPart.Properties.Clone<SmartFormatProperties>();
                        _complexTypeReferenceFieldPart = new ComplexTypeReferenceFieldPart(_processDependency.Name, sft);
                        // Choosing more than one return makes the part an Array. For a Hyperlink,
                        // selecting both .Display and .Link gives a count of at least 2.
                        if (_complexTypeReferenceFieldPart.GetSelectedReturn.Count > 1)
                        {
                            _complexTypeReferenceFieldPart.ListType = SourceCode.Framework.Data.ListType.Array;
                        }
                    }
                    return _complexTypeReferenceFieldPart.CloneToStream();
                }
                catch (Exception)
                {
                    // Any failure, such as a Type string that does not parse, returns null drag
                    // data instead of throwing.
                    return null;
                }
            }
        }
        protected override void OnLoadItems()
		{
			base.OnLoadItems();
			// Sub-nodes look up their returns in the dependency's own Property, not in ClonedPart.
			ISmartFormat sft = _processDependency.Property as ISmartFormat;
			switch ((SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), _returnProp.Type))
			{
				case SourceCode.SmartObjects.Client.PropertyType.File:
				case SourceCode.SmartObjects.Client.PropertyType.Image:
					// Only the text before the first dot is kept. A name "Photo" gives keys
					// "Photo.XML", "Photo.FileName" and "Photo.Content".
					string[] filePropName = _returnProp.Name.Split('.');
					Items.Add(new ReturnProperty(this.ObjectBrowserPlugin, _processDependency, sft.Properties.Returns[filePropName[0] + ".XML"], true));
					Items.Add(new ReturnProperty(this.ObjectBrowserPlugin, _processDependency, sft.Properties.Returns[filePropName[0] + ".FileName"], true));
					Items.Add(new ReturnProperty(this.ObjectBrowserPlugin, _processDependency, sft.Properties.Returns[filePropName[0] + ".Content"], true));
					break;
				case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
					string[] linkPropName = _returnProp.Name.Split('.');
					Items.Add(new ReturnProperty(this.ObjectBrowserPlugin, _processDependency, sft.Properties.Returns[linkPropName[0] + ".Display"], true));
					Items.Add(new ReturnProperty(this.ObjectBrowserPlugin, _processDependency, sft.Properties.Returns[linkPropName[0] + ".Link"], true));
					break;
				default:
					break;
			}
		}

		private void SetSelectedPropertiesForClone()
		{
			// A base node selects returns according to its type. An extended sub-node selects only
			// its own return.
			if (!_extendedProp)
			{
				switch ((SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), _returnProp.Type))
				{
					case SourceCode.SmartObjects.Client.PropertyType.File:
					case SourceCode.SmartObjects.Client.PropertyType.Image:
						string[] fileProp = _returnProp.Name.Split('.');
						// For File and Image only .XML ends up selected, and .FileName and
						// .Content are cleared explicitly.
						ClonedPart.Properties.Returns[fileProp[0] + ".FileName"].IsSelected = false;
						ClonedPart.Properties.Returns[fileProp[0] + ".Content"].IsSelected = false;
						ClonedPart.Properties.Returns[fileProp[0] + ".XML"].IsSelected = true;
						break;
					case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
						string[] linkProp = _returnProp.Name.Split('.');
						ClonedPart.Properties.Returns[linkProp[0] + ".Display"].IsSelected = true;
						ClonedPart.Properties.Returns[linkProp[0] + ".Link"].IsSelected = true;
						break;
					default:
						ClonedPart.Properties.Returns[_returnProp.Name].IsSelected = true;
						break;
				}
			}
			else
			{
				ClonedPart.Properties.Returns[_returnProp.Name].IsSelected = true;
			}

		}
		private string DisplayText()
		{
			string displayText = _returnProp.DisplayName;
			switch ((SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), _returnProp.Type))
			{
				case SourceCode.SmartObjects.Client.PropertyType.File:
				case SourceCode.SmartObjects.Client.PropertyType.Image:
				case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
					string[] propName = _returnProp.Name.Split('.');
					if (!_extendedProp)
					{
						// A base node shows the prefix, for example "Photo".
						displayText = propName[0];
					}
					else
					{
						// An extended node shows the part after the first dot, so "Link.Display"
						// shows "Display". This needs at least one dot in the name.
						displayText = propName[1];
					}
					break;
				default:
					break;
			}
			return displayText;
		}

		private bool AllowQueryProperty()
		{
			bool allowQuery = false;
			// Only base File, Image and Hyperlink nodes can expand, matching the cases that
			// OnLoadItems fills. Extended nodes stay as leaves.
			if (!_extendedProp)
			{
				switch ((SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), _returnProp.Type))
				{
					case SourceCode.SmartObjects.Client.PropertyType.File:
					case SourceCode.SmartObjects.Client.PropertyType.Image:
					case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
						allowQuery = true;
						break;
					default:
						break;
				}
			}

			return allowQuery;
		}
	}
}
