/*
 * Holds one control's identity, type reference, names and its property, style and
 * conditional-style collections. It moves a control between four forms: a binary archive (Save),
 * an XML element (ReadXml and WriteXml), rows from an IDataReader (the static Read overloads) and
 * a DataTable row (CreateTable and AsTable). The constructor ties a control to at most one parent,
 * a Form or a View, and seeds the matching parent Guid. The type is kept both as a Guid and as a
 * name; XML loading fills the Guid from the name, and the data readers fill the name from the
 * Guid, each through a ControlType lookup. The three collections are created lazily on first
 * access, and the writers omit a collection that is null or empty.
 */
#region Using Directives

using System;
using System.Data;
using System.Xml;

#endregion

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// A control is a dynamic UI representation of a System Management-configured
	/// form element, for example a button, a textbox, a label, and an image.
	/// </summary>
	///
	/// <remarks>
	///
	/// A View or a Form is the direct parent of a Control. Each Control is of a
	/// particular ControlType.
	///
	/// Though ControlTypes have unique identifiers, Controls return their
	/// ControlType, delegating the request to the ControlType class itself.
	///
	/// Controls carry Properties, Styles and Conditional Styles, which identify
	/// the configuration used on control creation.
	/// </remarks>
	internal sealed class Control
	// ---------------------------------------------------------------------------
	{
        #region Declarations


        /// <summary>
        /// Element names for the collection wrapper and for each item. ControlCollection matches
        /// child elements against ITEM_NODE_NAME and writes it around every control.
        /// </summary>
        internal const String COLLECTION_NODE_NAME = "Controls";
        internal const String ITEM_NODE_NAME = "Control";

        /// <summary>
        /// Identity, and also the key under which ControlCollection stores the control. Only
        /// ReadXml and the Read overloads set it, so a control built by a constructor alone keeps
        /// Guid.Empty.
        /// </summary>
        private Guid _guid = Guid.Empty;

        /// <summary>
        /// When non-empty, GetControlType looks the type up by this Guid and ignores _typeName.
        /// </summary>
        private Guid _typeGuid = Guid.Empty;

        /// <remarks>
        /// Storing this value rather than relying on the use of the ControlType
        /// is intended as a light way to support aliasing. Instead of defining
        /// ControlTypeAliases (which seems redundant when ControlTypes are shared
        /// across the system), ControlTypes can be changed in place.
        /// </remarks>
        private String _typeName;

        /// <summary>
        /// Parent form id. The Form constructor copies the parent's Guid here, and a database row
        /// may overwrite it from FormID.
        /// </summary>
        private Guid _formGuid = Guid.Empty;

        /// <summary>
        /// Parent view id. The View constructor copies the parent's Guid here, and a database row
        /// may overwrite it from ViewID.
        /// </summary>
        private Guid _viewGuid = Guid.Empty;

        /// <summary>
        /// Guid.Empty means not set. WriteXml then omits the attribute, but AsTable still writes
        /// the empty Guid.
        /// </summary>
        private Guid _expressionGuid = Guid.Empty;

        /// <summary>
        /// Same rule as _expressionGuid: WriteXml omits it when empty, while AsTable writes it as
        /// is.
        /// </summary>
        private Guid _fieldGuid = Guid.Empty;

        private String _name;

        private String _displayName;

        /// <summary>
        /// Null until it is loaded or first read through Properties. Save writes a flag recording
        /// whether it is null.
        /// </summary>
        private PropertyCollection _properties;

        /// <summary>
        /// Null until it is loaded or first read through Styles. WriteXml skips it when null or
        /// empty.
        /// </summary>
        private Styling.StyleCollection _styles;

        /// <summary>
        /// Null until it is loaded or first read through ConditionalStyles. WriteXml skips it when
        /// null or empty.
        /// </summary>
        private Styling.ConditionalStyleCollection _conditionalStyles;

        /// <summary>
        /// Set only by the View constructor. The single-view Read overload reads its Guid to check
        /// each row.
        /// </summary>
        private View _view;

        /// <summary>
        /// Set only by the Form constructor. The single-form Read overload reads its Guid to check
        /// each row.
        /// </summary>
        private Form _form;
        #endregion

        #region Constructors

		/// <summary>
		/// Construct an instance of the Control class
		/// </summary>
		///
		/// <param name="parent">The parent view, which may be null.</param>
        internal Control(View parent)
		// ---------------------------------------------------------------------------
        {
            // A null parent is accepted and leaves both the reference and _viewGuid empty.
            if (parent != null)
            {
                this._view = parent;
                this._viewGuid = parent.Guid;
            }
        }

       
		/// <summary>
		/// Construct an instance of the Control class
		/// </summary>
		///
		/// <param name="parent">The parent form, which may be null.</param>
        internal Control(Form parent)
		// ---------------------------------------------------------------------------
        {
            // A null parent is accepted and leaves both the reference and _formGuid empty.
            if (parent != null)
            {
                this._form = parent;
                this._formGuid = parent.Guid;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is the KeyedCollection key, so it should not change while the control sits in a
        /// ControlCollection, or lookups by Guid would miss it.
        /// </summary>
        internal Guid Guid 
        {
            get { return this._guid; }
        }




		/// <summary>
		/// Returns the Control's ControlType, which may be null.
		/// </summary>
		///
		/// <remarks>
		/// ControlTypes are internal to the form assembly.
		/// </remarks>
internal ControlType GetControlType()
		// ---------------------------------------------------------------------------
        {
            ControlType type = null;

            // The Guid lookup wins whenever a Guid is known. The name is used only while _typeGuid
            // is empty, as in ReadXml, where the Type attribute supplies just the name.
            if (this._typeGuid != Guid.Empty)
            {
                type = ControlType.Get(this._typeGuid);
            }
            else
            {
                type = ControlType.Get(this._typeName);
            }

            return type;
        }





		/// <summary>
		/// Returns the Control's ControlType, which may be null.
		/// </summary>
		///
		/// <remarks>
		/// ControlTypes are internal to the form assembly.
		/// </remarks>
        internal ControlType ControlType
		// ---------------------------------------------------------------------------
        {
            // Nothing is cached in the control, so each access repeats the lookup against
            // ControlType.
            get {return this.GetControlType();}
        }




        /// <summary>
        /// Reading this property on a control that has no styles allocates an empty collection.
        /// AsTable relies on this to read Count without a null check.
        /// </summary>
        internal SourceCode.Forms.Runtime.Styling.StyleCollection Styles
        {
            get
            {
                if (this._styles == null)
                    this._styles = new SourceCode.Forms.Runtime.Styling.StyleCollection();

                return this._styles;
            }
        }

        /// <summary>
        /// Lazy like Styles, so reading it never returns null.
        /// </summary>
        internal PropertyCollection Properties
        {
            get
            {
                if (this._properties == null)
                    this._properties = new PropertyCollection();

                return this._properties;
            }
        }


        /// <summary>
        /// Lazy like Styles, so reading it never returns null.
        /// </summary>
        internal SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection ConditionalStyles
        {
            get
            {
                if (this._conditionalStyles == null)
                    this._conditionalStyles = new SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection();

                return this._conditionalStyles;
            }
        }
        #endregion

        #region XML

		/// <summary>
		/// Writes in a fixed order: four Guids, two strings, then a presence flag before each
		/// collection. A reader must consume them in the same order and read a collection only when
		/// its flag is true. _typeName, _formGuid and _viewGuid are not written.
		/// </summary>
		internal void Save(SourceCode.Serialization.ArchiveX ax)
		{
			ax.AddGuid(_guid);
			ax.AddGuid(_typeGuid);
			ax.AddGuid(_fieldGuid);
			ax.AddGuid(_expressionGuid);
			ax.AddString(_name);
			ax.AddString(_displayName);

			// The flag separates an absent collection from an empty one. An empty collection that
			// a lazy getter created is still saved with the flag true.
			ax.AddBool(_properties != null);
			if (_properties != null)
				_properties.Save(ax);

			ax.AddBool(_styles != null);
			if (_styles != null)
				_styles.Save(ax);

			ax.AddBool(_conditionalStyles != null);
			if (_conditionalStyles != null)
				_conditionalStyles.Save(ax);
		}

        /// <summary>
        ///     Parse xml node and initialize this instance.
        ///     <code>
        ///     &lt;Control ID="" FieldID="" ExpressionID="" Type=""&gt;
        ///         &lt;Name&gt;string&lt;/Name&gt;
        ///         &lt;DisplayName&gt;string&lt;/DisplayName&gt;
        ///         &lt;Styles&gt;[StyleCollection.ReadXml]&lt;/Styles&gt;
        ///         &lt;ConditionalStyles&gt;[ConditionalStyleCollection.ReadXml]&lt;/ConditionalStyles&gt;
        ///         &lt;Properties&gt;[PropertyCollection.ReadXml]&lt;/Properties&gt;
        ///     &lt;/Control&gt;
        ///     </code>
        /// </summary>
        /// <param name="reader">xml reader</param>
        internal void ReadXml(XmlReader reader) 
        {
            // The reader must be positioned on the Control element itself, because its attributes
            // are read first.
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Attributes may come in any order, and unknown ones are ignored. new Guid throws
            // FormatException when a value is not a Guid string.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this._guid = new Guid(reader.Value);
                            break;
                        case "FieldID":
                            this._fieldGuid = new Guid(reader.Value);
                            break;
                        case "ExpressionID":
                            this._expressionGuid = new Guid(reader.Value);
                            break;
                        // The name is stored first. On a newly built control _typeGuid is still
                        // empty, so ControlType resolves by that name, and the resolved Guid is
                        // kept so later lookups go by Guid.
                        case "Type":
                            this._typeName = reader.Value;
                            this._typeGuid = this.ControlType.Guid;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Moves back from the last attribute to the element node, which IsEmptyElement and
                // ReadStartElement need.
                reader.MoveToElement();
            }

            // -------------------
            // Process child nodes
            // -------------------

            string parent = reader.Name;

            // Captured before ReadStartElement moves past the start tag. For a self-closing
            // <Control ... /> the whole element is consumed at that point, so returning leaves the
            // reader on the next sibling.
            Boolean isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)// <item ... /> empty element
                return;
            
            // Loops until this element's own end tag. Each case consumes a whole node, so the loop
            // always advances. Children may appear in any order, and unknown elements and
            // whitespace fall through to Skip.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "Name":
                        this._name = reader.ReadElementString();
                        break;

                    case "DisplayName":
                        this._displayName = reader.ReadElementString();
                        break;

                    // A repeated Styles element replaces the earlier collection rather than
                    // merging with it. The same holds for ConditionalStyles and Properties.
                    case "Styles":
                        this._styles = new SourceCode.Forms.Runtime.Styling.StyleCollection();
                        this._styles.ReadXml(reader);
                        break;

                    case "ConditionalStyles":
                        this._conditionalStyles = new SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection();
                        this._conditionalStyles.ReadXml(reader);
                        break;

                    case "Properties":
                        this._properties = new PropertyCollection();
                        this._properties.ReadXml(reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes </Control> and leaves the reader on the next sibling for
            // ControlCollection.ReadXml.
            reader.ReadEndElement();// </item>
        }

		/// <summary>
		/// Write the current Control structure in its XML representation. The
		/// writer is presumed to capture a node parent.
		/// </summary>
		///
		/// <param name="writer">Settings for writing XML</param>
		///
		/// <exceptions>
		/// ArgumentNullException: The XmlWriter was null when passed into this
		/// method.
		/// </exceptions>
        internal void WriteXml(XmlWriter writer)
		// --------------------------------------------------------------------
        {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}

            // All attributes must be written before any child element, since XmlWriter cannot add
            // attributes once child content has begun. ID is always written, even when empty; the
            // other Guids are written only when set.
            writer.WriteAttributeString("ID", this._guid.ToString());

            if (!this._fieldGuid.Equals(Guid.Empty)) {
                writer.WriteAttributeString("FieldID", this._fieldGuid.ToString());
            }

            if (!this._expressionGuid.Equals(Guid.Empty)) {
                writer.WriteAttributeString("ExpressionID", this._expressionGuid.ToString());
            }

            // A null type name omits the attribute, but an empty string still writes Type="".
            if (this._typeName != null) {
                writer.WriteAttributeString("Type", this._typeName);
            }

			// Null and empty names are both omitted, so ReadXml leaves _name null in either case.
			if (!String.IsNullOrEmpty(this._name)) {
				writer.WriteElementString("Name", this._name);
			}

            if (!String.IsNullOrEmpty(this._displayName)) {
                writer.WriteElementString("DisplayName", this._displayName);
            }

            // Empty collections are skipped as well as null ones. After a round trip the field
            // stays null until a getter creates it.
            if (this._styles != null &&
                this._styles.Count > 0) {

                // Write element header.
                writer.WriteStartElement("Styles");

                // Write style collection contents.
                this._styles.WriteXml(writer);

                // Write element footer.
                writer.WriteEndElement();
            }

            if (this._conditionalStyles != null &&
                this._conditionalStyles.Count > 0)
            {

                // Write element header.
                writer.WriteStartElement("ConditionalStyles");

                // Write style collection contents.
                this._conditionalStyles.WriteXml(writer);

                // Write element footer.
                writer.WriteEndElement();
            }

            if (this._properties != null &&
                this._properties.Count > 0) {

                // Write element header.
                writer.WriteStartElement("Properties");

                // Write property collection contents.
                this._properties.WriteXml(writer);

                // Write element footer.
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Populate the parent Controls collection with new Controls.
        ///
        /// Throws ArgumentNullException if the parent is null.
        /// Throws ArgumentNullException if the reader is null.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="reader"></param>
        internal static void Read(Form parent, System.Data.IDataReader reader)
        {
            if (parent == null)
                throw new System.ArgumentNullException("parent");

            if (reader == null)
                throw new System.ArgumentNullException("reader");

            // Ordinals are resolved once before the loop. GetOrdinal fails if any of the eleven
            // columns is missing, before any row is read.
            int colID = reader.GetOrdinal("ID");
            int colType = reader.GetOrdinal("TypeID");
            int colForm = reader.GetOrdinal("FormID");
            int colView = reader.GetOrdinal("ViewID");
            int colExpression = reader.GetOrdinal("ExpressionID");
            int colField = reader.GetOrdinal("FieldID");
            int colName = reader.GetOrdinal("Name");
            int colDisplay = reader.GetOrdinal("DisplayName");
            int colStyle = reader.GetOrdinal("Styles");
            int colCondStyle = reader.GetOrdinal("ConditionalStyles");
            int colProperty = reader.GetOrdinal("Properties");

            while (reader.Read())
            {
                // The constructor sets _form and seeds _formGuid with the parent's Guid. A row
                // whose FormID is NULL therefore keeps that value and passes the check below.
                Control control = new Control(parent);

                // A NULL column leaves the field at its default: Guid.Empty, a null string or a
                // null collection. The Styles, ConditionalStyles and Properties columns hold XML
                // text, which each collection's FromXml parses.
                if (!reader.IsDBNull(colID)) control._guid = reader.GetGuid(colID);
                if (!reader.IsDBNull(colType)) control._typeGuid = reader.GetGuid(colType);
                if (!reader.IsDBNull(colForm)) control._formGuid = reader.GetGuid(colForm);
                if (!reader.IsDBNull(colView)) control._viewGuid = reader.GetGuid(colView);
                if (!reader.IsDBNull(colExpression)) control._expressionGuid = reader.GetGuid(colExpression);
                if (!reader.IsDBNull(colField)) control._fieldGuid = reader.GetGuid(colField);
                if (!reader.IsDBNull(colName)) control._name = reader.GetString(colName);
                if (!reader.IsDBNull(colDisplay)) control._displayName = reader.GetString(colDisplay);
                if (!reader.IsDBNull(colStyle)) control._styles = SourceCode.Forms.Runtime.Styling.StyleCollection.FromXml(reader.GetString(colStyle));
                if (!reader.IsDBNull(colCondStyle)) control._conditionalStyles = SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection.FromXml(reader.GetString(colCondStyle));
                if (!reader.IsDBNull(colProperty)) control._properties = PropertyCollection.FromXml(reader.GetString(colProperty));

                // Fills the name from the type found by Guid, so both forms of the type are kept.
                // A NULL TypeID leaves _typeName null.
                if (control._typeGuid != Guid.Empty)
                    control._typeName = control.ControlType.Name;

                // Rejects a row whose FormID names another form. For example, parent Guid A with
                // FormID B throws ArgumentException, while controls from earlier rows stay in
                // parent.Controls.
                if (control._formGuid != control._form.Guid)
                    throw new System.ArgumentException();

                parent.Controls.Add(control);
            }
        }

        /// <summary>
        /// Populate the parent Controls collection with new Controls.
        ///
        /// Throws ArgumentNullException if the parent is null.
        /// Throws ArgumentNullException if the reader is null.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="reader"></param>
        internal static void Read(View parent, System.Data.IDataReader reader)
        {
            if (parent == null)
                throw new System.ArgumentNullException("parent");

            if (reader == null)
                throw new System.ArgumentNullException("reader");

            int colID = reader.GetOrdinal("ID");
            int colType = reader.GetOrdinal("TypeID");
            int colForm = reader.GetOrdinal("FormID");
            int colView = reader.GetOrdinal("ViewID");
            int colExpression = reader.GetOrdinal("ExpressionID");
            int colField = reader.GetOrdinal("FieldID");
            int colName = reader.GetOrdinal("Name");
            int colDisplay = reader.GetOrdinal("DisplayName");
            int colStyle = reader.GetOrdinal("Styles");
            int colCondStyle = reader.GetOrdinal("ConditionalStyles");
            int colProperty = reader.GetOrdinal("Properties");

            while (reader.Read())
            {
                // Same steps as the Form overload, except that this constructor seeds _view and
                // _viewGuid.
                Control control = new Control(parent);

                if (!reader.IsDBNull(colID)) control._guid = reader.GetGuid(colID);
                if (!reader.IsDBNull(colType)) control._typeGuid = reader.GetGuid(colType);
                if (!reader.IsDBNull(colForm)) control._formGuid = reader.GetGuid(colForm);
                if (!reader.IsDBNull(colView)) control._viewGuid = reader.GetGuid(colView);
                if (!reader.IsDBNull(colExpression)) control._expressionGuid = reader.GetGuid(colExpression);
                if (!reader.IsDBNull(colField)) control._fieldGuid = reader.GetGuid(colField);
                if (!reader.IsDBNull(colName)) control._name = reader.GetString(colName);
                if (!reader.IsDBNull(colDisplay)) control._displayName = reader.GetString(colDisplay);
                if (!reader.IsDBNull(colStyle)) control._styles = SourceCode.Forms.Runtime.Styling.StyleCollection.FromXml(reader.GetString(colStyle));
                if (!reader.IsDBNull(colCondStyle)) control._conditionalStyles = SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection.FromXml(reader.GetString(colCondStyle));
                if (!reader.IsDBNull(colProperty)) control._properties = PropertyCollection.FromXml(reader.GetString(colProperty));

                if (control._typeGuid != Guid.Empty)
                    control._typeName = control.ControlType.Name;

                // ViewID must match the parent view. A NULL ViewID passes, because the constructor
                // seeded _viewGuid with the parent's Guid.
                if (control._viewGuid != control._view.Guid)
                    throw new System.ArgumentException();

                parent.Controls.Add(control);
            }
        }

        /// <summary>
        /// Populate the Controls collection with new Controls and return the populated collection. Controls parents must already exist.
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="reader"></param>
        internal static ControlCollection Read(FormCollection parents, System.Data.IDataReader reader)
        {
            if (parents == null)
                throw new System.ArgumentNullException("parents");

            if (reader == null)
                throw new System.ArgumentNullException("reader");
            
            // Gathers every control read, across all forms and in row order, while each one is
            // also added to its own form.
            ControlCollection result = new ControlCollection();

            int colID = reader.GetOrdinal("ID");
            int colType = reader.GetOrdinal("TypeID");
            int colForm = reader.GetOrdinal("FormID");
            int colView = reader.GetOrdinal("ViewID");
            int colExpression = reader.GetOrdinal("ExpressionID");
            int colField = reader.GetOrdinal("FieldID");
            int colName = reader.GetOrdinal("Name");
            int colDisplay = reader.GetOrdinal("DisplayName");
            int colStyle = reader.GetOrdinal("Styles");
            int colCondStyle = reader.GetOrdinal("ConditionalStyles");
            int colProperty = reader.GetOrdinal("Properties");

            Form form = null;

            while (reader.Read())
            {
                // FormID is read without an IsDBNull check, so every row must carry one. It
                // selects the parent form.
                Guid formGuid = reader.GetGuid(colForm);

                // Check if he form reference in the last loop is the correct parent
                if (form == null || form.Guid != formGuid)
                    form = parents[formGuid];

                // There is no parent check afterwards, since this row's FormID chose the parent.
                Control control = new Control(form);

                if (!reader.IsDBNull(colID)) control._guid = reader.GetGuid(colID);
                if (!reader.IsDBNull(colType)) control._typeGuid = reader.GetGuid(colType);
                if (!reader.IsDBNull(colForm)) control._formGuid = reader.GetGuid(colForm);
                if (!reader.IsDBNull(colView)) control._viewGuid = reader.GetGuid(colView);
                if (!reader.IsDBNull(colExpression)) control._expressionGuid = reader.GetGuid(colExpression);
                if (!reader.IsDBNull(colField)) control._fieldGuid = reader.GetGuid(colField);
                if (!reader.IsDBNull(colStyle)) control._styles = SourceCode.Forms.Runtime.Styling.StyleCollection.FromXml(reader.GetString(colStyle));
                if (!reader.IsDBNull(colCondStyle)) control._conditionalStyles = SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection.FromXml(reader.GetString(colCondStyle));
                if (!reader.IsDBNull(colName)) control._name = reader.GetString(colName);
                if (!reader.IsDBNull(colDisplay)) control._displayName = reader.GetString(colDisplay);
                if (!reader.IsDBNull(colProperty)) control._properties = PropertyCollection.FromXml(reader.GetString(colProperty));

                if (control._typeGuid != Guid.Empty)
                    control._typeName = control.ControlType.Name;

                form.Controls.Add(control);

                // result is keyed by control Guid. Two rows with the same ID, including two NULL
                // IDs that both become Guid.Empty, make Add throw ArgumentException.
                result.Add(control);
            }

            return result;
        }

        /// <summary>
        /// Populate the Controls collection with new Controls and return the populated collection. Controls parents must already exist.
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="reader"></param>
        internal static ControlCollection Read(ViewCollection parents, System.Data.IDataReader reader)
        {
            if (parents == null)
                throw new System.ArgumentNullException("parents");

            if (reader == null)
                throw new System.ArgumentNullException("reader");
            
            ControlCollection result = new ControlCollection();

            int colID = reader.GetOrdinal("ID");
            int colType = reader.GetOrdinal("TypeID");
            int colForm = reader.GetOrdinal("FormID");
            int colView = reader.GetOrdinal("ViewID");
            int colExpression = reader.GetOrdinal("ExpressionID");
            int colField = reader.GetOrdinal("FieldID");
            int colName = reader.GetOrdinal("Name");
            int colDisplay = reader.GetOrdinal("DisplayName");
            int colStyle = reader.GetOrdinal("Styles");
            int colCondStyle = reader.GetOrdinal("ConditionalStyles");
            int colProperty = reader.GetOrdinal("Properties");

            View view = null;

            while (reader.Read())
            {
                // Mirrors the FormCollection overload, with ViewID choosing the parent view.
                // ViewID must be non-NULL on every row.
                Guid viewGuid = reader.GetGuid(colView);

                // Check if he view reference in the last loop is the correct parent
                if (view == null || view.Guid != viewGuid)
                    view = parents[viewGuid];

                Control control = new Control(view);

                if (!reader.IsDBNull(colID)) control._guid = reader.GetGuid(colID);
                if (!reader.IsDBNull(colType)) control._typeGuid = reader.GetGuid(colType);
                if (!reader.IsDBNull(colForm)) control._formGuid = reader.GetGuid(colForm);
                if (!reader.IsDBNull(colView)) control._viewGuid = reader.GetGuid(colView);
                if (!reader.IsDBNull(colExpression)) control._expressionGuid = reader.GetGuid(colExpression);
                if (!reader.IsDBNull(colField)) control._fieldGuid = reader.GetGuid(colField);
                if (!reader.IsDBNull(colStyle)) control._styles = SourceCode.Forms.Runtime.Styling.StyleCollection.FromXml(reader.GetString(colStyle));
                if (!reader.IsDBNull(colCondStyle)) control._conditionalStyles = SourceCode.Forms.Runtime.Styling.ConditionalStyleCollection.FromXml(reader.GetString(colCondStyle));
                if (!reader.IsDBNull(colName)) control._name = reader.GetString(colName);
                if (!reader.IsDBNull(colDisplay)) control._displayName = reader.GetString(colDisplay);
                if (!reader.IsDBNull(colProperty)) control._properties = PropertyCollection.FromXml(reader.GetString(colProperty));

                if (control._typeGuid != Guid.Empty)
                    control._typeName = control.ControlType.Name;

                view.Controls.Add(control);

                result.Add(control);
            }

            return result;
        }

        /// <summary>
        /// Column order matters, because AsTable adds rows by position: a column inserted here
        /// needs its value at the same position there. Unlike the reader columns, the type is
        /// stored by name in a string Type column, and Order holds a position the caller supplies.
        /// </summary>
        internal static System.Data.DataTable CreateTable()
        {
            System.Data.DataTable result = new System.Data.DataTable();

            result.Columns.Add("ID", typeof(System.Guid));
            result.Columns.Add("Type", typeof(string));
            result.Columns.Add("FormID", typeof(System.Guid));
            result.Columns.Add("ViewID", typeof(System.Guid));
            result.Columns.Add("FieldID", typeof(System.Guid));
            result.Columns.Add("ExpressionID", typeof(System.Guid));
            result.Columns.Add("Order", typeof(int));
            result.Columns.Add("Name", typeof(string));
            result.Columns.Add("DisplayName", typeof(string));
            result.Columns.Add("Properties", typeof(string));
            result.Columns.Add("Styles", typeof(string));
            result.Columns.Add("ConditionalStyles", typeof(string));

            return result;
        }

        internal const string DATA_TABLE_TYPE_NAME = "Form.ControlTableType";

        internal static System.Data.DataTable AsTable(Control item, int order, System.Data.DataTable table = null)
        {
            // Passing an existing table appends one row, so callers can gather many controls into
            // one table by repeated calls. With null, a fresh table is made.
            System.Data.DataTable result = table ?? CreateTable();

            // Going through the lazy getters creates empty collections on the item as a side
            // effect. An empty collection becomes null rather than empty XML, matching what
            // WriteXml omits.
            string properties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;
            string styles = item.Styles.Count > 0 ? item.Styles.ToXml(false) : null;
            string condStyles = item.ConditionalStyles.Count > 0 ? item.ConditionalStyles.ToXml(false) : null;

            // Values follow CreateTable's column order. Empty form and view Guids become null, so
            // an unset parent is stored as no value, while the field and expression ids are
            // written as Guids even when empty. A null name becomes an empty string.
            result.Rows.Add(item.Guid, item._typeName, item._formGuid == Guid.Empty ? (Guid?)null : item._formGuid, item._viewGuid == Guid.Empty ? (Guid?)null : item._viewGuid, item._fieldGuid, item._expressionGuid, order, item._name ?? string.Empty, item._displayName, properties, styles, condStyles);

            return result;
        }

        #endregion
    }
}
