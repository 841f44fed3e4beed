/*
 * Renders a tree input as a text area with a client-side extender and fills it with nodes listed
 * from SmartObjects, one SmartObject per tree level. The level layout comes from the XML in
 * RootSO, where each nested element under Root describes a deeper level by its Guid,
 * ValueProperty, DisplayProperty, ParentProperty and ForeignProperty attributes.
 * CreateChildControls sends the first level to the extender, and later levels reach the browser
 * through ASP.NET client callbacks. RaiseCallbackEvent either lists the children of an expanded
 * node or rebuilds the open path down to a current value using a joined query. The shared server
 * field must hold an open connection while GetLevelXml or GetJoinedXml runs, and each caller
 * releases it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Interfaces;
using SourceCode.Forms.Controls.Web.Utilities;
using System.Xml;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using System.Security;
using System.Security.Permissions;
using SourceCode.Forms.Controls.Web.Shared.Design;

namespace SourceCode.Forms.Controls.Web
{
    public class Tree : BaseControl , ICallbackEventHandler
    {
        private bool _isVisible = true;
        private string _rootSO = "";
        private Unit _defaultWidth = new Unit(99,UnitType.Percentage);
        private Unit _defaultHeight = new Unit(100, UnitType.Pixel);
        /// <summary>
        /// Holds the XML built by RaiseCallbackEvent until ASP.NET asks for it through
        /// GetCallbackResult.
        /// </summary>
        private string _returnFromEvent;

        private string _displayTemplate, _valueProperty, _toolTip = "", _waterMarkText = "";
        private Unit _height, _width;
        private TreeExtender _treeExtender;
        /// <summary>
        /// Shared by GetLevelXml and GetJoinedXml, so it must be assigned before either method
        /// needs a SmartObject and cleaned up afterwards.
        /// </summary>
        private SmartObjectClientServer server;
        private bool _isBorderless = false;
        private Shared.Base.Common.WebStyleBuilder _webStyleBuilder;

        public Tree()
        {
            // Registers the client behaviour script that drives the tree in the browser.
            ControlHelper.HandleExtraPaths(this, null, new[] { 
                "TreeBehaviour:SourceCode.Forms.Controls.Web.Tree.JS.TreeBehavior.js" }, null, null);
            Name = "Tree";
            FriendlyName = "Tree";

            // Of the style groups, only fonts and background are applied to the design or
            // data-bind panel.
            _webStyleBuilder = new Shared.Base.Common.WebStyleBuilder();
            _webStyleBuilder.DoBorders = false;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = false;
            _webStyleBuilder.DoTextAlign = false;
            _webStyleBuilder.DoVerticalAlign = false;
            _webStyleBuilder.DoBackground = true;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        /// <summary>
        /// Takes the level-description XML; it is parsed again on every listing and callback rather
        /// than cached.
        /// </summary>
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
            get { return _valueProperty; ; }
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

        public string Tooltip {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public string WaterMarkText
        {
            get {   return _waterMarkText; }
            set { _waterMarkText = value;    }
        }

        public bool IsBorderless
        {
            get { return _isBorderless; }
            set { _isBorderless = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

             ClientScriptManager cm = Page.ClientScript;
             // The returned script reference is discarded; the call is kept for its side effect of
             // having the page register ASP.NET callback support.
             cm.GetCallbackEventReference(this, "", "", "");

            // Child controls are built first so that the extender exists before its CallbackID is
            // set.
            EnsureChildControls();
            // Callbacks from the extender are addressed by UniqueID, so they are routed back to
            // this control's RaiseCallbackEvent.
            _treeExtender.CallbackID = UniqueID;
          }

        protected override void CreateChildControls()
        {
            SourceCode.Forms.Web.Controls.Input.TextArea txtActivity = new Forms.Web.Controls.Input.TextArea();
            // This ID must match the extender's TargetControlID set below, or the extender would
            // attach to nothing.
            txtActivity.ID = ControlID + "_Tree";
            txtActivity.IsBorderless = _isBorderless;
            // A borderless tree leaves sizing to its container, so no height or width is passed
            // on.
            if (!_isBorderless)
            {
                txtActivity.Height = _height;
                txtActivity.Width = _width;
            }
            txtActivity.IsVisible = _isVisible;
            //attach enable
            txtActivity.Disabled = !IsParentEnabled || !IsEnabled; ;
            txtActivity.Description = _toolTip;
            txtActivity.Watermark = _waterMarkText;
            Controls.Add(txtActivity);

            _treeExtender = new TreeExtender();
            _treeExtender.ControlID = ControlID;
            _treeExtender.TargetControlID = ControlID + "_Tree";
            // A connection is opened only when a level layout exists, because GetLevelXml returns
            // an empty string without touching the server when RootSO is empty.
            if (!string.IsNullOrEmpty(_rootSO))
            {
                server = ConnectionClass.GetSmartObjectClient();
                try
                {
                    // Level "1" with no selected value lists every item of the top level.
                    _treeExtender.StartNodes = GetLevelXml("1");
                }
                finally
                {
                    ConnectionClass.Cleanup(server);
                }
            }
            else
            {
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
            // In these states the control renders only a static placeholder panel after the normal
            // output.
            if (State == ControlState.DataBind || State == ControlState.DesignTime)
            {
                PanelInternal panel = new PanelInternal();
                panel.ControlID = ControlID + "_panel";
                panel.CssClass = "tree-outer-panel image";
                panel.Width = _width;
                // An unset height falls back to 100 pixels so the placeholder stays visible.
                panel.Height = _height.IsEmpty ? _defaultHeight : _height;
                if (_isBorderless)
                {
                    panel.CssClass += " borderless";
                }

                // At design time the panel is always marked disabled and the style builder is
                // skipped.
                if (this.State == Shared.ControlState.DesignTime)
                {
                    panel.CssClass += " disabled";
                }
                else
                {
                    if (!IsEnabled)
                        panel.CssClass += " disabled";
                }
               

                if (!IsVisible)
                    panel.CssClass += " invisible-attachment";

                if(this.State != Shared.ControlState.DesignTime)
                _webStyleBuilder.SetStyles(Styles, panel);
                LabelInternal lbl = new LabelInternal();
                lbl.ControlID = ControlID + "_Label";
                panel.Controls.Add(lbl);
               
                panel.RenderControl(writer);

            }
                    
        }
    
        #region ICallbackEventHandler Members

        public string GetCallbackResult()
        {
            return _returnFromEvent;
        }

        /// <summary>
        /// The argument comes from the client as "value_level;currentValue" and is parsed by
        /// TreeEventArgs.
        /// </summary>
        public  void RaiseCallbackEvent(string eventArgument)
        {
            TreeEventArgs e = new TreeEventArgs(eventArgument);

            try
            {
                server = ConnectionClass.GetSmartObjectClient();

                if (e.CurrentValue == "")
                {
                    // An empty current value means a node was expanded: for "42_2;" the children
                    // at level 3 whose foreign property equals "42" are listed and returned with a
                    // Node element holding "42_2".
                    _returnFromEvent = string.Format("<Result>{0}<Node>{1}_{2}</Node></Result>", GetLevelXml((Convert.ToInt32(e.SelectedLevel) + 1).ToString(), e.SelectedNodeValue), SecurityElement.Escape(e.SelectedNodeValue), SecurityElement.Escape(e.SelectedLevel));
                }
                else
                {
                    XmlDocument nodeLevelXml = XmlHelper.CreateXmlDocument(_rootSO);
                    int levels = 0;
                    while (nodeLevelXml.SelectSingleNode("Root" + GetLevel(levels + 1)) != null)
                    {
                        levels += 1;
                    }

                    string nodeXml = string.Empty;
                    XmlDocument fullNodeXml = new XmlDocument();
                    // The rebuilt tree starts from the full first level.
                    XmlHelper.LoadXmlDocument(fullNodeXml, GetLevelXml("1"));

                    if (levels > 1)
                    {
                        // The joined query returns one entry for each level from 2 to the deepest,
                        // holding the value of that level's parent node on the path to the current
                        // value.
                        XmlDocument joinedXml = XmlHelper.CreateXmlDocument(GetJoinedXml(e.CurrentValue, levels));
                        XmlNodeList items = joinedXml.SelectNodes("nodes/*");

                        // Entries are handled from shallow to deep, so each step finds a parent
                        // node that the previous step inserted.
                        for (int n = 0; n < items.Count; n++)
                        {
                            XmlNode item = items[n];

                            int level = Convert.ToInt32(item.Attributes["level"].Value) - 1;

                            XmlDocument treeXml = XmlHelper.CreateXmlDocument(GetLevelXml(item.Attributes["level"].Value, item.Attributes["value"].Value));
                            // With an entry of level 3 and value "7", this finds the node at depth
                            // 2 with id "7_2" and replaces its contents with the level-3 children
                            // of "7".
                            XmlNode parentNode = fullNodeXml.SelectSingleNode("nodes" + GetLevel(level) + "[@id=" + XmlHelper.XPathParameterEncode(item.Attributes["value"].Value + "_" + level) + "]");
                            parentNode.InnerXml = treeXml.DocumentElement.InnerXml;
                            XmlElement parentEle = fullNodeXml.SelectSingleNode("nodes" + GetLevel(level) + "[@id=" + XmlHelper.XPathParameterEncode(item.Attributes["value"].Value + "_" + level) + "]") as XmlElement;
                            // Marks the node as expanded so the client shows the path opened.
                            parentEle.SetAttribute("open", "true");

                        }
                    }
                    nodeXml = fullNodeXml.OuterXml;

                    // The Data element carries the current value and the level count, for example
                    // "99_3".
                    _returnFromEvent = string.Format("<Result>{0}<Data>{1}_{2}</Data></Result>", nodeXml, SecurityElement.Escape(e.CurrentValue), levels);
                }
            }
            finally
            {
                ConnectionClass.Cleanup(server);
            }
        }

        #endregion

        #region private methods
        private string GetLevel(int level)
        {
            string Level = "";

            for (int i = 0; i < level; i++)
            {
                Level += "/*";
            }

            return Level;
        }

        /// <summary>
        /// With an empty selected value only level 1 yields nodes; any other level returns an empty
        /// string.
        /// </summary>
        private string GetLevelXml(string Level)
        {
            return GetLevelXml(Level, "");
        }

        /// <summary>
        /// Lists the items of the given tree level as node xml
        /// </summary>
        /// <param name="Level">Level of the node that is wanted</param>
        /// <param name="SelectedValue">Value of the parent node the items belong to</param>
        /// <returns>An xml string of the nodes</returns>
        private string GetLevelXml(string Level, string SelectedValue)
        {
            if (!string.IsNullOrEmpty(_rootSO))
            {
                XmlDocument TreeXml = XmlHelper.CreateXmlDocument(_rootSO);
                XmlNode ChildLevelNode = null;
                // Level is a 1-based depth string such as "1"; it must parse as an integer.
                XmlNode LevelNode = TreeXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level)));
                string id = "";
                // A deeper level element means these nodes can be expanded, and that deeper
                // element also names the property used as their id.
                bool HasChildren = (TreeXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level) + 1))) != null;

                if (HasChildren)
                {
                    ChildLevelNode = TreeXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(Level) + 1));
                }

                SmartObject so = null;
                so = server.GetSmartObject(new Guid(LevelNode.Attributes["Guid"].Value));

                so.ResultName = LevelNode.Attributes["Guid"].Value;
                // The SmartObject's default list method supplies the rows.
                so.MethodToExecute = so.Default.DefaultMethods["list"].Method.Name;


                // Rows are listed for a selected parent, or for the top level when there is no
                // parent.
                if ((SelectedValue != "") || ((int.Parse(Level) == 1) && string.IsNullOrEmpty(SelectedValue)))
                {
                    try
                    {
                        //Foreign property is now optional
                        var att = LevelNode.Attributes["ForeignProperty"];
                        if (att != null && att.Value != null)
                        {
                            var prop = so.Properties[att.Value];
                            if (prop != null)
                                so.Properties[LevelNode.Attributes["ForeignProperty"].Value].Value = SelectedValue;
                        }
                    }
                    catch { }
                    SmartObjectList rms;
                    rms = server.ExecuteList(so);

                    var xml = new StringBuilder();
                    xml.Append("<nodes>");

                    foreach (SmartObject result in rms.SmartObjectsList)
                    {
                        if (HasChildren)
                        {
                            // Expandable nodes use the child level's ParentProperty as their
                            // value, so the value sent on expansion is what that child level
                            // filters on.
                            id = result.Properties[ChildLevelNode.Attributes["ParentProperty"].Value].Value;
                        }
                        else
                        {
                            id = result.Properties[LevelNode.Attributes["ValueProperty"].Value].Value;
                        }

                        // Produces, for example, id='42_2' value='42' at level 2; the level suffix
                        // keeps ids distinct across levels.
                        xml.AppendFormat("<node id='{0}_{2}' text='{1}'{3} value='{0}' soguid='{4}'/>",
                                         SecurityElement.Escape(id),
                                         SecurityElement.Escape(result.Properties[LevelNode.Attributes["DisplayProperty"].Value].Value),
                                         Convert.ToInt32(Level),
                                         HasChildren ? " haschildren='true'" : "",
                                         LevelNode.Attributes["Guid"].Value);

                    }
                    xml.Append("</nodes>");

                    return xml.ToString();
                }
                else
                    return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds one joined list query from the deepest level up to level 1, filtered by the
        /// current value, and reports the parent value found for each level on that path.
        /// </summary>
        string GetJoinedXml(string currentValue, int levels)
        {
            StringBuilder nodeXml = new StringBuilder();

            try
            {

                XmlDocument levelXml = XmlHelper.CreateXmlDocument(_rootSO);
                // The query starts at the deepest level, the one that holds the current value.
                XmlNode levelNode = levelXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(levels)));

                SmartObject so = null;
                so = server.GetSmartObject(new Guid(levelNode.Attributes["Guid"].Value));

                so.ResultName = levelNode.Attributes["Guid"].Value;
                so.MethodToExecute = so.Default.DefaultMethods["list"].Method.Name;

                SmartObjectList rms = new SmartObjectList();

                JoinDetails joins = new JoinDetails();
                joins.From = so;

                // Each pass joins level i to its parent level i-1, for example 3 to 2 and then 2
                // to 1 when levels is 3.
                for (int i = levels; i > 1; i--)
                {
                    XmlNode lNode = levelXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i)));
                    XmlNode pNode = levelXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i - 1)));

                    Join j = new Join();
                    //From
                    j.From = so;
                    so.ResultName = lNode.Attributes["Guid"].Value;
                    j.From.ResultName = lNode.Attributes["Guid"].Value;
                    j.From.MethodToExecute = so.MethodToExecute;
                    //To
                    SmartObject soj = server.GetSmartObject(new Guid(pNode.Attributes["Guid"].Value));
                    j.To = soj;
                    j.To.ResultName = soj.Guid.ToString();
                    j.To.MethodToExecute = soj.Default.DefaultMethods["list"].Method.Name;
                    soj.ResultName = soj.Guid.ToString();

                    // Only the deepest SmartObject is filtered, on its ValueProperty.
                    if (i == levels)
                    {
                        so.Properties[lNode.Attributes["ValueProperty"].Value].Value = currentValue;
                    }

                    j.Type= JoinType.inner;

                    SmartProperty foreignProp = so.Properties[lNode.Attributes["ForeignProperty"].Value];
                    SmartProperty parentProp = soj.Properties[lNode.Attributes["ParentProperty"].Value];

                    // The parent's ParentProperty must equal the child's ForeignProperty, the same
                    // link GetLevelXml uses for filtering.
                    j.AddCondition(parentProp, foreignProp);
                    joins.Joins.Add(j);

                    // The parent becomes the left side of the next join, chaining the levels
                    // together.
                    so = soj;
                }

                SmartObjectList col = server.ExecuteList(joins, "");

                nodeXml.Append("<nodes>");

                // With no matching row, no path can be opened and only the first level is rebuilt
                // by the caller.
                if (col.SmartObjectsList.Count == 0)
                {
                    return "<nodes></nodes>";
                }
                // Only the first matching row is used to describe the path.
                SmartObject soLevel = col.SmartObjectsList[0];

                for (int i = 1; i < levels; i++)
                {
                    XmlNode lNode = levelXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i)));
                    XmlNode pNode = levelXml.SelectSingleNode("Root" + GetLevel(Convert.ToInt32(i + 1)));

                    foreach (SmartProperty prop in soLevel.JoinedProperties)
                    {
                        // A joined property counts when it comes from level i and is the property
                        // level i+1 uses as ParentProperty, which equals the id of the level-i
                        // node on the path.
                        if (prop.JoinedSmartObjectGuid == lNode.Attributes["Guid"].Value && pNode.Attributes["ParentProperty"].Value == prop.Name)
                        {
                            // Emitted as level i+1 because the caller loads the children of that
                            // value at level i+1.
                            nodeXml.AppendFormat("<node level='{0}' value='{1}' Guid='{2}'/>", (i + 1), SecurityElement.Escape(prop.Value), lNode.Attributes["Guid"].Value);
                        }
                    }
                }
                nodeXml.Append("</nodes>");
            }
            catch (Exception)
            {
                throw;
            }
            return nodeXml.ToString();
        }
        #endregion
    }

    public class TreeEventArgs : EventArgs
    {
        string _selectedNodeValue, _selectedLevel, _currentValue;

        /// <summary>
        /// args must not be null and must contain a ';', because the text after it is read as the
        /// current value.
        /// </summary>
        public TreeEventArgs(string args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // The argument has the form "value_level;currentValue". Text before the first ';' is
            // split at the last '_': the text before it is the node value and the text after it,
            // if present, is the level.
            string nodePart = args.Split(new char[] { ';' })[0];
            int levelSeparator = nodePart.LastIndexOf('_');
            // For "a_b_3;x" the value is "a_b" and the level is "3"; without any '_' the whole
            // text is the value and the level stays null.
            _selectedNodeValue = levelSeparator >= 0 ? nodePart.Substring(0, levelSeparator) : nodePart;

            if (levelSeparator >= 0)
            _selectedLevel = nodePart.Substring(levelSeparator + 1);

            // Only the text between the first and second ';' becomes the current value; an empty
            // string here means a plain node expansion.
            _currentValue = args.Split(new char[] { ';' })[1];

        }

        public string SelectedNodeValue
        {
            get { return _selectedNodeValue; }
        }

        public string SelectedLevel
        {
            get { return _selectedLevel; }
        }

        public string CurrentValue
        {
            get { return _currentValue; }
        }
    }
}
