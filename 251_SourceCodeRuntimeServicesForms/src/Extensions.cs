/*
 * Adds extension methods that convert authored form, view, control and rule objects into the
 * ComplexType and TypeRef model, and that locate nested parts inside that model. The
 * GetComplexType overloads walk one shared tree shape: "States" holds named states, a state or the
 * root holds "Rules", a rule or the root holds "Handlers", and so on down to "Actions". The name
 * helpers such as GetStateName, GetRuleName and GetSourceName produce the member names that those
 * lookups match on. Other helpers add members and references without duplicates, write prefixed
 * log entries, build readable exceptions, convert values and streams, and copy referenced values
 * back onto authored properties.
 */
using MF = SourceCode.Forms.Management;
using Authoring = SourceCode.Forms.Authoring;
using SourceCode.ComponentModel;
using SourceCode.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using SourceCode.Text.RegularExpressions;
using System.Xml.Linq;
using SourceCode.Logging;
using System.ComponentModel;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Holds only static extension members; the one piece of shared state is the read-only list of
    /// system event name fragments at the end, which Exclude reads.
    /// </summary>
    internal static class Extensions
    {
        #region Forms Related Extensions

        /// <summary>
        /// Returns true for three kinds of expression: the Environment value "FullName", the
        /// context parameter "CurrentWorkflowActivityName", and any ContextObject expression
        /// whatever its SourceID. The two SourceID checks use plain Equals, so the comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        public static bool IsWorkflowActivityExpression(this Authoring.Filters.PropertyExpression propertyExpression)
        {
            if (propertyExpression is null)
            {
                throw new ArgumentNullException(nameof(propertyExpression));
            }

            if (propertyExpression.SourceType == Authoring.Filters.PropertyExpressionSourceType.Environment && propertyExpression.SourceID.Equals(@"FullName"))
            {
                return true;
            }

            if (propertyExpression.SourceType == Authoring.Filters.PropertyExpressionSourceType.ContextParameter && propertyExpression.SourceID.Equals(@"CurrentWorkflowActivityName"))
            {
                return true;
            }

            if (propertyExpression.SourceType == Authoring.Filters.PropertyExpressionSourceType.ContextObject)
            {
                return true;
            }

            return false;
        }

        public static bool IsComposite(this Authoring.Control ctrl)
        {
            if (ctrl is null)
            {
                throw new ArgumentNullException(nameof(ctrl));
            }

            // The property must both be present and equal "True" ignoring case, so "true" or
            // "TRUE" count, while "1" or "yes" do not.
            if (!string.IsNullOrEmpty(ctrl.Properties["IsComposite"]) &&
                ctrl.Properties["IsComposite"].Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsSystem(this IModel model)
        {
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // A model that does not offer an IDeployOptions service counts as non-system rather
            // than raising an error.
            var deploy = model.GetService<IDeployOptions>();
            return deploy != null && deploy.DeployAsSystem;
        }

        public static bool IsSystem(this MF.ControlTypeInfo controlTypeInfo)
        {
            if (controlTypeInfo is null)
            {
                throw new ArgumentNullException(nameof(controlTypeInfo));
            }

            // The type counts as system when at least one implementation is flagged. A null or
            // empty implementation list gives false.
            return controlTypeInfo.Implementations is not null && controlTypeInfo.Implementations.Where(i => i.IsSystem).Any();
        }

        /// <summary>
        /// Setter partner of IsSystem: writes the same flag onto every implementation. With no
        /// implementations nothing changes, so IsSystem still reports false afterwards even when
        /// value was true.
        /// </summary>
        public static void IsSystem(this MF.ControlTypeInfo controlTypeInfo, bool value)
        {
            if (controlTypeInfo is null)
            {
                throw new ArgumentNullException(nameof(controlTypeInfo));
            }

            if (controlTypeInfo.Implementations is not null)
            {
                foreach (var implementation in controlTypeInfo.Implementations)
                {
                    implementation.IsSystem = value;
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs when it is called; even the null check and its
        /// ArgumentNullException wait until the first MoveNext.
        /// </summary>
        public static IEnumerable<Authoring.Filters.Expression> GetDisplayTemplateInstance(this Authoring.Control ctrl)
        {
            if (ctrl is null)
            {
                throw new ArgumentNullException(nameof(ctrl));
            }

            if (!string.IsNullOrEmpty(ctrl.Properties["DisplayTemplate"]))
            {
                XElement element = null;

                // Parse errors are swallowed, so a DisplayTemplate value that is not well-formed
                // XML yields an empty sequence instead of an exception.
                try
                {
                    element = XElement.Parse(ctrl.Properties["DisplayTemplate"], LoadOptions.PreserveWhitespace);
                }
                catch { }

                if (element is not null && element.Nodes() is not null)
                {
                    // Every child node of the root is handed to Expression.FromXml, text nodes
                    // included, and whitespace is kept because of PreserveWhitespace. Each
                    // expression is built lazily as the caller enumerates.
                    foreach (var node in element.Nodes())
                    {
                        yield return Authoring.Filters.Expression.FromXml(node.ToString());
                    }

                    element = null;
                }
            }
        }

        /// <summary>
        /// Forwards to the ComplexType overload. Result&lt;ComplexType&gt; is a direct cast, so a
        /// result holding some other TypedItemBase throws InvalidCastException here; a null result
        /// or a null member is simply skipped.
        /// </summary>
        public static void AddMember(this GetItemResult itemResult, MemberItemBase member)
        {
            if (itemResult is null)
            {
                throw new ArgumentNullException(nameof(itemResult));
            }

            if (member is not null && itemResult.Result<ComplexType>() is not null)
            {
                itemResult.Result<ComplexType>().AddMember(member);
            }
        }

        /// <summary>
        /// Adds a member only if that exact instance is not already present. A different member
        /// with the same Name and Namespace is reported through LogErrorInfo, but it is still
        /// added, so the list can end up with two entries that share a name.
        /// </summary>
        public static void AddMember(this ComplexType complexType, MemberItemBase member)
        {
            if (complexType is null)
            {
                throw new ArgumentNullException(nameof(complexType));
            }

            if (member is not null && !complexType.Members.Contains(member))
            {
                if (complexType.Members.Any(m => m.Name.Equals(member.Name) && m.Namespace.Equals(member.Namespace)))
                {
                    var msg = string.Format(Properties.Resources.LoggingDuplicateMemberNameAndNamespace, member.Name, member.Namespace, complexType.Name, complexType.Namespace);
                    LogErrorInfo(null, nameof(Extensions), nameof(AddMember), msg);
                }

                complexType.Members.Add(member);
            }
        }

        /// <summary>
        /// Forwards to the ComplexType overload and passes itself along so that reference info can
        /// be recorded. Nothing happens when the reference or the typed result is null.
        /// </summary>
        public static void AddReference(this GetItemResult itemResult, RefBase reference, string referenceInfoMessage = null, ComplexType referenceInfoComplexType = null)
        {
            if (itemResult is null)
            {
                throw new ArgumentNullException(nameof(itemResult));
            }

            if (reference is not null && itemResult.Result<ComplexType>() is not null)
            {
                itemResult.Result<ComplexType>().AddReference(reference, itemResult, referenceInfoMessage, referenceInfoComplexType);
            }
        }

        /// <summary>
        /// The reference is stored at most once, but reference info is recorded on every call that
        /// meets the conditions, even when the reference was already present.
        /// </summary>
        public static void AddReference(this ComplexType complexType, RefBase reference, GetItemResult itemResult = null, string referenceInfoMessage = null, ComplexType referenceInfoComplexType = null)
        {
            if (complexType is null)
            {
                throw new ArgumentNullException(nameof(complexType));
            }

            if (reference is not null)
            {
                if (!complexType.References.Contains(reference))
                {
                    complexType.References.Add(reference);
                }

                // Reference info is kept only when the result is a GetItemResultWithReferenceInfo
                // and a non-empty message is given. It is recorded against
                // referenceInfoComplexType when one is passed, otherwise against this complex
                // type.
                if (itemResult is not null && itemResult is GetItemResultWithReferenceInfo && !string.IsNullOrEmpty(referenceInfoMessage))
                {
                    (itemResult as GetItemResultWithReferenceInfo).AddReferenceInfo(reference, referenceInfoComplexType != null ? referenceInfoComplexType : complexType, referenceInfoMessage);
                }
            }
        }

        /// <summary>
        /// Decides whether an event is left out. Control events are always kept. System events are
        /// left out unless their name contains one of the fragments in _listOfSystemEventToInclude.
        /// Any other event type is kept.
        /// </summary>
        public static bool Exclude(this Authoring.Eventing.Event eventitem)
        {
            if (eventitem is null)
            {
                throw new ArgumentNullException(nameof(eventitem));
            }

            if (eventitem.EventType == Authoring.Eventing.EventType.Control)
            {
                return false;
            }
            else if (eventitem.EventType == Authoring.Eventing.EventType.System)
            {
                // Uses a case-sensitive substring match. For example, a system event named "Init"
                // is kept, while one named "Loaded" has no matching fragment and is excluded.
                return !_listOfSystemEventToInclude.Any(s => eventitem.Name.Contains(s));
            }

            return false;
        }

        /// <summary>
        /// The message is formatted as "Class.Member: message" and written under the fixed source
        /// name. With a null logger the call does nothing, so callers need not check first; the two
        /// overloads below follow the same pattern.
        /// </summary>
        public static void LogDebugInfo(this ILogger logger, string classname, string membername, string message)
        {
            var formattedMessage = $"{classname}.{membername}: {message}";
            if (logger != null)
            {
                logger.LogDebugMessage("SourceCode.Runtime.Services.Forms", formattedMessage);
            }
        }

        public static void LogErrorInfo(this ILogger logger, string classname, string membername, string message)
        {
            var formattedMessage = $"{classname}.{membername}: {message}";
            if (logger != null)
            {
                logger.LogErrorMessage("SourceCode.Runtime.Services.Forms", formattedMessage);
            }
        }

        public static void LogWarningInfo(this ILogger logger, string classname, string membername, string message)
        {
            var formattedMessage = $"{classname}.{membername}: {message}";
            if (logger != null)
            {
                logger.LogWarningMessage("SourceCode.Runtime.Services.Forms", formattedMessage);
            }
        }

        /// <summary>
        /// Sends the message ID and its parameters to the logger unchanged. The joined text built
        /// below, with parameters separated by "|", is not passed to the logger.
        /// </summary>
        public static void LogMessageInfo(this ILogger logger, int messageID, params string[] messageParameters)
        {
            if (logger != null)
            {
                logger.LogMessage("SourceCode.Runtime.Services.Forms", messageID, messageParameters);
            }

            var message = new StringBuilder();

            foreach (var param in messageParameters)
            {
                if (message.Length > 0)
                {
                    message.Append("|");
                }

                message.Append(param);
            }
        }

        public static void LogExceptionInfo(this ILogger logger, Exception ex)
        {
            LogExceptionInfo(logger, 1, ex); // Genericish Exception Message
        }

        /// <summary>
        /// ex.Message is read only when a logger is present, so a null exception causes a failure
        /// only in that case. The exception is passed both as the single message parameter and as
        /// the exception object.
        /// </summary>
        public static void LogExceptionInfo(this ILogger logger, int messageID, Exception ex)
        {
            if (logger != null)
            {
                logger.LogExceptionMsg("SourceCode.Runtime.Services.Forms", messageID, new[] { ex.Message }, ex);
            }
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Builds one line per broker data entry, made of the formatted message, service name,
        /// service guid and inner exception message. The original exception becomes the
        /// InnerException of the returned plain Exception, so callers can still reach it.
        /// </summary>
        public static Exception CreateFriendlyException(this SmartObjects.Client.SmartObjectException ex)
        {
            var messageBuilder = new StringBuilder();

            foreach (SmartObjects.Client.SmartObjectExceptionData brokerException in ex.BrokerData)
            {
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionSmartObjectExceptionMessage, brokerException.Message.ToString()));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionSmartObjectExceptionServiceName, brokerException.ServiceName.ToString()));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionSmartObjectExceptionServiceGuid, brokerException.ServiceGuid.ToString()));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionSmartObjectExceptionInnerExceptionMessage, brokerException.InnerExceptionMessage.ToString()));
                messageBuilder.AppendLine();
            }

            return new Exception(messageBuilder.ToString(), ex);
        }

        /// <summary>
        /// Starts with the original message, then adds one line per context with guid, name,
        /// display name and context type, and wraps the original exception as the inner exception.
        /// </summary>
        public static Exception CreateFriendlyException(this MF.NotCheckedInException ex)
        {
            var messageBuilder = new StringBuilder();
            messageBuilder.AppendLine(ex.Message);
            foreach (var contextInfo in ex.Contexts)
            {
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionGuid, contextInfo.Guid.ToString()));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionName, contextInfo.Name));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionDisplayName, contextInfo.DisplayName));
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionContextType, contextInfo.ContextType.ToString()));
                messageBuilder.AppendLine();
            }

            return new Exception(messageBuilder.ToString(), ex);
        }

        /// <summary>
        /// Same layout as the NotCheckedInException overload, except that an empty name is left out
        /// and no display name is written.
        /// </summary>
        public static Exception CreateFriendlyException(this MF.NotFoundException ex)
        {
            var messageBuilder = new StringBuilder();
            messageBuilder.AppendLine(ex.Message);
            foreach (var contextInfo in ex.Contexts)
            {
                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionGuid, contextInfo.Guid.ToString()));

                if (!string.IsNullOrEmpty(contextInfo.Name))
                {
                    messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionName, contextInfo.Name));
                }

                messageBuilder.Append(string.Format(Properties.Resources.FriendlyExceptionContextType, contextInfo.ContextType.ToString()));
                messageBuilder.AppendLine();
            }

            return new Exception(messageBuilder.ToString(), ex);
        }

        #endregion

        /// <summary>
        /// Only a view whose source is a DataView yields an ID. Views with no source or another
        /// source type return Guid.Empty. Guid.Parse throws FormatException when SourceID is not a
        /// valid guid.
        /// </summary>
        public static Guid GetPrimarySourceID(this Authoring.View view)
        {
            if (view is null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (view.Source is not null && view.Source.SourceType == Authoring.ViewSourceType.DataView)
            {
                return Guid.Parse(view.Source.SourceID);
            }

            return Guid.Empty;
        }

        #region Set Name

        /// <summary>
        /// Renames a named object. When the object is a control container, such as a form or view,
        /// its context control is renamed too.
        /// </summary>
        internal static void SetName(this Authoring.IBaseNamedObject instance, string name)
        {
            if (instance is null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Setting the current name again is a no-op, so the duplicate check and the control
            // rename below run only for a real change.
            if (instance.Name != name)
            {
                if (instance is Authoring.IControlContainer container)
                {
                    // The clash check runs before anything is renamed, so a name already used by a
                    // contained control leaves both the container and its context control
                    // untouched.
                    if (container.Controls.Contains(name))
                    {
                        throw new Exception(string.Format(Properties.Resources.UnableToSetNameAnotherControlException, name));
                    }

                    var ctrl = container.GetContextControl();
                    if (ctrl is not null)
                    {
                        // ctrl has the static type Authoring.Control, so this resolves to the
                        // Control overload, which also updates the "ControlName" property.
                        ctrl.SetName(name);
                    }
                }

                instance.Name = name;
            }
        }

        /// <summary>
        /// Keeps the control's Name and its "ControlName" property in step. Both are written only
        /// when the name actually changes.
        /// </summary>
        internal static void SetName(this Authoring.Control control, string name)
        {
            if (control is null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (control.Name != name)
            {
                control.Name = name;
                control.Properties["ControlName"] = name;
            }
        }

        #endregion

        #region PersistableObjectCollectionBase/List

        /// <summary>
        /// Treats a null list as empty. Items are read by index, and Count is read again on each
        /// pass.
        /// </summary>
        public static IEnumerable<TItem> EnumerateSafely<TParent, TItem>(this PersistableObjectCollectionBase<TParent, TItem> list) where TParent : PersistableContainerObject where TItem : PersistableObject
        {
            if (list is not null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    yield return list[i];
                }
            }
        }

        /// <summary>
        /// Same as the overload above, for PersistableObjectList.
        /// </summary>
        public static IEnumerable<TItem> EnumerateSafely<TItem>(this PersistableObjectList<TItem> list) where TItem : PersistableObject
        {
            if (list is not null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    yield return list[i];
                }
            }
        }

        #endregion

        /// <summary>
        /// Follows Container links upward by recursion until it reaches an object with no
        /// container, and returns that object. A null start gives null.
        /// </summary>
        public static PersistableObject FindRoot(this PersistableObject instance)
        {
            if (instance is not null)
            {
                if (instance.Container is not null)
                {
                    return instance.Container.FindRoot();
                }

                return instance;
            }

            return null;
        }

        /// <summary>
        /// Will return the result of an Environment call if successfull, will return null if not!
        /// </summary>
        /// <typeparam name="T">Type of result returned from the call</typeparam>
        /// <param name="itemResult"></param>
        /// <returns></returns>
        public static T Result<T>(this GetItemResult itemResult) where T : TypedItemBase
        {
            if (itemResult is not null)
            {
                // This is a direct cast, so a Result of another type throws InvalidCastException
                // instead of returning null, and a null Result gives null.
                return (T)itemResult.Result;
            }

            return default(T);
        }

        /// <summary>
        /// The result as the complex type that the factories build on.
        /// </summary>
        public static ComplexType Result(this GetItemResult itemResult)
        {
            // No null check is needed here: Result<T> already returns null for a null itemResult.
            return itemResult.Result<ComplexType>();
        }

        /// <summary>
        /// True only when every bit of flag is set in flags. For example, flags A|B contains A but
        /// not A|C. An empty flag (zero) is always contained.
        /// </summary>
        public static bool Contains(this FindOptionFlags flags, FindOptionFlags flag)
        {
            return (flags & flag) == flag;
        }

        public static T GetPropertyValue<T>(this IDataRecord reader, string name)
        {
            if (reader is not null)
            {
                // GetOrdinal is not guarded, so a missing column surfaces whatever the reader
                // throws for an unknown name.
                int fieldOrdinal = reader.GetOrdinal(name);
                object value = reader.GetValue(fieldOrdinal);

                if (value is not null && value is not DBNull)
                {
                    // A DBNull or null value yields default(T). Otherwise the boxed value is
                    // unboxed directly, so T must match the stored type exactly; an int column
                    // read as long throws InvalidCastException.
                    return (T)value;
                }
            }

            return default(T);
        }

        #region Environment to Template Object conversions

        /// <summary>
        /// Makes two passes. Any case-insensitive Name match wins first, even if an earlier font
        /// matches by FontFamily. Only when no name matches is the family searched.
        /// </summary>
        internal static MF.Font GetFont(this IEnumerable<MF.Font> fonts, string name)
        {
            foreach (var font in fonts)
            {
                if (string.Compare(font.Name, name, true) == 0)
                {
                    return font;
                }
            }

            foreach (var font in fonts)
            {
                if (string.Compare(font.FontFamily, name, true) == 0)
                {
                    return font;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first pattern whose Name matches case-insensitively, or null when none does.
        /// </summary>
        internal static MF.ValidationPattern GetValidationPattern(this IEnumerable<MF.ValidationPattern> validationpatterns, string name)
        {
            foreach (var validationpattern in validationpatterns)
            {
                if (string.Compare(validationpattern.Name, name, true) == 0)
                {
                    return validationpattern;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the path root → "States" → GetStateName(state). The result is null when the
        /// state is null or either level is missing.
        /// </summary>
        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Eventing.State state)
        {
            if (state is not null)
            {
                var states = ct.GetNestedComplexType("States");

                if (states is not null)
                {
                    return states.GetNestedComplexType(state.GetStateName());
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for "Rules" under the event's state node if that node exists, and otherwise
        /// directly under the root. It then picks the entry named by GetRuleName, so a rule with no
        /// resolvable state still falls back to root-level rules.
        /// </summary>
        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Eventing.Event eventitem)
        {
            if (eventitem is not null && eventitem.State is not null)
            {
                ComplexType rules = null;

                var state = ct.GetComplexType(eventitem.State);
                if (state is not null)
                {
                    rules = state.GetNestedComplexType("Rules");
                }
                else
                {
                    rules = ct.GetNestedComplexType("Rules");
                }

                if (rules is not null)
                {
                    return rules.GetNestedComplexType(eventitem.GetRuleName());
                }
            }

            return null;
        }

        /// <summary>
        /// Same fallback pattern one level deeper: "Handlers" is taken under the event's rule node
        /// when found, otherwise under the root, and the handler entry is named by its guid.
        /// </summary>
        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Eventing.Handler handler)
        {
            if (handler is not null && handler.Event is not null)
            {
                ComplexType handlers = null;

                var eventitem = ct.GetComplexType(handler.Event);
                if (eventitem is not null)
                {
                    handlers = eventitem.GetNestedComplexType("Handlers");
                }
                else
                {
                    handlers = ct.GetNestedComplexType("Handlers");
                }

                if (handlers is not null)
                {
                    return handlers.GetNestedComplexType(handler.GetHandlerName());
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the event and handler lookups, this one also falls back to the root "Actions"
        /// when the action has no handler. The action entry is named by its guid.
        /// </summary>
        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Eventing.Action action)
        {
            if (action is not null)
            {
                ComplexType actions = null;

                if (action.Handler is not null)
                {
                    var handler = ct.GetComplexType(action.Handler);
                    if (handler is not null)
                    {
                        actions = handler.GetNestedComplexType("Actions");
                    }
                }

                if (actions is null)
                {
                    actions = ct.GetNestedComplexType("Actions");
                }

                if (actions is not null)
                {
                    return actions.GetNestedComplexType(action.GetActionName());
                }
            }

            return null;
        }

        /// <summary>
        /// Looks under "Controls" first by exact control name. If the control has been renamed
        /// since the model was built, that lookup fails, so it then searches for a "Guid" property
        /// whose value equals the control's guid and uses the complex type that owns it.
        /// </summary>
        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Control control)
        {
            if (control is not null)
            {
                ComplexType ctrl = null;

                var controls = ct.GetNestedComplexType("Controls");
                if (controls is not null)
                {
                    ctrl = controls.GetNestedComplexType(control.Name);

                    if (ctrl is null)
                    {
                        // Looking by name failed so lets search for a member with a guid value 
                        var pro = controls.FindItems<Property>(x => x.Name == "Guid" && x.Value.Equals(new ValueRef(control.Guid))).FirstOrDefault();
                        if (pro != null)
                        {
                            ctrl = pro.GetParentOfType<ComplexType>();
                        }
                    }
                }

                return ctrl;
            }

            return null;
        }

        internal static ComplexType GetComplexType(this ComplexType ct, Authoring.Source source)
        {
            if (source is not null)
            {
                var sources = ct.GetNestedComplexType("Sources");

                if (sources is not null)
                {
                    return sources.GetNestedComplexType(source.GetSourceName());
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first member that is a ComplexType with exactly this name. With
        /// addIfNotFound it creates one in a child namespace derived from this type's namespace and
        /// name, with the given scope. A null or empty name always gives null, even when adding is
        /// asked for.
        /// </summary>
        internal static ComplexType GetNestedComplexType(this ComplexType ct, string nestedItemName, bool addIfNotFound = false, MemberScope scope = MemberScope.Child)
        {
            if (!string.IsNullOrEmpty(nestedItemName))
            {
                var item = ct.Members.Where(nc => nc is ComplexType && nc.Name == nestedItemName).Select(nc => nc as ComplexType).FirstOrDefault();

                if (item is null && addIfNotFound)
                {
                    item = new ComplexType(nestedItemName, ct.CreateChildNamespace()) { Scope = scope };
                    // The new type goes through the AddMember extension, so the same instance is
                    // never added twice.
                    ct.AddMember(item);
                }

                return item;
            }

            return null;
        }

        /// <summary>
        /// Builds a TypeRef in the view namespace with the view base type. The System flag is added
        /// on top of the default flags only when the view is marked as system. The authored-view
        /// and form overloads below follow the same pattern.
        /// </summary>
        internal static TypeRef GetTypeRef(this MF.ViewInfo view)
        {
            if (view is null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            var typeRef = new TypeRef(view.Name, "urn:SourceCode/SmartForms/View", view.DisplayName, Constants.BaseTypes.ViewBaseType);

            if (view.IsSystem)
            {
                typeRef.Flags |= ComplexTypeFlags.System;
            }

            return typeRef;
        }

        internal static TypeRef GetTypeRef(this Authoring.View view)
        {
            if (view is null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            var typeRef = new TypeRef(view.Name, "urn:SourceCode/SmartForms/View", view.DisplayName, Constants.BaseTypes.ViewBaseType);

            if (view.IsSystem)
            {
                typeRef.Flags |= ComplexTypeFlags.System;
            }

            return typeRef;
        }

        internal static TypeRef GetTypeRef(this MF.FormInfo form)
        {
            if (form is null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            var typeRef = new TypeRef(form.Name, "urn:SourceCode/SmartForms/Form", form.DisplayName, Constants.BaseTypes.FormBaseType);

            if (form.IsSystem)
            {
                typeRef.Flags |= ComplexTypeFlags.System;
            }

            return typeRef;
        }

        /// <summary>
        /// Picks the FormInfo or ViewInfo overload by runtime type. Any other info object throws
        /// NotSupportedException.
        /// </summary>
        internal static TypeRef GetTypeRef(this MF.IBaseNamedObject infoBaseObject)
        {
            if (infoBaseObject is null)
            {
                throw new ArgumentNullException(nameof(infoBaseObject));
            }

            if (infoBaseObject is MF.FormInfo form)
            {
                return form.GetTypeRef();
            }

            if (infoBaseObject is MF.ViewInfo view)
            {
                return view.GetTypeRef();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Authored counterpart of the dispatch above: a form or view is routed to its own
        /// overload, and any other type throws NotSupportedException.
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.IBaseNamedObject authBaseObject)
        {
            if (authBaseObject is null)
            {
                throw new ArgumentNullException(nameof(authBaseObject));
            }

            if (authBaseObject is Authoring.Form form)
            {
                return form.GetTypeRef();
            }

            if (authBaseObject is Authoring.View view)
            {
                return view.GetTypeRef();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Dispatches on the runtime type, testing form, view, event, state and source in that
        /// order. Any other object throws NotSupportedException.
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.BaseObject baseObject)
        {
            if (baseObject is null)
            {
                throw new ArgumentNullException(nameof(baseObject));
            }

            if (baseObject is Authoring.Form form)
            {
                return form.GetTypeRef();
            }

            if (baseObject is Authoring.View view)
            {
                return view.GetTypeRef();
            }

            if (baseObject is Authoring.Eventing.Event eventitem)
            {
                return eventitem.GetTypeRef();
            }

            if (baseObject is Authoring.Eventing.State state)
            {
                return state.GetTypeRef();
            }

            if (baseObject is Authoring.Source source)
            {
                return source.GetTypeRef();
            }

            throw new NotSupportedException();
        }

        internal static TypeRef GetTypeRef(this Authoring.Form form)
        {
            if (form is null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            var typeRef = new TypeRef(form.Name, "urn:SourceCode/SmartForms/Form", form.DisplayName, Constants.BaseTypes.FormBaseType);

            if (form.IsSystem)
            {
                typeRef.Flags |= ComplexTypeFlags.System;
            }

            return typeRef;
        }

        /// <summary>
        /// Uses the extension IsSystem, so a control type counts as system when any of its
        /// implementations is flagged.
        /// </summary>
        internal static TypeRef GetTypeRef(this MF.ControlTypeInfo controlType)
        {
            if (controlType is null)
            {
                throw new ArgumentNullException(nameof(controlType));
            }

            var typeRef = new TypeRef(controlType.Name, "urn:SourceCode/SmartForms/Control", controlType.DisplayName, Constants.BaseTypes.ControlBaseType);

            if (controlType.IsSystem())
            {
                typeRef.Flags |= ComplexTypeFlags.System;
            }

            return typeRef;
        }

        /// <summary>
        /// Builds a new ComplexType for the control type with the caller's flags as given. Unlike
        /// GetTypeRef, it does not look at the system state of the implementations.
        /// </summary>
        internal static ComplexType AsComplexType(this MF.ControlTypeInfo controlType, ComplexTypeFlags flags)
        {
            if (controlType is null)
            {
                throw new ArgumentNullException(nameof(controlType));
            }

            return new ComplexType(
                    controlType.Name,
                    "urn:SourceCode/SmartForms/Control",
                    Constants.BaseTypes.ControlBaseType) { Flags = flags };
        }

        /// <summary>
        /// Theme, font, image, style profile and validation-pattern references below take no
        /// display name and never get the System flag.
        /// </summary>
        internal static TypeRef GetTypeRef(this MF.Theme theme)
        {
            if (theme is null)
            {
                throw new ArgumentNullException(nameof(theme));
            }

            return new TypeRef(theme.Name, "urn:SourceCode/SmartForms/Theme", Constants.BaseTypes.ThemeBaseType);
        }

        internal static TypeRef GetTypeRef(this MF.Font font)
        {
            if (font is null)
            {
                throw new ArgumentNullException(nameof(font));
            }

            return new TypeRef(font.Name, "urn:SourceCode/SmartForms/Font", Constants.BaseTypes.FontBaseType);
        }

        internal static TypeRef GetTypeRef(this Image image)
        {
            if (image is null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            return new TypeRef(image.Name, "urn:SourceCode/SmartForms/Image", Constants.BaseTypes.ImageBaseType);
        }

        internal static TypeRef GetTypeRef(this MF.StyleProfileInfo styleProfile)
        {
            if (styleProfile is null)
            {
                throw new ArgumentNullException(nameof(styleProfile));
            }

            return new TypeRef(styleProfile.Name, "urn:SourceCode/SmartForms/StyleProfile", styleProfile.DisplayName, Constants.BaseTypes.StyleProfileBaseType);
        }

        internal static TypeRef GetTypeRef(this Authoring.StyleProfile styleProfile)
        {
            if (styleProfile is null)
            {
                throw new ArgumentNullException(nameof(styleProfile));
            }

            return new TypeRef(styleProfile.Name, "urn:SourceCode/SmartForms/StyleProfile", Constants.BaseTypes.StyleProfileBaseType);
        }

        internal static TypeRef GetTypeRef(this MF.ValidationPattern validationpattern)
        {
            if (validationpattern is null)
            {
                throw new ArgumentNullException(nameof(validationpattern));
            }

            return new TypeRef(validationpattern.Name, "urn:SourceCode/SmartForms/ValidationPattern", Constants.BaseTypes.ValidationPatternBaseType);
        }

        /// <summary>
        /// The type name comes from GetStateName, so an unnamed base state gets the same "_base"
        /// style name used by the GetComplexType lookups. The caller must supply a non-empty
        /// namespace.
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.Eventing.State state, string ns)
        {
            if (state is null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            if (string.IsNullOrEmpty(ns))
            {
                throw new ArgumentNullException(nameof(ns));
            }

            return new TypeRef(state.GetStateName(), ns, Constants.BaseTypes.StateBaseType);
        }

        /// <summary>
        /// Named with GetRuleName including the guid, which matches the key GetComplexType uses for
        /// rules.
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.Eventing.Event eventitem, string ns)
        {
            if (eventitem is null)
            {
                throw new ArgumentNullException(nameof(eventitem));
            }

            if (string.IsNullOrEmpty(ns))
            {
                throw new ArgumentNullException(nameof(ns));
            }

            return new TypeRef(eventitem.GetRuleName(), ns, Constants.BaseTypes.RuleBaseType);
        }

        /// <summary>
        /// Named with GetSourceName, matching the key GetComplexType uses under "Sources".
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.Source source, string ns)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrEmpty(ns))
            {
                throw new ArgumentNullException(nameof(ns));
            }

            return new TypeRef(source.GetSourceName(), ns, Constants.BaseTypes.SourceBaseType);
        }

        /// <summary>
        /// Folds authored data types into fewer model types: Char and String become String,
        /// Decimal, Float and Real become Double, Integer and Long become Integer, and Int,
        /// SmallInt and TinyInt become Int. Any value not listed falls back to String.
        /// </summary>
        internal static TypeRef GetTypeRef(this Authoring.DataType datatype)
        {
            switch (datatype)
            {
                case Authoring.DataType.Char:
                case Authoring.DataType.String:
                    return new TypeRef(DataType.String);
                case Authoring.DataType.DateTime:
                    return new TypeRef(DataType.DateTime);
                case Authoring.DataType.Bit:
                    return new TypeRef(DataType.Bool);
                case Authoring.DataType.Guid:
                    return new TypeRef(DataType.Guid);
                case Authoring.DataType.Image:
                    return new TypeRef(DataType.Binary);
                case Authoring.DataType.Money:
                    return new TypeRef(DataType.Money);
                case Authoring.DataType.Decimal:
                case Authoring.DataType.Float:
                case Authoring.DataType.Real:
                    return new TypeRef(DataType.Double);
                case Authoring.DataType.Integer:
                case Authoring.DataType.Long:
                    return new TypeRef(DataType.Integer);
                case Authoring.DataType.Int:
                case Authoring.DataType.SmallInt:
                case Authoring.DataType.TinyInt:
                    return new TypeRef(DataType.Int);
                default:
                    return new TypeRef(DataType.String);
            }
        }

        /// <summary>
        /// An explicit Name always wins. An unnamed base state gets "_base", numbered if needed so
        /// it does not clash with its siblings. An unnamed non-base state throws.
        /// </summary>
        internal static string GetStateName(this Authoring.Eventing.State state)
        {
            if (state is null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            if (!string.IsNullOrEmpty(state.Name))
            {
                return state.Name;
            }

            if (state.IsBase)
            {
                var stateName = "_base";

                // This is an explicit cast, so a container that is not an IStateContainer throws
                // InvalidCastException. A null container gives null, and then "_base" is returned
                // without any clash check.
                var container = (Authoring.Eventing.IStateContainer)state.Container;

                if (container is not null)
                {
                    var states = container.States.Cast<Authoring.Eventing.State>().ToList();

                    if (states.Where(x => x.Name == stateName).FirstOrDefault() != null)
                    {
                        bool isNameClear = false;
                        var i = 0;

                        // Counts upward from 1 until a free name is found. For example, if states
                        // named "_base" and "_base 1" exist, the loop tries "_base 1", sees it is
                        // taken, and returns "_base 2".
                        do
                        {
                            i++;
                            stateName = $"_base {i}";

                            isNameClear = states.Where(x => x.Name == stateName).FirstOrDefault() is null;

                        } while (!isNameClear);
                    }
                }

                return stateName;
            }

            throw new Exception(Properties.Resources.StateNamePropertyNotSetException);
        }

        internal static string GetRuleName(this Authoring.Eventing.Event eventitem, bool includeGuid = true)
        {
            if (eventitem is null)
            {
                throw new ArgumentNullException(nameof(eventitem));
            }

            // Produces text of the form "SourceType SourceGuid Name [EventType]", with the event
            // guid appended when includeGuid is true. That guid keeps two events with the same
            // source and name apart as rule keys.
            var rule = $"{eventitem.SourceType.ToString()} {eventitem.SourceGuid} {eventitem.Name} [{eventitem.EventType.ToString()}]";

            if (includeGuid)
            {
                rule = $"{rule} {eventitem.Guid.ToString()}";
            }

            return rule;
        }

        /// <summary>
        /// Handler, action and condition names are just their guids, so they stay the same when
        /// other properties change.
        /// </summary>
        internal static string GetHandlerName(this Authoring.Eventing.Handler handler)
        {
            if (handler is null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            return handler.Guid.ToString();
        }

        internal static string GetActionName(this Authoring.Eventing.Action action)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return action.Guid.ToString();
        }

        internal static string GetConditionName(this Authoring.Eventing.Condition condition)
        {
            if (condition is null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            return condition.Guid.ToString();
        }

        internal static string GetSourceName(this Authoring.Source source)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            string sSourceName;
            // When ContextID equals SourceID (ignoring case), the source is its own context and
            // its own name is reused. Otherwise ContextID must parse as a guid and is used to find
            // a control in the view.
            if (string.Equals(source.ContextID, source.SourceID, StringComparison.OrdinalIgnoreCase))
            {
                sSourceName = source.Name;
            }
            else
            {
                // An unknown control gives null, and interpolation turns that into an empty
                // string, so the name then ends with a trailing underscore. A ContextID that is
                // not a guid throws FormatException.
                sSourceName = source.View.Controls[Guid.Parse(source.ContextID)]?.Name;
            }

            // For example, a source named "Orders" whose context is itself produces
            // "Orders_<ContextType>_Orders".
            return $"{source.Name}_{source.ContextType.ToString()}_{sSourceName}";
        }

        /// <summary>
        /// The child namespace is built from the parent's parsed namespace plus the item's name.
        /// GetNestedComplexType uses it for newly created nested types.
        /// </summary>
        internal static string CreateChildNamespace(this TypeRef item)
        {
            return new FormalNamespace(FormalNamespace.Parse(item.Namespace), item.Name).ToString();
        }

        internal static string CreateChildNamespace(this ComplexType item)
        {
            return new FormalNamespace(FormalNamespace.Parse(item.Namespace), item.Name).ToString();
        }

        /// <summary>
        /// Null or empty text gives null, not an empty stream. The writer is never disposed,
        /// because disposing it would also close the stream being returned; the text is written
        /// with the StreamWriter's default UTF-8 encoding.
        /// </summary>
        internal static MemoryStream ConvertToStream(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                writer.Write(str);
                writer.Flush();
                stream.Position = 0; // Reset to beginning
                return stream;
            }

            return null;
        }

        internal static string ConvertToString(this Stream stream)
        {
            string message = null;

            if (stream is not null)
            {
                // Disposing the reader also disposes the stream passed in, so callers should not
                // expect to use the stream after this call returns.
                using (var reader = new StreamReader(stream))
                {
                    message = reader.ReadToEnd();
                    stream.Position = 0; // Reset to beginning
                }
            }

            return message;
        }

        internal static MemoryStream ConvertToStream(this byte[] bytes)
        {
            if (bytes is not null)
            {
                var stream = new MemoryStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Position = 0; // Reset to beginning
                return stream;
            }

            return null;
        }

        internal static byte[] ConvertToByteArray(this Stream stream)
        {
            if (stream is not null)
            {
                // The buffer is sized from the stream's total Length, capped at int.MaxValue, and
                // filled with one Read call starting at the current position. The stream is then
                // rewound to the start.
                var length = (stream.Length > int.MaxValue) ? int.MaxValue : Convert.ToInt32(stream.Length);
                var message = new byte[length];
                stream.Read(message, 0, length);
                stream.Position = 0; // Reset to beginning
                return message;
            }

            return null;
        }

        /// <summary>
        /// Searches depth-first. Matches from nested complex types are added before this type's own
        /// direct members. A null item returns null rather than an empty list.
        /// </summary>
        internal static IEnumerable<T> FindMembers<T>(this ComplexType item, string memberName, string memberNamespace) where T : MemberItemBase
        {
            if (item is null)
            {
                return null;
            }

            var list = new List<T>();

            foreach (ComplexType ctMember in item.Members.OfType<ComplexType>())
            {
                list.AddRange(ctMember.FindMembers<T>(memberName, memberNamespace));
            }

            using (Wildcard.OpenContext(
                WildcardOptions.Equals
                | WildcardOptions.IgnoreCase
                | WildcardOptions.SimpleSyntax))
            {
                // A null or empty name or namespace filter is replaced with "*", so that criterion
                // is left open.
                var wcName = Wildcard.Create(!string.IsNullOrEmpty(memberName) ? memberName : "*");
                var wcNamespace = Wildcard.Create(!string.IsNullOrEmpty(memberNamespace) ? memberNamespace : "*");

                list.AddRange(
                    item.Members.OfType<T>().Where(x =>
                    wcName.IsMatch(x.Name)
                    && wcNamespace.IsMatch(x.Namespace)));
            }

            return list;
        }

        /// <summary>
        /// Tries conversions in order: a direct cast, then Convert.ChangeType for IConvertible
        /// targets, then the source type's TypeConverter, then the target type's. If none applies
        /// it throws NotSupportedException. A null value always gives default(T).
        /// </summary>
        internal static T TryConvert<T>(this object value)
        {
            if (value is null)
            {
                return default(T);
            }

            // A value whose runtime type is T, or derives from or implements T, is cast directly.
            // Other values fall through to the conversions below.
            if (typeof(T).IsAssignableFrom(value.GetType()))
            {
                return (T)value;
            }

            try
            {
                // For example, the string "42" as int goes through ChangeType. A string as Guid
                // skips this step because Guid is not IConvertible, and the Guid converter's
                // ConvertFrom handles it below. An OverflowException from ChangeType is not caught
                // and reaches the caller.
                if (typeof(IConvertible).IsAssignableFrom(typeof(T)))
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
#pragma warning disable RCS1075
            catch (InvalidCastException)
#pragma warning restore RCS1075
            {
                // Do Nothing
            }
            catch (FormatException)
            {
                // Do Nothing
            }

            var converter = TypeDescriptor.GetConverter(value.GetType());
            if (converter is not null && converter.CanConvertTo(typeof(T)))
            {
                return (T)converter.ConvertTo(value, typeof(T));
            }

            converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter is not null && converter.CanConvertFrom(value.GetType()))
            {
                return (T)converter.ConvertFrom(value);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Walks the members recursively and lazily. A member that is a ComplexType and also a T is
        /// yielded first, followed by everything found inside it.
        /// </summary>
        internal static IEnumerable<T> GetMembersOfType<T>(this ComplexType ct)
        {
            foreach (var member in ct.Members)
            {
                if (member is T)
                {
                    yield return member.TryConvert<T>();
                }

                if (member is ComplexType)
                {
                    foreach (var item in GetMembersOfType<T>(member as ComplexType))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one entry maps a guid to a different guid. For example, {A→A, B→C}
        /// has changes. A null or empty dictionary, or one where every key maps to itself, gives
        /// false.
        /// </summary>
        internal static bool HasChanges(this IDictionary<Guid, Guid> dictionary)
        {
            if (dictionary is not null)
            {
                return dictionary.Any(x => !x.Key.Equals(x.Value));
            }

            return false;
        }

        #endregion

        #region Reference Extension

        internal static T GetValue<T>(this PropertyRef propertyRef)
        {
            if (propertyRef is null)
            {
                throw new ArgumentNullException(nameof(propertyRef));
            }

            // Reads the value behind the reference and converts it with TryConvert. A reference
            // that resolves to no ValueRef gives default(T), while a value that cannot be
            // converted throws NotSupportedException.
            var valueRef = propertyRef.GetValueRefFromReference();
            if (valueRef is not null)
            {
                return valueRef.Value.TryConvert<T>();
            }

            return default(T);
        }

        internal static T GetValue<T>(this TypeRef typeRef)
        {
            if (typeRef is null)
            {
                throw new ArgumentNullException(nameof(typeRef));
            }

            // Converts the referenced type's Name itself, for example a name holding a guid read
            // back as Guid.
            return typeRef.Name.TryConvert<T>();
        }

        internal static string GetTargetName(this PropertyRef propertyRef)
        {
            if (propertyRef is null)
            {
                throw new ArgumentNullException(nameof(propertyRef));
            }

            // A target that is not a TypeRef throws NotSupportedException. TryUpdate depends on
            // this, so a reference to another kind of item makes it fail partway through.
            var typeRef = propertyRef.GetTargetOfType<TypeRef>();
            if (typeRef is not null)
            {
                return typeRef.Name;
            }

            throw new NotSupportedException();
        }

        internal static string GetTargetDisplayName(this PropertyRef propertyRef)
        {
            if (propertyRef is null)
            {
                throw new ArgumentNullException(nameof(propertyRef));
            }

            var typeRef = propertyRef.GetTargetOfType<TypeRef>();
            if (typeRef is not null)
            {
                return typeRef.DisplayName;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Picks the first control whose Type is "Form" when the container is a Form, and "View"
        /// for any other container, ignoring case. The result is null when there is none; SetName
        /// uses it to keep this control's name in step with the container.
        /// </summary>
        internal static Authoring.Control GetContextControl(this Authoring.IControlContainer instance)
        {
            if (instance is null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            Authoring.Control control = null;

            var sTypeProperty = instance is Authoring.Form ? "Form" : "View";

            foreach (Authoring.Control ctrl in instance.Controls)
            {
                if (string.Equals(ctrl.Type, sTypeProperty, StringComparison.OrdinalIgnoreCase))
                {
                    control = ctrl;
                    break;
                }
            }

            return control;
        }

        internal static bool IsForm(this ComplexType complexType)
        {
            if (complexType is null)
            {
                throw new ArgumentNullException(nameof(complexType));
            }

            // Both the form namespace and a base type named "Form" are required, so a type in the
            // form namespace with another base type is not a form. IsView applies the same rule
            // for views.
            return complexType.Namespace == "urn:SourceCode/SmartForms/Form" && complexType.BaseType.Name == "Form";
        }

        internal static bool IsView(this ComplexType complexType)
        {
            if (complexType is null)
            {
                throw new ArgumentNullException(nameof(complexType));
            }

            return complexType.Namespace == "urn:SourceCode/SmartForms/View" && complexType.BaseType.Name == "View";
        }

        /// <summary>
        /// Passes the id, the target name and the display name to whichever callbacks are non-null,
        /// in that order. The id comes from the reference's own Name when useName is set, otherwise
        /// from its converted value. Because the target lookups throw for non-TypeRef targets,
        /// updateId may already have run when the exception is raised.
        /// </summary>
        internal static void TryUpdate(this PropertyRef propRef, Action<string> updateId, Action<string> updateName, Action<string> updateDisplayName, bool useName = false)
        {
            if (propRef != null)
            {
                var val = useName ? propRef.Name : propRef.GetValue<string>();

                updateId?.Invoke(val);
                updateName?.Invoke(propRef.GetTargetName());
                updateDisplayName?.Invoke(propRef.GetTargetDisplayName());
            }
        }

        /// <summary>
        /// Guid version of the method above. A value that cannot become a Guid throws
        /// NotSupportedException from TryConvert.
        /// </summary>
        internal static void TryUpdate(this PropertyRef propRef, Action<Guid> updateGuid, Action<string> updateName, Action<string> updateDisplayName)
        {
            if (propRef != null)
            {
                updateGuid?.Invoke(propRef.GetValue<Guid>());
                updateName?.Invoke(propRef.GetTargetName());
                updateDisplayName?.Invoke(propRef.GetTargetDisplayName());
            }
        }

        /// <summary>
        /// Writes the same three values directly onto an authored property. The value is written
        /// before the name lookups, so it is already updated if those lookups throw.
        /// </summary>
        internal static void TryUpdate(this PropertyRef propRef, Authoring.Property property, bool useName = false)
        {
            if (propRef != null && property != null)
            {
                var val = useName ? propRef.Name : propRef.GetValue<string>();

                property.Value = val;
                property.NameValue = propRef.GetTargetName();
                property.DisplayValue = propRef.GetTargetDisplayName();
            }
        }

        /// <summary>
        /// Sets or clears only the System bit, leaving every other flag as it was.
        /// </summary>
        internal static void SetSystemFlag(this ComplexType ct, bool isSystem)
        {
            if (ct is null)
            {
                throw new ArgumentNullException(nameof(ct));
            }

            if (isSystem)
            {
                ct.Flags |= ComplexTypeFlags.System;
            }
            else
            {
                ct.Flags &= ~ComplexTypeFlags.System;
            }
        }

        #endregion

        /// <summary>
        /// Name fragments that keep a system event from being excluded. Exclude matches them as
        /// case-sensitive substrings of the event name.
        /// </summary>
        private static readonly string[] _listOfSystemEventToInclude = new string[] { @"WorkflowSubmit", @"Init", @"Populating" };
    }
}
