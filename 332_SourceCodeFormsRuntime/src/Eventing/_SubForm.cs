/*
 * Walks a form's states, events, handlers and nested actions to collect the actions that open
 * subforms or popups, and reads and writes handler functions and source mappings as XML. The
 * private FindUserActions overloads recurse depth-first from states down to actions and back into
 * each action's own handlers. They all share one ref stop flag, which the per-action callback can
 * set to halt the whole walk. The internal FindSub* wrappers start that walk with a fresh flag and
 * a filter built from one of the static condition delegates. HandlerFunction and SourceMapping
 * each turn a set of attributes plus content into XML and back, and HandlerFunction can also write
 * itself to an ArchiveX.
 */
namespace SourceCode.Forms.Runtime.Eventing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using SourceCode.Forms.Runtime;
    using SourceCode.Forms.Runtime.Design;
    using SourceCode.Forms.Runtime.Filters;
    using SourceCode.Forms.Runtime.Security;
    using SourceCode.Forms.V2.Contracts.Runtime;
    using SourceCode.Serialization;

    #region "Extensions"

    public static class SubFormExtensions
    {
        #region SubForm extensions (private)

        /// <summary>
        /// Visits the states in order and stops before the next state once a deeper call has set
        /// shouldBreak, so states after the one where the callback returned true are never
        /// searched.
        /// </summary>
        private static List<Action> FindUserActions(this StateCollection states, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (State state in states
)            {
                result.AddRange(FindUserActions(state, runPerActionFound, condition, ref shouldBreak));
                if (shouldBreak) break;
            }

            return result;
        }

        /// <summary>
        /// Adds nothing of its own: the search result for a state is the search result for its
        /// events.
        /// </summary>
        private static List<Action> FindUserActions(this State state, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            result.AddRange(FindUserActions(state.Events, runPerActionFound, condition, ref shouldBreak));

            return result;
        }

        /// <summary>
        /// Only events of type User are searched, so actions under any other event type are never
        /// reported, even when they would match the condition.
        /// </summary>
        private static List<Action> FindUserActions(this EventCollection events, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Event evt in events)
            {
                if (evt.EventType == EventType.User)
                {
                    result.AddRange(FindUserActions(evt.Handlers, runPerActionFound, condition, ref shouldBreak));
                }
                // This check sits outside the User test so that the loop still stops here when a
                // stop was requested during an earlier User event.
                if (shouldBreak) break;
            }
            return result;
        }

        private static List<Action> FindUserActions(this HandlerCollection handlers, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Handler handler in handlers)
            {
                result.AddRange(FindUserActions(handler.Actions, runPerActionFound, condition, ref shouldBreak));
                if (shouldBreak) break;
            }

            return result;
        }

        /// <summary>
        /// Each action in the collection is searched in turn, and the walk stops at the first
        /// action whose subtree set the stop flag.
        /// </summary>
        private static List<Action> FindUserActions(this ActionCollection actionCollection, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Action action in actionCollection)
            {
                result.AddRange(FindUserActions(action, runPerActionFound, condition, ref shouldBreak));
                if (shouldBreak) break;
            }

            return result;
        }

        /// <summary>
        /// A null condition matches every action. A matching action is added before the actions in
        /// its nested handlers, giving pre-order results: for action A whose handler holds B, both
        /// matching, the list is [A, B]. The action that triggers the stop is still added, but its
        /// nested handlers are then not searched.
        /// </summary>
        private static List<Action> FindUserActions(this Action action, Func<Action, bool> runPerActionFound, Func<Action, bool> condition, ref bool shouldBreak)
        {
            var result = new List<Action>();

            if (condition?.Invoke(action) ?? true)
            {
                // shouldBreak is assigned only when a callback is given, so without one the walk
                // always runs to the end.
                if (runPerActionFound != null) shouldBreak = runPerActionFound(action);
                result.Add(action);
            }

            // Actions can own handlers, which makes the tree recursive; this step descends into
            // that nested level unless a stop has been requested.
            if (!shouldBreak && action.Handlers != null)
            {
                result.AddRange(FindUserActions(action.Handlers, runPerActionFound, condition, ref shouldBreak));
            }

            return result;
        }

        #endregion

        #region SubForm extensions (internal)

        /// <summary>
        /// Each entry point starts with its own false flag, so a stop in one search never carries
        /// over into another.
        /// </summary>
        internal static List<Action> FindUserActions(this StateCollection states, Func<Action, bool> runPerActionFound, Func<Action, bool> condition)
        {
            bool shouldBreak = false;
            return FindUserActions(states, runPerActionFound, condition, ref shouldBreak);
        }

        internal static List<Action> FindUserActions(this State state, Func<Action, bool> runPerActionFound, Func<Action, bool> condition)
        {
            var shouldBreak = false;
            return FindUserActions(state, runPerActionFound, condition, ref shouldBreak);
        }

        internal static List<Action> FindUserActions(this EventCollection events, Func<Action, bool> runPerActionFound, Func<Action, bool> condition)
        {
            var shouldBreak = false;
            return FindUserActions(events, runPerActionFound, condition, ref shouldBreak);
        }

        /// <summary>
        /// Without includeReferences, SubItemsCondition leaves out reference actions whose owning
        /// event has a non-empty SubFormGuid. With it, AllSubItemsCondition applies only the
        /// caller's condition and the Open/Popup type test.
        /// </summary>
        internal static List<Action> FindSubActions(this StateCollection states, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null, bool includeReferences = false)
        {
            // include reference subForms (action.IsReference) only when includeReference is specified
            if (includeReferences)
                return states.FindUserActions(runPerActionFound, action => AllSubItemsCondition(action, condition));

            return states.FindUserActions(runPerActionFound, action => SubItemsCondition(action, condition));
        }

        internal static List<Action> FindSubActions(this State state, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null, bool includeReferences = false)
        {
            // include reference subForms (action.IsReference) only when includeReference is specified
            if (includeReferences)
                return state.FindUserActions(runPerActionFound, action => AllSubItemsCondition(action, condition));

            return state.FindUserActions(runPerActionFound, action => SubItemsCondition(action, condition));
        }

        /// <summary>
        /// This overload has no includeReferences option and always applies the reference filter.
        /// </summary>
        internal static List<Action> FindSubActions(this EventCollection events, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null)
        {
            // ignore reference subForms (action.IsReference)
            return events.FindUserActions(runPerActionFound, action => SubItemsCondition(action, condition));
        }

        /// <summary>
        /// Same walk as FindSubActions, but only actions of type Open are matched.
        /// </summary>
        internal static List<Action> FindSubFormActions(this StateCollection states, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null)
        {
            // ignore reference subForms (action.IsReference)
            return states.FindUserActions(runPerActionFound, action => SubFormsCondition(action, condition));
        }

        internal static List<Action> FindSubFormActions(this State state, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null)
        {
            // ignore reference subForms (action.IsReference)
            return state.FindUserActions(runPerActionFound, action => SubFormsCondition(action, condition));
        }

        /// <summary>
        /// Same walk as FindSubActions, but only actions of type Popup are matched.
        /// </summary>
        internal static List<Action> FindSubViewActions(this StateCollection states, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null)
        {
            // ignore reference subForms (action.IsReference)
            return states.FindUserActions(runPerActionFound, action => SubViewCondition(action, condition));
        }

        internal static List<Action> FindSubViewActions(this State state, Func<Action, bool> runPerActionFound = null, Func<Action, bool> condition = null)
        {
            // ignore reference subForms (action.IsReference)
            return state.FindUserActions(runPerActionFound, action => SubViewCondition(action, condition));
        }

        /// <summary>
        /// Climbs from the action to the action that owns its handler, repeating until it reaches a
        /// handler attached directly to an event. It requires a non-null Handler at every level and
        /// a chain that ends at an event.
        /// </summary>
        internal static Event GetParentEvent(this Action action)
        {
            while (action.Handler.Event == null)
                action = action.Handler.Action;
            return action.Handler.Event;
        }

        /// <summary>
        /// Runs the caller's condition first, with null counting as a pass. A reference action then
        /// passes only when its owning event has an empty SubFormGuid. For example, an Open
        /// reference action under an event whose SubFormGuid is set returns false, while the same
        /// action under an event with Guid.Empty returns true.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> SubItemsCondition = (action, condition) =>
        {
            if (condition?.Invoke(action) ?? true)
            {
                // Because of short-circuiting, GetParentEvent runs only for reference actions.
                // Non-reference actions never climb the handler chain.
                if (!action.IsReference || GetParentEvent(action).SubFormGuid == Guid.Empty)   // don't report referenced OpenForms of actual subForm items if not requested
                {
                    return (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup);
                }
            }

            return false;
        };

        /// <summary>
        /// Same filter as SubItemsCondition, narrowed to Open actions only.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> SubFormsCondition = (action, condition) =>
        {
            if (condition?.Invoke(action) ?? true)
            {
                if (!action.IsReference || GetParentEvent(action).SubFormGuid == Guid.Empty)   // don't report referenced OpenForms of actual subForm items if not requested
                {
                    return (action.ActionType == ActionType.Open);
                }
            }

            return false;
        };

        /// <summary>
        /// Same filter as SubItemsCondition, narrowed to Popup actions only.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> SubViewCondition = (action, condition) =>
        {
            if (condition?.Invoke(action) ?? true)
            {
                if (!action.IsReference || GetParentEvent(action).SubFormGuid == Guid.Empty)   // don't report referenced OpenForms of actual subForm items if not requested
                {
                    return (action.ActionType == ActionType.Popup);
                }
            }

            return false;
        };

        /// <summary>
        /// Does no reference filtering: it is just the caller's condition combined with the
        /// Open-or-Popup type test.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> AllSubItemsCondition = (action, condition) =>
        {
            return (condition?.Invoke(action) ?? true) && (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup);
        };

        private static Func<Action, Func<Action, bool>, bool> AllSubFormsCondition = (action, condition) =>
        {
            return (condition?.Invoke(action) ?? true) && action.ActionType == ActionType.Open;
        };

        private static Func<Action, Func<Action, bool>, bool> AllSubViewCondition = (action, condition) =>
        {
            return (condition?.Invoke(action) ?? true) && action.ActionType == ActionType.Popup;
        };

        #endregion
    }

    #endregion

    /// <summary>
    /// A function expression that also carries its own ID, instance ID, subform ID and subform
    /// instance ID. It round-trips through a Function XML element and can be written to an
    /// ArchiveX.
    /// </summary>
    internal sealed class HandlerFunction : FunctionExpression
    {
        #region Constants

        internal const string ITEM_NODE_NAME = "Function";

        #endregion

        #region Properties

        public Guid Guid { get; internal set; }

        public Guid InstanceGuid { get; internal set; }

        public Guid SubFormGuid { get; internal set; }

        public Guid SubFormInstanceGuid { get; internal set; }

        #endregion

        #region Internal methods

        /// <summary>
        /// WriteXml writes attributes first, so it must be called right after the start element is
        /// written, before any child content.
        /// </summary>
        internal string ToXml()
        {
            StringBuilder output = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(output))
            {
                writer.WriteStartElement(ITEM_NODE_NAME);
                WriteXml(writer);
                writer.WriteEndElement();
            }
            return output.ToString();
        }

        /// <summary>
        /// Fragment conformance lets the input lack a document root. The reader then moves to the
        /// first Function element, and null is returned for empty input or when no Function element
        /// is found.
        /// </summary>
        internal static HandlerFunction FromXml(string definition)
        {
            if (String.IsNullOrEmpty(definition))
                return null;

            HandlerFunction result = null;
            using (StringReader stringReader = new StringReader(definition))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
                using (XmlReader reader = XmlReader.Create(stringReader, readerSettings))
                {
                    if (reader.ReadToFollowing(ITEM_NODE_NAME))
                    {
                        // ReadXml consumes a whole Function element, so the loop goes on with any
                        // sibling nodes. Each further Function element replaces result, and the
                        // last one parsed wins; other nodes are skipped until an end tag or the
                        // end of input.
                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                        {
                            if (reader.Name.Equals(ITEM_NODE_NAME))
                            {
                                result = new HandlerFunction();
                                result.ReadXml(reader);
                            }
                            else
                                reader.Skip();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Attribute names not listed below are ignored, and a missing attribute leaves its
        /// property unchanged. new Guid throws a FormatException when a value is not a valid GUID.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            Guid = new Guid(reader.Value);
                            break;
                        case "InstanceID":
                            InstanceGuid = new Guid(reader.Value);
                            break;
                        case "SubFormID":
                            SubFormGuid = new Guid(reader.Value);
                            break;
                        case "SubFormInstanceID":
                            SubFormInstanceGuid = new Guid(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // The reader must be moved back from the attributes to the element before
                // ReadStartElement can consume it.
                reader.MoveToElement();
            }

            reader.ReadStartElement();
            // skip whitespace and comments, etc.
            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
            {
                reader.Skip();
            }
            // The first child element is the function itself: its tag becomes Name, mirroring
            // WriteXml, which writes Name as the tag. Parameters are cleared before the base class
            // reads the element.
            if (reader.NodeType == XmlNodeType.Element)
            {
                Name = reader.Name;
                Parameters.Clear();
                base.ReadXml(reader);
            }
            else
                reader.Skip();

            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
            {
                reader.Skip();
            }
            // Expects the closing Function tag next, so only one function child element is
            // accepted.
            reader.ReadEndElement();
        }

        /// <summary>
        /// ID is always written, even when empty. The other GUIDs are written only when non-empty,
        /// and ReadXml then leaves those properties at their defaults, so an empty value survives
        /// the round trip.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString("ID", Guid.ToString());
            if (!InstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("InstanceID", InstanceGuid.ToString());
            if (!SubFormGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormID", SubFormGuid.ToString());
            if (!SubFormInstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormInstanceID", SubFormInstanceGuid.ToString());

            writer.WriteStartElement(Name);
            base.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the fields in a fixed order: ID, Name, instance, subform and subform instance
        /// GUIDs, then a flag. Unlike the XML form, empty GUIDs are written here. With two
        /// parameters the tail is true, 2, then each expression's own output; with none it is just
        /// false and no count.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            ax.AddGuid(Guid);
            ax.AddString(Name);
            ax.AddGuid(InstanceGuid);
            ax.AddGuid(SubFormGuid);
            ax.AddGuid(SubFormInstanceGuid);
            if (Parameters.Count == 0)
            {
                ax.AddBool(false);
                return;
            }

            ax.AddBool(true);
            ax.AddInt32(Parameters.Count);
            foreach (Expression expr in Parameters)
            {
                expr.Save(ax);
            }
        }

        #endregion
    }

    /// <summary>
    /// Describes where a mapped value comes from: the IDs of the source item and its subform and
    /// instance, its names and path, its type, and for value sources the literal content.
    /// </summary>
    internal sealed class SourceMapping
    {

        #region Constants

        internal const string COLLECTION_NODE_NAME = "SourceMappings";
        internal const string ITEM_NODE_NAME = "SourceMapping";

        #endregion

        #region Constructors

        /// <summary>
        /// Every instance gets a fresh Guid, including those created while reading XML. WriteXml
        /// does not write this Guid, so it is not kept across an XML round trip.
        /// </summary>
        internal SourceMapping()
        {
            Guid = Guid.NewGuid();
        }

        #endregion

        #region Properties

        internal Guid Guid { get; set; }

        internal Action Action { get; private set; }

        internal Guid SourceSubFormGuid { get; set; }

        internal Guid SourceInstanceGuid { get; set; }

        internal Guid SourceSubFormInstanceGuid { get; set; }

        internal string SourceID { get; set; }

        internal string SourceName { get; set; }

        internal string SourceDisplayName { get; set; }

        internal string SourceValue { get; set; }

        internal MappingSourceType SourceType { get; set; }

        internal string SourcePath { get; set; }

        internal string SourcePathName { get; set; }

        internal string SourcePathDisplayName { get; set; }

        #endregion

        #region Internal methods

        /// <summary>
        /// Attributes are read before the content, so SourceType is already known when the content
        /// is handled below.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Attributes
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "SourceSubFormID":
                            SourceSubFormGuid = new Guid(reader.Value);
                            break;
                        case "SourceInstanceID":
                            SourceInstanceGuid = new Guid(reader.Value);
                            break;
                        case "SourceSubFormInstanceID":
                            SourceSubFormInstanceGuid = new Guid(reader.Value);
                            break;
                        case "SourceID":
                            SourceID = reader.Value;
                            break;
                        case "SourceName":
                            SourceName = reader.Value;
                            break;
                        case "SourceDisplayName":
                            SourceDisplayName = reader.Value;
                            break;
                        case "SourceType":
                            // Parsing ignores case, so "value" matches MappingSourceType.Value. A
                            // name that is not in the enum makes Enum.Parse throw an
                            // ArgumentException.
                            SourceType = (MappingSourceType)Enum.Parse(typeof(MappingSourceType), reader.Value, true);
                            break;
                        case "SourcePath":
                            SourcePath = reader.Value;
                            break;
                        case "SourcePathName":
                            SourcePathName = reader.Value;
                            break;
                        case "SourcePathDisplayName":
                            SourcePathDisplayName = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // skip element and move to content
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // the rest of XML contains the source (XML fragment or empty XML content)
            string source = reader.ReadInnerXml();
            if (SourceType == MappingSourceType.Value)
                SourceValue = source;
        }

        /// <summary>
        /// Writes only attributes and content. The caller must write the enclosing start and end
        /// element around this call.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Attributes
            if (SourceID != null)
            {
                if (SourceSubFormGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormID", SourceSubFormGuid.ToString());
                if (SourceInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceInstanceID", SourceInstanceGuid.ToString());
                if (SourceSubFormInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormInstanceID", SourceSubFormInstanceGuid.ToString());
                writer.WriteAttributeString("SourceID", SourceID);
            }
            if (!String.IsNullOrEmpty(SourceName))
                writer.WriteAttributeString("SourceName", SourceName);
            if (!String.IsNullOrEmpty(SourceDisplayName))
                writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);
            // SourceType is always written, so ReadXml can decide whether the content is a value.
            writer.WriteAttributeString("SourceType", SourceType.ToString());
            if (!String.IsNullOrEmpty(SourcePath))
                writer.WriteAttributeString("SourcePath", SourcePath);
            if (!String.IsNullOrEmpty(SourcePathName))
                writer.WriteAttributeString("SourcePathName", SourcePathName);
            if (!String.IsNullOrEmpty(SourcePathDisplayName))
                writer.WriteAttributeString("SourcePathDisplayName", SourcePathDisplayName);

            // Content 
            if (SourceValue != null)
                writer.WriteRaw(SourceValue);
        }

        #endregion
    }

    /// <summary>
    /// The source mappings that belong to one Mapping, read from and written to a series of sibling
    /// elements.
    /// </summary>
    internal sealed class SourceMappingCollection : System.Collections.ObjectModel.Collection<SourceMapping>
    {
        #region Constructors

        internal SourceMappingCollection()
        {
        }

        internal SourceMappingCollection(Mapping mapping)
        {
            Mapping = mapping;
        }

        #endregion

        #region Properties

        internal Mapping Mapping { get; private set; }

        #endregion

        #region Internal methods

        /// <summary>
        /// Wrapping the input gives one root around any number of sibling Source elements. A null
        /// or empty string becomes an empty Wrapper, which yields an empty collection. The first
        /// Read positions the reader on Wrapper, which ReadXml then treats as the container.
        /// </summary>
        internal void FromXml(string xml)
        {
            string wrapper = string.Format("<Wrapper>{0}</Wrapper>", xml);
            using (StringReader sr = new StringReader(wrapper))
            {
                using (var reader = XmlHelper.CreateXmlReader(sr))
                {
                    if (reader.Read())
                        ReadXml(reader);
                }
            }
        }

        /// <summary>
        /// ReadXml recognizes only children named Source, so this default name is the one that
        /// reads back through FromXml.
        /// </summary>
        internal string ToXml()
        {
            return ToXml("Source");
        }

        /// <summary>
        /// The output is a list of sibling elements with no root, which is why FromXml adds a
        /// wrapper before parsing.
        /// </summary>
        internal string ToXml(string itemName)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                WriteXml(writer, itemName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Clear runs first, so reading replaces the current contents rather than adding to them.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", new object[] { "reader" }));

            Clear();

            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return; // no child nodes
            }
            else
                reader.ReadStartElement();

            // Children named Source become mappings, and every other node, including whitespace,
            // is skipped until the container's end tag is reached.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals("Source"))
                {
                    SourceMapping child = new SourceMapping();
                    child.ReadXml(reader);
                    Add(child);
                }
                else
                    reader.Skip();
            }
            // Consumes the container's end tag so the caller's reader ends up after this element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes one element per mapping, in collection order, each named itemName and filled in
        /// by that mapping's WriteXml.
        /// </summary>
        internal void WriteXml(XmlWriter writer, string itemName)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", new object[] { "writer" }));

            foreach (SourceMapping mapping in this)
            {
                writer.WriteStartElement(itemName);
                mapping.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
