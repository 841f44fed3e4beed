/*
 * Renders a tree control whose nodes come from a chain of SmartObjects described in the RootSO
 * XML, where the element nested n levels under Root configures tree level n. On creation the first
 * level is listed and handed to the client-side extender as its start nodes. Later client
 * callbacks reach RaiseCallbackEvent, which either lists the children of one clicked node or
 * rebuilds the path down to a stored value. GetLevelXml turns one level's list result into <nodes>
 * XML whose node ids are "value_level", and GetJoinedXml finds a value's ancestors with one joined
 * list call. Both read the shared server field, so a connection must be opened before they run and
 * cleaned up afterwards.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Implements ICallbackEventHandler so the client can request tree levels without a postback;
	/// RaiseCallbackEvent stores its reply in _returnFromEvent, which GetCallbackResult then
	/// returns.
	/// </summary>
	public class Tree : BaseControl, ICallbackEventHandler
    {
		private bool _isVisible = true;
		/// <summary>
		/// Holds the configuration XML; when empty, no SmartObject is queried and every level comes
		/// back as an empty string.
		/// </summary>
		private string _rootSO = "";
		private string _returnFromEvent;
		private TreeExtender _treeExtender;
		private Unit _defaultWidth = new Unit(99, UnitType.Percentage);
		private Unit _defaultHeight = new Unit(100, UnitType.Pixel);

		/// <summary>
		/// Connection read by GetLevelXml and GetJoinedXml; it is opened and cleaned up around each
		/// use in CreateChildControls and RaiseCallbackEvent.
		/// </summary>
		private SmartObjectClientServer server;

		private	string _displayTemplate;
		private string _valueProperty;
		private Unit _height;
		private Unit _width;

		private string _toolTip = "";
		private string _waterMarkText = "";
		private bool _isBorderless = false;
		private WebStyleBuilder _webStyleBuilder;

		#region Defaults

		public Tree()
		{
			ControlHelper.HandleExtraPaths(this, null, new[] { "TreeBehaviour:SourceCode.Forms.Controls.Web.Tree.JS.TreeBehavior.js"}, null, null);

			Name = "Tree";
			FriendlyName = "Tree";

			// Only fonts and background from Styles are applied to the outer panel; the other
			// style groups are turned off.
			_webStyleBuilder = new WebStyleBuilder();
			_webStyleBuilder.DoBorders = false;
			_webStyleBuilder.DoColumnSpacing = false;
			_webStyleBuilder.DoFonts = true;
			_webStyleBuilder.DoMargins = false;
			_webStyleBuilder.DoPadding = false;
			_webStyleBuilder.DoTextAlign = false;
			_webStyleBuilder.DoVerticalAlign = false;
			_webStyleBuilder.DoBackground = true;
		}
		#endregion

		#region Public Properties

		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		public string RootSO
		{
			set { _rootSO = value; }
		}

		public string DisplayTemplate
		{
			get { return _displayTemplate; }
			set { _displayTemplate = value; }
		}

		public string ValueProperty
		{
			get { return _valueProperty; }
			set { _valueProperty = value; }
		}

		public Unit Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public Unit Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public string Tooltip
		{
			get { return _toolTip; }
			set { _toolTip = value; }
		}

		public string WaterMarkText
		{
			get { return _waterMarkText; }
			set { _waterMarkText = value; }
		}

		public bool IsBorderless
		{
			get { return _isBorderless; }
			set { _isBorderless = value; }
		}

		#endregion

		#region Overidden Methods

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			var cs = Page.ClientScript;
			// Requesting a callback reference makes the page emit its client callback script; the
			// returned string is not kept.
			cs.GetCallbackEventReference(this, "", "", "");
			// The extender is created in CreateChildControls, so that must have run before
			// CallbackID is set; UniqueID lets client callbacks reach this control's
			// RaiseCallbackEvent.
			EnsureChildControls();
			_treeExtender.CallbackID = UniqueID;
		}

		protected override void CreateChildControls()
		{
			TextArea tree = new TextArea();
			tree.ID = ControlID + "_Tree";
			tree.IsBorderless = _isBorderless;
			// A borderless textarea gets no explicit size, and the extender below gets none
			// either.
			if (!_isBorderless)
			{
				tree.Height = _height;
				tree.Width = _width;
			}
			tree.IsVisible = _isVisible;
			tree.Disabled = !IsParentEnabled || !IsEnabled;
			tree.Description = _toolTip;
			tree.Watermark = _waterMarkText;
			Controls.Add(tree);

			_treeExtender = new TreeExtender();
			_treeExtender.ControlID = ControlID;
			_treeExtender.TargetControlID = ControlID + "_Tree";
			// The connection is opened only when a configuration exists, because GetLevelXml
			// touches server only then; the finally block releases it even if listing fails.
			if (!String.IsNullOrEmpty(_rootSO))
			{
				server = ConnectionClass.GetSmartObjectClient();
				try
				{
					_treeExtender.StartNodes = GetLevelXml("1");
				}
				finally
				{
					ConnectionClass.Cleanup(server);
				}
			}
			else
			{
				// With no configuration GetLevelXml returns an empty string without using server.
				_treeExtender.StartNodes = GetLevelXml("1");
			}
			_treeExtender.ValueProperty = _valueProperty;
			_treeExtender.DisplayTemplate = _displayTemplate;
			_treeExtender.IsEnabled = IsEnabled;
			_treeExtender.IsParentEnabled = IsParentEnabled;
			_treeExtender.IsVisible = IsVisible;
			_treeExtender.IsParentVisible = IsParentVisible;
			_treeExtender.IsBorderless = _isBorderless;
			_treeExtender.WaterMarkText = _waterMarkText;
			if (!_isBorderless)
			{
				_treeExtender.Height = _height.ToString();
				_treeExtender.Width = _width.ToString();
			}
			Controls.Add(_treeExtender);
			base.CreateChildControls();
		}

		public override void RenderControl(HtmlTextWriter writer)
		{
			base.RenderControl(writer);

			// Only Normal and Precreated states draw the outer panel; in other states only the
			// base rendering is written.
			if (State == ControlState.Normal || State == ControlState.Precreated)
			{
				PanelInternal outerPanel = new PanelInternal();
				outerPanel.ControlID = ControlID + "_panel";
				outerPanel.CssClass = "tree-outer-panel image";
				outerPanel.Width = _width;
				// An unset Height falls back to 100 pixels; Width is passed through as set.
				outerPanel.Height = _height.IsEmpty ? _defaultHeight : _height;

				if (_isBorderless)
				{
					outerPanel.CssClass += " borderless";
				}
				// A precreated tree is always shown disabled and skips the custom styles.
				if (State == ControlState.Precreated)
				{
					outerPanel.CssClass += " disabled";
				}
				else if (!IsEnabled)
				{
					outerPanel.CssClass += " disabled";
				}

                if (!IsVisible)
                {
                    outerPanel.CssClass += " invisible-attachment";
                }

				if (State != ControlState.Precreated)
				{
					_webStyleBuilder.SetStyles(Styles, outerPanel);
				}

				LabelInternal label = new LabelInternal();
				label.ControlID = ControlID + "_Label";
				outerPanel.Controls.Add(label);

				outerPanel.RenderControl(writer);
			}
		}

		#endregion

		#region ICallbackEventHandler Methods

		public string GetCallbackResult()
		{
			return _returnFromEvent;
		}

		/// <summary>
		/// An empty CurrentValue means a node was expanded: for "Dept7_2;" the level 3 items under
		/// Dept7 are returned together with the node id Dept7_2. Otherwise the tree is rebuilt from
		/// level 1 down to the ancestors of CurrentValue.
		/// </summary>
		public void RaiseCallbackEvent(string eventArgument)
		{
			TreeEventArgs eArgs = new TreeEventArgs(eventArgument);

			try
			{
				server = ConnectionClass.GetSmartObjectClient();
				
				if (eArgs.CurrentValue == "")
				{
					// SelectedLevel is converted to an integer and incremented to name the level
					// being listed.
					_returnFromEvent = string.Format("<Result>{0}<Node>{1}_{2}</Node></Result>", GetLevelXml((Convert.ToInt32(eArgs.SelectedLevel) + 1).ToString(), eArgs.SelectedNodeValue), SecurityElement.Escape(eArgs.SelectedNodeValue), SecurityElement.Escape(eArgs.SelectedLevel));
				}
				else
				{
					XmlDocument config = XmlHelper.CreateXmlDocument(_rootSO);
					int currentLevel = 0;
					// Counts the configured depth: with Root containing A, A containing B and B
					// containing C, the loop stops at 3.
					while (config.SelectSingleNode("Root" + GetLevel(currentLevel + 1)) != null)
					{
						currentLevel++;
					}

					string returnXml = string.Empty;
					XmlDocument xdoc = new XmlDocument();
					XmlHelper.LoadXmlDocument(xdoc, GetLevelXml("1"));

					// A single-level tree has no ancestors to open, so only level 1 is returned.
					if (currentLevel > 1)
					{
						//Get Full Xml
						XmlDocument xFull = XmlHelper.CreateXmlDocument(GetJoinedXml(eArgs.CurrentValue, currentLevel));

						XmlNodeList xNodes = xFull.SelectNodes("nodes/*");
						// Joined nodes arrive in ascending level order, so each parent is already
						// in xdoc when its children are inserted; with depth 3 the level='2' node
						// fills a level-1 node, and the level='3' node then fills a level-2 node
						// inside it.
						for (int i = 0; i < xNodes.Count; i++)
						{
							XmlNode xnode = xNodes[i];
							int level = Convert.ToInt32(xnode.Attributes["level"].Value) - 1;	//Need to take off one beacuse the level is the next one out
							XmlDocument levelXml = XmlHelper.CreateXmlDocument(GetLevelXml(xnode.Attributes["level"].Value, xnode.Attributes["value"].Value));
							// Node ids are value_level, as written by GetLevelXml, so this finds
							// the ancestor by its value at its own depth.
							XmlNode parentNode = xdoc.SelectSingleNode("nodes" + GetLevel(level) + "[@id=" + XmlHelper.XPathParameterEncode(xnode.Attributes["value"].Value + "_" + level) + "]");
							// Replacing InnerXml copies the child node elements from the level
							// document under the ancestor.
							parentNode.InnerXml = levelXml.DocumentElement.InnerXml;

							XmlElement parent = (XmlElement)xdoc.SelectSingleNode("nodes" + GetLevel(level) + "[@id=" + XmlHelper.XPathParameterEncode(xnode.Attributes["value"].Value + "_" + level) + "]");
							parent.SetAttribute("open", "true");
						}
					}

					returnXml = xdoc.OuterXml;

					// Data carries the looked-up value and the configured depth, not the depth at
					// which the value was found.
					_returnFromEvent = string.Format("<Result>{0}<Data>{1}_{2}</Data></Result>", returnXml, SecurityElement.Escape(eArgs.CurrentValue), currentLevel);
				}
			}
			finally
			{
				ConnectionClass.Cleanup(server);
			}
		}

		private string GetLevel(int level)
		{
			string levelString = "";
			for (int i = 0; i < level; i++)
			{
				levelString += "/*";
			}
			return levelString;
		}

		private string GetLevelXml(string Level)
		{
			return GetLevelXml(Level, "");
		}
	
		/// <summary>
		/// Level is a 1-based depth passed as a string. The level's list method runs once, filtered
		/// by its ForeignProperty when a value is given. Each item becomes a node with id
		/// value_level. Its value is the next level's ParentProperty read from the item when a
		/// deeper level exists, or the level's own ValueProperty at the last level, and haschildren
		/// marks nodes that can expand.
		/// </summary>
		private string GetLevelXml(string Level, string SelectedValue)
		{
            if (!String.IsNullOrEmpty(_rootSO))
            {
                XmlDocument xdoc = XmlHelper.CreateXmlDocument(_rootSO);
                XmlNode childNode = null;
                XmlNode node = xdoc.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level)));
                string value = "";

                bool hasChild = (xdoc.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level) + 1)) != null);
                if (hasChild)
                {
                    childNode = xdoc.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level) + 1));
                }

                SmartObject so = null;

                so = server.GetSmartObject(new Guid(node.Attributes["Guid"].Value));
                so.ResultName = node.Attributes["Guid"].Value;
                so.MethodToExecute = so.Default.DefaultMethods["list"].Method.Name;

                // Listing runs only for a selected parent or for the first level with no
                // selection; any other call returns an empty string.
                if (SelectedValue != "" || (Int32.Parse(Level) == 1 && string.IsNullOrEmpty(SelectedValue)))
                {
                    // A property that is not found is skipped, and any exception while setting the
                    // filter is caught and ignored before the list runs.
                    try
                    {
						var xmlAttribute = node.Attributes["ForeignProperty"];
						if (xmlAttribute != null && xmlAttribute.Value != null)
						{
							SmartProperty prop = so.Properties[xmlAttribute.Value];
							if (prop != null)
								so.Properties[node.Attributes["ForeignProperty"].Value].Value = SelectedValue;
						}
					}
					catch { }

                    SmartObjectList sol = server.ExecuteList(so);

                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append("<nodes>");
                    foreach (SmartObject item in sol.SmartObjectsList)
                    {
						if (hasChild)
						{
							value = item.Properties[childNode.Attributes["ParentProperty"].Value].Value;
						}
						else
						{
							value = item.Properties[node.Attributes["ValueProperty"].Value].Value;
						}

						// Values and display text are escaped for the single-quoted attributes;
						// for example, value Dept7 at level 2 gives id='Dept7_2'.
						stringBuilder.AppendFormat("<node id='{0}_{2}' text='{1}'{3} value='{0}' soguid='{4}'/>", SecurityElement.Escape(value), SecurityElement.Escape(item.Properties[node.Attributes["DisplayProperty"].Value].Value), Convert.ToInt32(Level), hasChild ? " haschildren='true'" : "", SecurityElement.Escape(node.Attributes["Guid"].Value));
                    }
                    stringBuilder.Append("</nodes>");
                    return stringBuilder.ToString();
                }

                return "";
            }
            else
            {
                return "";
            }
		}

		#region Using the Database to create joins !!!!!

		//Function to get a joined SmartObject down x number of levels
		private string GetJoinedXml(string currentValue, int levels)
		{
			// Lists the deepest configured level filtered by ValueProperty equal to currentValue,
			// left-outer-joined up through each parent level, then reads the ancestors'
			// identifying values from the first result row. Each join matches the child's
			// ForeignProperty against the parent property named by the child level's
			// ParentProperty, the same pair GetLevelXml uses to link levels.
			StringBuilder xml = new StringBuilder();
			try
            {
				XmlDocument config = XmlHelper.CreateXmlDocument(_rootSO);
				XmlNode parentNode = config.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(levels)));

				SmartObject currentSo = null;
				currentSo = server.GetSmartObject(new Guid(parentNode.Attributes["Guid"].Value.ToString()));
				currentSo.ResultName = parentNode.Attributes["Guid"].Value;
				currentSo.MethodToExecute = currentSo.Default.DefaultMethods["list"].Method.Name;

				SmartObjectList sol = new SmartObjectList();
				JoinDetails jo = new JoinDetails();
				jo.From = currentSo;
				for (int i = levels; i > 1; i--)
				{
					XmlNode pNode = config.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i)));
					XmlNode cNode = config.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i - 1)));
					Join j = new Join();
					j.From = currentSo;
					currentSo.ResultName = pNode.Attributes["Guid"].Value;
					j.From.ResultName = pNode.Attributes["Guid"].Value;
					j.From.MethodToExecute = currentSo.MethodToExecute;
					SmartObject so = server.GetSmartObject(new Guid(cNode.Attributes["Guid"].Value));
					j.To = so;
					j.To.ResultName = so.Guid.ToString();
					j.To.MethodToExecute = so.Default.DefaultMethods["list"].Method.Name;
					so.ResultName = so.Guid.ToString();
					// Only the deepest SmartObject receives the currentValue filter.
					if (i == levels)
					{
						currentSo.Properties[pNode.Attributes["ValueProperty"].Value].Value = currentValue;
					}
					j.Type = JoinType.LeftOuter;
					SmartProperty smartProperty = currentSo.Properties[pNode.Attributes["ForeignProperty"].Value];
					SmartProperty toProperty = so.Properties[pNode.Attributes["ParentProperty"].Value];
					j.AddCondition(toProperty, smartProperty);
					jo.Joins.Add(j);

					// The next pass joins from this parent up to its own parent.
					currentSo = so;
				}

				// run the list method
				SmartObjectList soList = server.ExecuteList(jo, "");

				xml.Append("<nodes>");
				// No match yields "<nodes></nodes>", so no ancestor is opened.
				if (soList.SmartObjectsList.Count == 0)
				{
					xml.Append("</nodes>");
					return xml.ToString();
				}
				SmartObject joSo = soList.SmartObjectsList[0];

				// For ancestor level i, the joined property that belongs to level i's SmartObject
				// and is named by level i+1's ParentProperty holds the value identifying the
				// level-i node, since GetLevelXml builds that node's value from the same property.
				// It is emitted with level i+1, the level its children live on.
				for (int i = 1; i < levels; i++)
				{
					XmlNode pNode = config.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i)));
					XmlNode cNode = config.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i + 1)));
					foreach (SmartProperty sp in joSo.JoinedProperties)
					{
						if ((sp.JoinedSmartObjectGuid == pNode.Attributes["Guid"].Value) && (cNode.Attributes["ParentProperty"].Value == sp.Name))
						{
							xml.AppendFormat("<node level='{0}' value='{1}' Guid='{2}'/>", (i + 1), SecurityElement.Escape(sp.Value), SecurityElement.Escape(pNode.Attributes["Guid"].Value));
						}
					}
				}
				xml.Append("</nodes>");
			}
			catch (Exception)
			{
				throw;
			}
			return xml.ToString();
		}
		#endregion
		#endregion
	}

    #region TreeEventArgs

    public class TreeEventArgs : EventArgs
    {

        #region Private members

        private readonly string _selectedNodeValue;
        private readonly string _selectedLevel;
        private readonly string _currentValue;
        #endregion Private members

        #region Constructor

        #region Public Constructors

        /// <summary>
        /// Expects at least one ';' in args, because the second split part is read directly.
        /// Without '_' the whole first part becomes the node value and SelectedLevel stays null.
        /// Example: "a_b_2;" gives value a_b, level 2 and an empty CurrentValue.
        /// </summary>
        public TreeEventArgs(string args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // The callback argument has the form "value_level;currentValue". The first part comes
            // from a node id written as "{value}_{level}", so it is split at its last '_'.
            string nodePart = args.Split(';')[0];
            int levelSeparator = nodePart.LastIndexOf('_');
            _selectedNodeValue = levelSeparator >= 0 ? nodePart.Substring(0, levelSeparator) : nodePart;
			if (levelSeparator >= 0) _selectedLevel = nodePart.Substring(levelSeparator + 1);
            _currentValue = args.Split(';')[1];
        }
        #endregion Public Constructors

        #endregion Constructor

        #region Public Properties

        #region SelectedNodeValue

        public string SelectedNodeValue
        {
            get { return _selectedNodeValue; }
        }
        #endregion SelectedNodeValue

        #region SelectedLevel

        public string SelectedLevel
        {
            get { return _selectedLevel; }
        }
        #endregion SelectedLevel

        #region CurrentValue

        public string CurrentValue
        {
            get { return _currentValue; }
        }
        #endregion CurrentValue

        #endregion Public Properties

    }
    #endregion TreeEventArgs
}
