/*
 * Holds one event-handler action and moves it between four forms: an ArchiveX stream, XML, rows
 * from an IDataReader, and DataTable rows. Each Action is bound to the Handler given at
 * construction and keeps its Properties, Parameters, Results and Handlers collections, which are
 * created only when first read. The static Read builds actions from query rows, adds each to its
 * handler, and links it both ways to any handler whose ActionGuid matches. CreateTable and AsTable
 * flatten actions into a fixed column layout. ActionCollection writes a count and then each item,
 * and reads or writes the repeated Action XML elements.
 */
#region Namespaces.
using System;
using System.Data;
using System.Globalization;
using System.Xml;

using SourceCode.Serialization;

#endregion

namespace SourceCode.Forms.Runtime.Eventing
{
    #region Action Class.
    /// <summary>
    /// Represents an action.
    /// </summary>
    internal sealed class Action : IPredecessorSortable<Action>
    {
        #region Private Const Fields.
        /// <summary>
        /// Used both as a key in Properties and as a column name in CreateTable, so the property
        /// value and the column share one name.
        /// </summary>
        private const string FORM_ID_PROPERTY_NAME = "FormID";
        private const string VIEW_ID_PROPERTY_NAME = "ViewID";
        #endregion

        #region Internal Const Fields.
        internal const string COLLECTION_NODE_NAME = "Actions";
        /// <summary>
        /// Element name for one action inside a collection; ActionCollection.ReadXml builds an
        /// Action only for child elements with this name and skips others.
        /// </summary>
        internal const string ITEM_NODE_NAME = "Action";
        internal const string DATA_TABLE_TYPE_NAME = "Form.ActionTableType";

        #endregion

        #region Private Fields.
        /// <summary>
        /// These four stay null until their property getter or a reader assigns them; WriteXml and
        /// ReadXml test or set the fields directly, so an untouched collection is never created
        /// there.
        /// </summary>
        private PropertyCollection _properties;
        private MappingCollection _parameters;
        private MappingCollection _results;
        private HandlerCollection _handlers;
        #endregion

        #region Internal Constructors.

        internal Action(Handler handler)
        {
            // A new action starts enabled, so ReadXml can leave the IsEnabled attribute out when
            // it is true; Read instead sets false when its column is null.
            this.IsEnabled = true;
            this.Handler = handler;
        }

        #endregion

        #region Internal Properties.

        internal Handler Handler
        {
            get;
            private set;
        }

        internal Guid Guid
        {
            get;
            set;
        }

        /// <summary>
        /// The unique ID of the action entry being overriden/customised on a custom event
        /// </summary>
        public Guid DefinitionGuid
        {
            get;
            internal set;
        }

        internal ActionType ActionType
        {
            get;
            set;
        }

        internal ActionExecutionType ExecutionType
        {
            get;
            set;
        }

        internal ActionItemState ItemState
        {
            get;
            set;
        }

        internal Guid InstanceGuid
        {
            get;
            set;
        }

        internal Guid SubFormGuid
        {
            get;
            set;
        }

        internal Guid SubFormInstanceGuid
        {
            get;
            set;
        }

        /// <summary>
        /// A definition item will not call this action if it is not enabled.
        /// </summary>
        public bool IsEnabled
        {
            get;
            internal set;
        }

        /// <summary>
        /// Indicates that this is an action element that provides settings for another action
        /// </summary>
        public bool IsReference
        {
            get;
            internal set;
        }

        /// <summary>
        /// Indicates that this action is inherited from an ancestor.
        /// </summary>
        public bool IsInherited
        {
            get;
            internal set;
        }

