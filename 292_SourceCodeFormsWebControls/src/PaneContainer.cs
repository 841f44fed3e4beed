/*
 * Lays out a row or column of Pane controls inside one div, putting a divider before each visible
 * pane except the first. CreateChildControls rebuilds the child list from Panes and adds CSS
 * classes for the container and its orientation. It chooses each divider's resize mode from the
 * container's Resizable flag, the Resizable flags of the two panes beside it, and whether every
 * pane so far has empty, equal Width and Height. The mode and DividerWidth are serialized as JSON
 * into the divider's data-options attribute. RenderControl builds the children itself when none
 * exist yet. PanesCollection is the typed list behind Panes.
 */
using SourceCode.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData("<{0}:PanesContainer runat=server></{0}:PanesContainer>")]
    [ParseChildren(true)]
    public class PaneContainer : WebControl, INamingContainer
    {
        /// <summary>
        /// Horizontal gives the container the "horizontal" class and gives dividers the "vertical"
        /// class with a fixed width. Vertical does the reverse and fixes the height instead.
        /// </summary>
        public enum Orientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Defaults: the container is resizable, has an empty pane list and uses horizontal
        /// orientation.
        /// </summary>
        public PaneContainer() : base()
        {
            Resizable = true;
            Panes = new PanesCollection();
            PaneOrientation = Orientation.Horizontal;
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        public PanesCollection Panes
        {
            get;
            set;
        }

        public Orientation PaneOrientation {get;set;}

        /// <summary>
        /// Divider thickness in pixels, 3 by default. It is written both as the divider's CSS width
        /// or height and as "dividerwidth" in its data-options.
        /// </summary>
        private int _dividerWidth = 3;
        public int DividerWidth {
            get
            {
                return this._dividerWidth;
            }
            set
            {
                this._dividerWidth = value;
            }
        }

        private bool _overrideUniqueID = true;
        public bool OverrideUniqueID
        {
            get
            {
                return _overrideUniqueID;
            }
            set
            {
                _overrideUniqueID = value;
            }
        }

        /// <summary>
        /// With the flag on, which is the default, the plain ID is returned instead of the
        /// naming-container-prefixed UniqueID.
        /// </summary>
        public override string UniqueID
        {
            get
            {
                if (_overrideUniqueID)
                {
                    return base.ID;
                }
                else
                {
                    return base.UniqueID;
                }
            }
        }

        /// <summary>
        /// Always returns the bare ID, so the rendered id attribute does not carry the usual parent
        /// prefixes.
        /// </summary>
        public override string ClientID
        {
            get
            {
                return this.ID;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [Localizable(true)]
        public bool Resizable
        {
            get; set;
        }

        protected override void CreateChildControls()
        {
            // Controls is cleared first so the panes and dividers are rebuilt from Panes in order.
            // Appending a new GUID gives an unnamed container a distinct ID, which ClientID and
            // UniqueID then return.
            this.Controls.Clear();
            
            if (ID == null)
            {
                ID = "pane-container-" + Guid.NewGuid().ToString();
            }
            
            this.CssClass = this.CssClass + " pane-container";

            switch (this.PaneOrientation) 
            {
                case PaneContainer.Orientation.Horizontal:
                    this.CssClass = this.CssClass + " horizontal";
                break;
                case PaneContainer.Orientation.Vertical:
                    this.CssClass = this.CssClass + " vertical";
                break;
            }

            // isFil starts true and remains true only while every pane from 0 through i has Width
            // equal to Height and both empty. After one pane breaks this it stays false, so for
            // the divider before pane i it describes panes 0..i.
            bool isFil = true;
            for (int i = 0; i < Panes.Count; i++)
            {
                Pane p = Panes[i];

                if (isFil)
                {
                    isFil = (p.Width == p.Height) && String.IsNullOrEmpty(p.Width);
                }

                // Only visible panes after the first get a divider. The pane before it is still
                // read as Panes[i-1], whether or not that pane is visible.
                if (i > 0 && p.Visible)
                {
                    StringBuilder cssClass = new StringBuilder();
                    cssClass.Append("divider");
                    cssClass.Append( PaneOrientation == Orientation.Horizontal ? " vertical" : " horizontal");
                    
                    // Resize mode rules: if the container is not resizable, none. If both
                    // neighbours are resizable, both, with the "draggable" class. If neither is
                    // resizable, none. If only the earlier pane is resizable, before, but only
                    // while isFil holds. If only the later pane is resizable, after, but only when
                    // isFil is false.
                    DivResize paneResize = DivResize.both;
                    if (!this.Resizable)
                    {
                        paneResize = DivResize.none;
                    }
                    else
                    {
                        Pane before = Panes[i - 1];
                        Pane after = p;
                        if (before.Resizable == after.Resizable)
                        {
                            if (before.Resizable)
                            {
                                paneResize = DivResize.both;
                                cssClass.Append(" draggable");
                            }
                            else
                            {
                                paneResize = DivResize.none;
                            }
                        }
                        else if (before.Resizable)
                        {
                            // Example: panes A and B are resizable, C is not, and all have empty
                            // sizes. The A|B divider gets "divider vertical draggable". The B|C
                            // divider gets "divider vertical draggable before" with divResize
                            // "before".
                            if (isFil)
                            {
                                paneResize = DivResize.before;
                                cssClass.Append(" draggable");
                                cssClass.Append(" before");
                            }
                            else
                            {
                                paneResize = DivResize.none;
                            }
                        }
                        else if (isFil == false)
                        {
                            paneResize = DivResize.after;
                            cssClass.Append(" draggable");
                            cssClass.Append(" after");
                        }
                        else
                        {
                            paneResize = DivResize.none;
                        }
                    }

                    if (paneResize != DivResize.none) // the divider is only shown when at least one pane is resizable
                    {
                        // For the B|C example at the default width, data-options holds
                        // {"divResize":"before","dividerwidth":3}. The enum is stored as its name,
                        // not its number.
                        Dictionary<string, Object> tOptions = new Dictionary<string, object>();
                        tOptions.Add("divResize", paneResize.ToString());
                        tOptions.Add("dividerwidth", this.DividerWidth);

                        Panel pnl = new Panel();
                        // A horizontal container sets the divider's width, for example "3px". A
                        // vertical container sets its height.
                        pnl.Style.Add(PaneOrientation == Orientation.Horizontal ? "width" : "height", DividerWidth.ToString() + "px");
                        pnl.CssClass = cssClass.ToString();

                        System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                        pnl.Attributes.Add("data-options", ser.Serialize(tOptions));
                        this.Controls.Add(pnl);
                    }
                }
                // Each pane is added after its divider, so the child order alternates pane,
                // divider, pane and so on. A divider is left out wherever the mode is none.
                this.Controls.Add(p);
            }
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // Builds the children only when none exist, so panes already created are not cleared
            // and added again at render time.
            if (this.Controls.Count == 0)
            {
                CreateChildControls();
            }

            base.RenderControl(writer);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
    }

    /// <summary>
    /// Typed wrapper over CollectionBase. The indexer casts stored items to Pane.
    /// </summary>
    public class PanesCollection : System.Collections.CollectionBase    
    {
        // Default constructor
        public PanesCollection()
            : base()
        { 
        }

        // Define Item property for the collection
        public Pane this[int index]
        {
            get
            {
                return (Pane)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        // Define a method to return position for the given item
        public int IndexOf(Pane item)
        {
            return List.IndexOf(item);
        }

        // Define a method to add a Pane to the collection.
        public int Add(Pane item)
        {
            return List.Add(item);
        }

        // Define a function to remove a Pane from the collection.
        public void Remove(Pane item)
        {
            // Removes through InnerList, which bypasses CollectionBase's On* hooks. Removing an
            // item that is not in the list does nothing.
            InnerList.Remove(item);
        }
        // Copy Method.
        public void CopyTo(Array array, int index)
        {
            List.CopyTo(array, index);
        }

        public void AddRange(PanesCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                List.Add(collection[i]);
            }
        }

        public void AddRange(Pane[] collection)
        {
            // A null array is ignored. The collection overload has no such check.
            if (collection == null)
            {
                return;
            }
            for (int i = 0; i < collection.Length; i++)
            {
                List.Add(collection[i]);
            }
        }

        public bool Contains(Pane item)
        {
            return List.Contains(item);
        }

        public void Insert(int index, Pane item)
        {
            List.Insert(index, item);
        }
    }
}