        /// <summary>
        /// Indicates whether this action as external source.
        /// </summary>
        internal bool IsExternal
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from the PredecessorID column in Read; when it is empty, AsTable writes
        /// DefinitionGuid into that column instead.
        /// </summary>
        public Guid PredecessorGuid
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set by Read from the Order column; AsTable takes its order from its own argument, not
        /// from this value.
        /// </summary>
        internal int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the unique ID of the view on which this action was defined. Empty if unknown.
        /// </summary>
        internal Guid ViewGuid
        {
            get
            {
                // Reading Properties here creates an empty collection if none exists, so this
                // getter can allocate; a missing key gives Guid.Empty.
                if (this.Properties.Contains(VIEW_ID_PROPERTY_NAME))
                { return this.Properties.GetGuid(VIEW_ID_PROPERTY_NAME, Guid.Empty); }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the unique ID of the form on which this action was defined. Empty if unknown.
        /// </summary>
        internal Guid FormGuid
        {
            get
            {
                if (this.Properties.Contains(FORM_ID_PROPERTY_NAME))
                { return this.Properties.GetGuid(FORM_ID_PROPERTY_NAME, Guid.Empty); }
                return Guid.Empty;
            }
        }

        internal PropertyCollection Properties
        {
            get
            {
                // Lazy creation means callers never get null, but each first read of an unset
                // collection allocates one, and Save always writes all four.
                if (this._properties == null)
                { this._properties = new PropertyCollection(); }
                return this._properties;
            }
        }

        internal MappingCollection Parameters
        {
            get
            {
                if (this._parameters == null)
                { this._parameters = new MappingCollection(); }
                return this._parameters;
            }
        }

        internal MappingCollection Results
        {
            get
            {
                if (this._results == null)
                { this._results = new MappingCollection(); }
                return this._results;
            }
        }

        internal HandlerCollection Handlers
        {
            get
            {
                if (this._handlers == null)
                { this._handlers = new HandlerCollection(); }
                return this._handlers;
            }
        }

        #endregion

        #region Overrides.

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "ActionType={0}, ExecutionType={1}, ItemState={2}, DefinitionGuid={3}, InstanceGuid={4}, SubFormGuid={5}, SubFormInstanceGuid={6}, IsEnabled={7}, IsReference={8}, IsInherited={9}", (object)this.ActionType, this.ExecutionType, this.ItemState, this.DefinitionGuid, this.InstanceGuid, this.SubFormGuid, this.SubFormInstanceGuid, this.IsEnabled, this.IsReference, this.IsInherited);
        }

        #endregion

        #region Internal Methods.

        /// <summary>
        /// Writes fields in a fixed order, followed by the four collections; a reader of this
        /// layout must take them back in exactly this order. PredecessorGuid and Order are not part
        /// of the layout.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            { throw new ArgumentNullException("ax"); }
            ax.AddGuid(this.Guid);
            ax.AddGuid(this.DefinitionGuid);
            ax.AddInt32((int)this.ActionType);
            ax.AddInt32((int)this.ExecutionType);
            ax.AddInt32((int)this.ItemState);
            ax.AddGuid(this.InstanceGuid);
            ax.AddGuid(this.SubFormGuid);
            ax.AddGuid(this.SubFormInstanceGuid);
            ax.AddBool(this.IsEnabled);
            ax.AddBool(this.IsReference);
            ax.AddBool(this.IsInherited);
            ax.AddBool(this.IsExternal);
            // The getters are used here, not the fields, so an unset collection is created and
            // saved as an empty one.
            this.Properties.Save(ax);
            this.Parameters.Save(ax);
            this.Results.Save(ax);
            this.Handlers.Save(ax);
        }

        /// <summary>
        /// The reader must sit on the action's start element. Attributes fill the typed fields, and
        /// unknown ones go into Properties. Then each known child element is read until this
        /// element's end tag, which is consumed as well.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            { throw new ArgumentNullException("reader"); }

            #region Attributes.
            if (reader.HasAttributes)
            {
                // Attributes are walked in document order, so a repeated name is handled each time
                // it occurs and the last value wins.
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this.Guid = new Guid(reader.Value);
                            break;
                        case "DefinitionID":
                            this.DefinitionGuid = new Guid(reader.Value);
                            break;
                        case "Type":
                            // Parsing ignores case, and a name that is not a member of the enum
                            // throws instead of being skipped.
                            this.ActionType = (ActionType)Enum.Parse(typeof(ActionType), reader.Value, true);
                            break;
                        case "ExecutionType":
                            this.ExecutionType = (ActionExecutionType)Enum.Parse(typeof(ActionExecutionType), reader.Value, true);
                            break;
                        case "ItemState":
                            this.ItemState = (ActionItemState)Enum.Parse(typeof(ActionItemState), reader.Value, true);
                            break;
                        case "IsEnabled":
                            // WriteXml writes bool.ToString() output such as "False";
                            // XmlConvert.ToBoolean accepts only lowercase forms, so lowering it
                            // first lets "False" parse as false.
                            this.IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsReference":
                            this.IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsInherited":
                            this.IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "InstanceID":
                            this.InstanceGuid = new Guid(reader.Value);
                            break;
                        case "SubFormID":
                            this.SubFormGuid = new Guid(reader.Value);
                            break;
                        case "SubFormInstanceID":
                            this.SubFormInstanceGuid = new Guid(reader.Value);
                            break;
                        default:
                            // Any custom properties
                            this.Properties.Set(reader.Name, reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Moves back from the last attribute to the element so that IsEmptyElement and
                // ReadStartElement below act on the element itself.
                reader.MoveToElement();
            }
            #endregion

            /*
             *  An element can have following sub-elements:
             *  Properties
             *  Parameters
             *  Results
             *  Handlers
             */
            string bookmark = reader.Name;
            // IsEmptyElement must be read before ReadStartElement, because after that call the
            // reader is on the next node. For <Action ID="..."/>, ReadStartElement consumes the
            // whole element and the method returns with no sub-elements.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) { return; }

            #region Sub-Elements.
            // Stops only at the end tag whose name matches the saved bookmark, so end tags of
            // nested elements with other names do not end the loop. Each branch must move the
            // reader forward, or the loop never ends.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != bookmark)
            {
                switch (reader.Name)
                {
                    case "Properties":
                        // Properties may already hold custom attributes read above, so the
                        // existing collection is reused and the element's entries are added to it.
                        if (this._properties == null)
                        {
                            this._properties = new PropertyCollection();
                        }
                        this._properties.ReadXml(reader);
                        break;
                    // Parameters, Results and Handlers replace any earlier collection, so if one
                    // appears twice only the last occurrence is kept.
                    case "Parameters":
                        // Multiple occurances of this element not supported.
                        this._parameters = new MappingCollection();
                        this._parameters.ReadXml(reader, this, "Parameter");
                        break;
                    case "Results":
                        // Multiple occurances of this element not supported.
                        this._results = new MappingCollection();
                        this._results.ReadXml(reader, this, "Result");
                        break;
                    case "Handlers":
                        // Multiple occurances of this element not supported.
                        this._handlers = new HandlerCollection();
                        this._handlers.ReadXml(reader, this);
                        break;
                    default:
                        // Unknown child elements are skipped along with their whole subtree.
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
            #endregion

        }

        /// <summary>
        /// Writes only attributes and children; the caller must have opened the enclosing element,
        /// as ActionCollection.WriteXml does. All attributes are written before any child element,
        /// which XmlWriter requires.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            { throw new ArgumentNullException("writer"); }

            #region Attributes.
            // ID, DefinitionID, Type and ExecutionType are always written, even when empty or
            // zero, unlike the attributes that follow.
            writer.WriteAttributeString("ID", this.Guid.ToString());
            writer.WriteAttributeString("DefinitionID", this.DefinitionGuid.ToString());
            writer.WriteAttributeString("Type", this.ActionType.ToString());
            writer.WriteAttributeString("ExecutionType", this.ExecutionType.ToString());
            // Attributes that equal their defaults are left out: All (the first) state, enabled, not
            // reference, not inherited and empty GUIDs. ReadXml restores these only because a new
            // Action already has those values.
            if (this.ItemState != ActionItemState.All)
            { writer.WriteAttributeString("ItemState", this.ItemState.ToString()); }
            if (!this.IsEnabled)
            { writer.WriteAttributeString("IsEnabled", this.IsEnabled.ToString()); }
            if (this.IsReference)
            { writer.WriteAttributeString("IsReference", this.IsReference.ToString()); }
            if (this.IsInherited)
            { writer.WriteAttributeString("IsInherited", this.IsInherited.ToString()); }
            if (!this.InstanceGuid.Equals(Guid.Empty))
            { writer.WriteAttributeString("InstanceID", this.InstanceGuid.ToString()); }
            if (!this.SubFormGuid.Equals(Guid.Empty))
            { writer.WriteAttributeString("SubFormID", this.SubFormGuid.ToString()); }
            if (!this.SubFormInstanceGuid.Equals(Guid.Empty))
            { writer.WriteAttributeString("SubFormInstanceID", this.SubFormInstanceGuid.ToString()); }
            #endregion

            #region Sub-Elements.
            // The field is tested instead of the getter so that writing does not create an empty
            // collection, and empty collections produce no element.
            if (this._properties != null && this._properties.Count > 0)
            {
                writer.WriteStartElement("Properties");
                this._properties.WriteXml(writer);
                writer.WriteEndElement();
            }
            // A reference action writes no Parameters or Results, but still writes Properties and
            // Handlers.
            if (!this.IsReference)
            {
                if (this._parameters != null && this._parameters.Count > 0)
                {
                    writer.WriteStartElement("Parameters");
                    this._parameters.WriteXml(writer, "Parameter");
                    writer.WriteEndElement();
                }
                if (this._results != null && this._results.Count > 0)
                {
                    writer.WriteStartElement("Results");
                    this._results.WriteXml(writer, "Result");
                    writer.WriteEndElement();
                }
            }

            if (this._handlers != null && this._handlers.Count > 0)
            {
                writer.WriteStartElement("Handlers");
                this._handlers.WriteXml(writer);
                writer.WriteEndElement();
            }

            #endregion

        }

        #endregion

        #region Internal Functions and Methods.

        /// <summary>
        /// Builds actions from query rows in which each row names its handler. Rows whose handler
        /// is not in handlers are skipped. Every kept action is added to its handler's Actions and
        /// to the returned collection.
        /// </summary>
        internal static ActionCollection Read(HandlerCollection handlers, IDataReader reader)
        {
            if (handlers == null)
            { throw new ArgumentNullException("handlers"); }
            if (reader == null)
            { throw new ArgumentNullException("reader"); }

            // Column positions are looked up once before the loop; GetOrdinal throws if any named
            // column is missing from the result.
            int ordinalId = reader.GetOrdinal("ID");
            int ordinalDefinitionGuid = reader.GetOrdinal("ActionID");
            int ordinalHandlerGuid = reader.GetOrdinal("HandlerInstanceID");
            int ordinalInstanceGuid = reader.GetOrdinal("InstanceID");
            int ordinalSubFormGuid = reader.GetOrdinal("SubFormID");
            int ordinalSubFormInstanceGuid = reader.GetOrdinal("SubFormInstanceID");
            int ordinalIsReference = reader.GetOrdinal("IsReference");
            int ordinalIsEnabled = reader.GetOrdinal("IsEnabled");
            int ordinalIsInherited = reader.GetOrdinal("IsInherited");
            int ordinalPredecessorId = reader.GetOrdinal("PredecessorID");
            int ordinalOrder = reader.GetOrdinal("Order");
            int ordinalActionType = reader.GetOrdinal("TypeID");
            int ordinalActionExecutionType = reader.GetOrdinal("ExecutionTypeID");
            int ordinalActionItemStateType = reader.GetOrdinal("ItemStateID");
            int ordinalProperties = reader.GetOrdinal("Properties");
            int ordinalParameters = reader.GetOrdinal("Parameters");
            int ordinalResults = reader.GetOrdinal("Results");

            ActionCollection rsl = new ActionCollection();
            // Holds the handler of the previous row, so a run of rows for one handler needs one
            // lookup. For rows with handlers A, A, B (unknown), A, the lookup runs for the first
            // A, the second A reuses it, B is skipped with h reset, and the last A is looked up
            // again.
            Handler h = null;
            while (reader.Read())
            {
                Guid actionHandlerGuid = reader.GetGuid(ordinalHandlerGuid);
                if (h == null || h.Guid != actionHandlerGuid)
                {
                    if (handlers.Contains(actionHandlerGuid))
                    { h = handlers[actionHandlerGuid]; }
                    else { h = null; continue; }
                }

                // A null ID or ActionID leaves that Guid at its default, while null InstanceID and
                // SubForm columns are set to Guid.Empty explicitly.
                Action o = new Action(h);
                if (!reader.IsDBNull(ordinalId)) { o.Guid = reader.GetGuid(ordinalId); }
                if (!reader.IsDBNull(ordinalDefinitionGuid)) { o.DefinitionGuid = reader.GetGuid(ordinalDefinitionGuid); }
                if (!reader.IsDBNull(ordinalInstanceGuid))
                { o.InstanceGuid = reader.GetGuid(ordinalInstanceGuid); }
                else { o.InstanceGuid = Guid.Empty; }
                if (!reader.IsDBNull(ordinalSubFormGuid))
                { o.SubFormGuid = reader.GetGuid(ordinalSubFormGuid); }
                else { o.SubFormGuid = Guid.Empty; }
                if (!reader.IsDBNull(ordinalSubFormInstanceGuid))
                { o.SubFormInstanceGuid = reader.GetGuid(ordinalSubFormInstanceGuid); }
                else { o.SubFormInstanceGuid = Guid.Empty; }
                // A null IsEnabled becomes false here, unlike the constructor's default of true.
                if (!reader.IsDBNull(ordinalIsEnabled))
                { o.IsEnabled = reader.GetBoolean(ordinalIsEnabled); }
                else
                { o.IsEnabled = false; }
                if (!reader.IsDBNull(ordinalIsReference))
                { o.IsReference = reader.GetBoolean(ordinalIsReference); }
                else
                { o.IsReference = false; }
                if (!reader.IsDBNull(ordinalIsInherited))
                { o.IsInherited = reader.GetBoolean(ordinalIsInherited); }
                else
                { o.IsInherited = false; }
                if (!reader.IsDBNull(ordinalPredecessorId)) { o.PredecessorGuid = reader.GetGuid(ordinalPredecessorId); }
                if (!reader.IsDBNull(ordinalOrder)) { o.Order = reader.GetInt32(ordinalOrder); }
                if (!reader.IsDBNull(ordinalActionType)) { o.ActionType = (ActionType)reader.GetInt32(ordinalActionType); }
                if (!reader.IsDBNull(ordinalActionExecutionType)) { o.ExecutionType = (ActionExecutionType)reader.GetInt32(ordinalActionExecutionType); }
                if (!reader.IsDBNull(ordinalActionItemStateType)) { o.ItemState = (ActionItemState)reader.GetInt32(ordinalActionItemStateType); }
                // These columns hold XML text and replace the collection fields directly. A null
                // column leaves the field null, so the getter later creates an empty collection.
                if (!reader.IsDBNull(ordinalProperties)) { o._properties = PropertyCollection.FromXml(reader.GetString(ordinalProperties)); }
                if (!reader.IsDBNull(ordinalParameters)) { o._parameters = MappingCollection.FromXml(reader.GetString(ordinalParameters), o, "Parameter"); }
                if (!reader.IsDBNull(ordinalResults)) { o._results = MappingCollection.FromXml(reader.GetString(ordinalResults), o, "Result"); }
                // The action is attached to the owning handler from the row before any handlers
                // that point at it are linked.
                h.Actions.Add(o);

                #region Associate Same Actions With Handlers
                // Every handler in the collection is scanned for each row, so the cost grows as
                // rows times handlers. A matching handler gets this action as its Action and is
                // added to the action's own Handlers.
                foreach (Handler h2 in handlers)
                {
                    if (h2.ActionGuid.Equals(o.Guid))
                    {
                        h2.Action = o;
                        o.Handlers.Add(h2);
                    }
                }
                #endregion

                rsl.Add(o);
            }

            return rsl;
        }

        /// <summary>
        /// Builds an empty table whose column order must match the value order in AsTable's
        /// rows.Add call. Type, ExecutionType and ItemState hold enum names as text here, while
        /// Read takes them as integer columns.
        /// </summary>
        internal static DataTable CreateTable()
        {
            var rsl = new DataTable() { Columns = {
                            #region Columns
                            {"ID", typeof(Guid)},
                            {"ContextID", typeof(Guid)},
                            {"StateID", typeof(Guid) },
                            {"HandlerInstanceID", typeof(Guid) },
                            {"ActionID", typeof(Guid) },
                            {"Type", typeof(string) },
                            {"ExecutionType", typeof(string) },
                            {"ItemState", typeof(string) },
                            {"InstanceID", typeof(Guid) },
                            {"SubFormID", typeof(Guid) },
                            {"SubFormInstanceID", typeof(Guid) },
                            {"IsEnabled", typeof(bool) },
                            {"IsReference", typeof(bool) },
                            {"IsInherited", typeof(bool) },
                            {"PredecessorID", typeof(Guid) },
                            {FORM_ID_PROPERTY_NAME, typeof(Guid) },
                            {VIEW_ID_PROPERTY_NAME, typeof(Guid) },
                            {"ActivityName", typeof(string) },
                            {"Method", typeof(string) },
                            {"ProcessName", typeof(string) },
                            {"Order", typeof(int) },
                            {"Properties", typeof(string) },
                            {"Parameters", typeof(string) },
                            {"Results", typeof(string) },
		                    #endregion
                        }
            };

            return rsl;
        }

        /// <summary>
        /// Adds one row for item to table, or to a new table from CreateTable, and returns that
        /// table, so repeated calls can fill one table. Context and state IDs and order come from
        /// the caller.
        /// </summary>
        internal static DataTable AsTable(Action item, Guid contextGuid, Guid stateGuid, int order, DataTable table = null)
        {
            var rsl = table ?? Action.CreateTable();
            string properties, parameters, results;
            // Reference and inherited actions store no XML for their collections; all three
            // columns are left null.
            if (!item.IsReference && !item.IsInherited)
            {
                properties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;
                parameters = item.Parameters.Count > 0 ? item.Parameters.ToXml("Parameter", false) : null;
                results = item.Results.Count > 0 ? item.Results.ToXml("Result", false) : null;
            }
            else { properties = null; parameters = null; results = null; }

            Guid ownerFormGuid, ownerViewGuid;
            string activityName, method, processName;
            // The owner IDs and names are still taken from Properties for reference and inherited
            // actions. The activity column is filled from the "ActivityFullName" property.
            if (item.Properties.Count > 0)
            {
                ownerFormGuid = item.Properties.GetGuid(Action.FORM_ID_PROPERTY_NAME, Guid.Empty);
                ownerViewGuid = item.Properties.GetGuid(Action.VIEW_ID_PROPERTY_NAME, Guid.Empty);
                activityName = item.Properties.GetString("ActivityFullName", null);
                method = item.Properties.GetString("Method", null);
                processName = item.Properties.GetString("ProcessName", null);
            }
            else { ownerFormGuid = Guid.Empty; ownerViewGuid = Guid.Empty; activityName = null; method = null; processName = null; }

            // For example, if PredecessorGuid is empty and DefinitionGuid is X, the PredecessorID
            // column gets X; if both are empty, the column is left null.
            Guid predecessorGuid = (item.PredecessorGuid == Guid.Empty) ? item.DefinitionGuid : item.PredecessorGuid;

            var rows = rsl.Rows;
            // Empty Guids are passed as null instead of Guid.Empty. item.Handler must not be null
            // here, because its Guid fills HandlerInstanceID.
            rows.Add(item.Guid, contextGuid, stateGuid,
                #region Values
                                item.Handler.Guid,
                                item.DefinitionGuid,
                                item.ActionType.ToString(),
                                item.ExecutionType.ToString(),
                                item.ItemState.ToString(),
                                (item.InstanceGuid == Guid.Empty) ? (Guid?)null : item.InstanceGuid,
                                
                                (item.SubFormGuid == Guid.Empty) ? (Guid?)null : item.SubFormGuid,
                                (item.SubFormInstanceGuid == Guid.Empty) ? (Guid?)null : item.SubFormInstanceGuid,
                                item.IsEnabled,
                                item.IsReference,
                                item.IsInherited,
                                (predecessorGuid == Guid.Empty) ? (Guid?)null : predecessorGuid,
                                (ownerFormGuid == Guid.Empty) ? (Guid?)null : ownerFormGuid,
                                (ownerViewGuid == Guid.Empty) ? (Guid?)null : ownerViewGuid,
                                activityName,
                                method,
                                processName,
                                order,
                                properties,
                                parameters,
                                results);
            #endregion
            return rsl;
        }

        public Action AsReference(Guid viewInstanceGuid, Guid subFormGuid)
        {
            // The work is done by Helper.CreateActionReference with this action's handler and the
            // given view instance and sub-form IDs.
            return Helper.CreateActionReference(this.Handler, this, viewInstanceGuid, subFormGuid);
        }

        public Action MergeReference(Action source, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Helper.MergeAction receives source first and this action second; this instance is
            // then returned so calls can be chained.
            Helper.MergeAction(source, this, viewInstanceGuid, subFormGuid);
            return this;
        }

        #endregion
    }
    #endregion

    #region ActionCollection Class.
    /// <summary>
    /// A collection of actions.
    /// </summary>
    internal sealed class ActionCollection : System.Collections.ObjectModel.Collection<Action>
    {
        #region Constructors.
        /// <summary>
        /// Instantiates a new action collection class.
        /// </summary>
        internal ActionCollection()
        {
            
        }
        #endregion

        #region Internal Methods.

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            { throw new ArgumentNullException("ax"); }
            // The count comes first so that a reader knows how many items follow.
            ax.AddInt32(this.Count);
            foreach (Action item in this.Items)
            { item.Save(ax); }
        }

        /// <summary>
        /// Clears the collection first, so its contents come only from this element. Each Action
        /// child becomes a new Action bound to parent; other children are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader, Handler parent)
        {
            if (reader == null)
            { throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader")); }

            Clear();
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) { return; }

            // The loop ends at the first end tag, which is the collection's own, because
            // Action.ReadXml consumes each action's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Action.ITEM_NODE_NAME))
                {
                    // Action.ReadXml has already moved the reader past this element, hence the
                    // continue without a Skip.
                    Action action = new Action(parent);
                    action.ReadXml(reader);
                    Add(action);
                    continue;
                }
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes one Action element per item in collection order; no enclosing element is written
        /// here, so the caller must provide it.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            { throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer")); }

            foreach (Action action in this)
            {
                writer.WriteStartElement(Action.ITEM_NODE_NAME);
                action.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
		
        #endregion
    }
    #endregion

}
