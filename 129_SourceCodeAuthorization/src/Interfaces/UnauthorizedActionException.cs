/*
 * Exception describing an identity that may not perform an action on a target, optionally naming
 * the target's class type. Every constructor reduces its inputs to an identity reference, an
 * action entity and a target entity, turning names, Guid text and rights masks into those types
 * through MapRightsToAction, MapActionToAction and ConcreteAuthorizationEntity. Message formats
 * the three through FormatHelpers into a localized template chosen by whether a class name is
 * present. GetObjectData and the serialization constructor must write and read the same keys for
 * this state to survive serialization.
 */
using System;
using System.Globalization;
using System.Security.Permissions;

using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
    [Serializable()]
    public class UnauthorizedActionException : AuthorizationException
    {
        /// <summary>
        /// All GeneralAction values, read once when the type initializes and scanned by
        /// MapRightsToAction.
        /// </summary>
        private static readonly GeneralAction[] _generalActions = (GeneralAction[])Enum.GetValues (typeof (GeneralAction));

        /// <summary>
        /// Set only in constructors; the getters below expose them read-only.
        /// </summary>
        private IIdentityReference _identity;
        private IAuthorizationEntity _action;
        private IAuthorizationEntity _target;
        private String _classTypeName;

        public IIdentityReference Identity
        {
            get { return _identity; }
        }

        public IAuthorizationEntity Action
        {
            get { return _action; }
        }

        public IAuthorizationEntity Target
        {
            get { return _target; }
        }

        public string ClassTypeName
        {
            get { return _classTypeName; }
        }

        public override string Message
        {
            get
            {
                // A null or empty class name selects the three-argument template; otherwise the
                // class name, passed through GetClassName again, is the fourth argument.
                if (!String.IsNullOrEmpty(_classTypeName))
                {
                    var exceptionMessage = Properties.Resources.Exception_UnauthorizedActionWithClassName;
                    return String.Format(CultureInfo.CurrentCulture, exceptionMessage, FormatHelpers.Format(_identity), FormatHelpers.Format(_action), FormatHelpers.Format(_target), GetClassName(_classTypeName));
                }

                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Exception_UnauthorizedAction, FormatHelpers.Format(_identity), FormatHelpers.Format(_action), FormatHelpers.Format(_target));
            }
        }

        //
        // Preferred Constructors
        //

        #region GUIDs

        public UnauthorizedActionException(int identityId, String name, IAuthorizationEntity action, IAuthorizationEntity target)
            : this(identityId, name, action, target, (String)null) {; }

        /// <summary>
        /// Requires a non-zero identity ID, a non-empty name and non-null action and target,
        /// reporting an empty name as ArgumentNullException; the identity is always recorded as a
        /// user.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, IAuthorizationEntity action, IAuthorizationEntity target, String className)
        {
            if (identityId == 0) { throw new ArgumentOutOfRangeException("identityId"); }
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (action == null) { throw new ArgumentNullException("action"); }
            if (target == null) { throw new ArgumentNullException("target"); }

            _identity = new ConcreteAuthorizationIdentity(identityId, new FQName(name), IdentityType.User);
            _action = action;
            _target = target;
            _classTypeName = GetClassName(className);
        }

        /// <summary>
        /// Passes null as the class name, so Message uses the template without it.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, IAuthorizationEntity action, IAuthorizationEntity target, Exception innerException)
            : this(identityId, name, action, target, null, innerException) {; }

        /// <summary>
        /// Same checks as the overload without an inner exception, plus a required inner exception
        /// handed to the base class.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, IAuthorizationEntity action, IAuthorizationEntity target, String className, Exception innerException)
            : base(innerException)
        {
            if (identityId == 0) { throw new ArgumentOutOfRangeException("identityId"); }
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (action == null) { throw new ArgumentNullException("action"); }
            if (target == null) { throw new ArgumentNullException("target"); }
            if (innerException == null) { throw new ArgumentNullException("innerException"); }
            _identity = new ConcreteAuthorizationIdentity(identityId, new FQName(name), IdentityType.User);
            _action = action;
            _target = target;
            _classTypeName = GetClassName(className);
        }

        #endregion

        #region Enumerations

        public UnauthorizedActionException(int identityId, String name, GeneralRights rights, IAuthorizationEntity target)
            : this(identityId, name, rights, target, null) {; }

        /// <summary>
        /// Rights must be non-zero. If they match exactly one general action, the action is that
        /// action's fixed entity; otherwise the enum text becomes the action entity's name with an
        /// empty ID, as that text doesn't parse as a Guid.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, GeneralRights rights, IAuthorizationEntity target, String className)
        {
            if (identityId == 0) { throw new ArgumentOutOfRangeException("identityId"); }
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (rights == 0) { throw new ArgumentNullException("rights"); }
            if (target == null) { throw new ArgumentNullException("target"); }
            
            _identity = new ConcreteAuthorizationIdentity(identityId, new FQName(name), IdentityType.User);
            _target = target;

            GeneralAction mappedAction = MapRightsToAction(rights);
            if (mappedAction == GeneralAction.Unknown)
            {
                _action = new ConcreteAuthorizationEntity(rights.ToString(), EntityType.Action);
            }
            else
            {
                _action = MapActionToAction(mappedAction);
            }
            _classTypeName = GetClassName(className);
        }

        #endregion

        #region Legacy (string)

        /// <summary>
        /// Rights arrive as a raw 64-bit mask and the target as text.
        /// </summary>
        public UnauthorizedActionException(String name, Int64 rights, String target, Exception innerException)
            : this(name, rights, target, null, innerException) {; }

        /// <summary>
        /// No identity ID is given, so the identity gets ID 0 and is shown by name. An unmatched
        /// mask is shown as its decimal text. The target is only checked for null; Guid text
        /// becomes its ID, anything else its name.
        /// </summary>
        public UnauthorizedActionException(String name, Int64 rights, String target, String className, Exception innerException)
            : base(innerException)
        {
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (rights == 0) { throw new ArgumentNullException("rights"); }
            if (target == null) { throw new ArgumentNullException("target"); }

            _identity = new ConcreteAuthorizationIdentity(0, new FQName(name), IdentityType.User);

            GeneralAction mappedAction = MapRightsToAction((GeneralRights)rights);
            if (mappedAction == GeneralAction.Unknown)
            {
                _action = new ConcreteAuthorizationEntity(Convert.ToString(rights, CultureInfo.CurrentCulture), EntityType.Action);
            }
            else
            {
                _action = MapActionToAction(mappedAction);
            }

            _target = new ConcreteAuthorizationEntity(target, EntityType.Object);
            _classTypeName = GetClassName(className);
        }

        #endregion

        #region Mixed

        public UnauthorizedActionException(int identityId, String name, GeneralRights rights, String target)
            : this(identityId, name, rights, target, null) {; }

        /// <summary>
        /// Like the GeneralRights overload with an entity target, but the target is text and must
        /// be non-empty; Guid text becomes the target ID, anything else its name.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, GeneralRights rights, String target, String className)
        {
            if (identityId == 0) { throw new ArgumentOutOfRangeException("identityId"); }
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (rights == 0) { throw new ArgumentNullException("rights"); }
            if (String.IsNullOrEmpty(target)) { throw new ArgumentNullException("target"); }
            
            _identity = new ConcreteAuthorizationIdentity(identityId, new FQName(name), IdentityType.User);
            _target = new ConcreteAuthorizationEntity(target, EntityType.Object);
            
            GeneralAction mappedAction = MapRightsToAction(rights);
            if (mappedAction == GeneralAction.Unknown)
            {
                _action = new ConcreteAuthorizationEntity(rights.ToString(), EntityType.Action);
            }
            else
            {
                _action = MapActionToAction(mappedAction);
            }

            _classTypeName = GetClassName(className);
        }

        public UnauthorizedActionException(int identityId, String name, GeneralAction action, String target)
            : this(identityId, name, action, target, null) {; }

        /// <summary>
        /// The action is mapped with no check for Unknown, so a value MapActionToAction doesn't
        /// cover leaves the action null, which Format shows with the generic entity template.
        /// </summary>
        public UnauthorizedActionException(int identityId, String name, GeneralAction action, String target, String className)
        {
            if (identityId == 0) { throw new ArgumentOutOfRangeException("identityId"); }
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (String.IsNullOrEmpty(target)) { throw new ArgumentNullException("target"); }

            _identity = new ConcreteAuthorizationIdentity(identityId, new FQName(name), IdentityType.User);
            _action = MapActionToAction(action);
            _target = new ConcreteAuthorizationEntity(target, EntityType.Object);
            _classTypeName = GetClassName(className);
        }

        public UnauthorizedActionException(String name, GeneralAction action, String target)
            : this(name, action, target, null) {; }

        /// <summary>
        /// The identity ID is 0 here, so only the name identifies the identity.
        /// </summary>
        public UnauthorizedActionException(String name, GeneralAction action, String target, String className)
        {
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (String.IsNullOrEmpty(target)) { throw new ArgumentNullException("target"); }

            _identity = new ConcreteAuthorizationIdentity(0, new FQName(name), IdentityType.User);
            _action = MapActionToAction(action);
            _target = new ConcreteAuthorizationEntity(target, EntityType.Object);
            _classTypeName = GetClassName(className);
        }

        public UnauthorizedActionException(String name, String actionName, String target, Exception innerException)
            : this(name, actionName, target, null, innerException) {; }

        /// <summary>
        /// actionName isn't checked: a null value makes the Guid parse in
        /// ConcreteAuthorizationEntity throw ArgumentNullException, so the action gets an empty ID
        /// and null name and is shown with the no-ID-no-name action text.
        /// </summary>
        public UnauthorizedActionException(String name, String actionName, String target, String className, Exception innerException)
            : base(innerException)
        {
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (String.IsNullOrEmpty(target)) { throw new ArgumentNullException("target"); }

            _identity = new ConcreteAuthorizationIdentity(0, new FQName(name), IdentityType.User);
            _action = new ConcreteAuthorizationEntity(actionName, EntityType.Action);
            _target = new ConcreteAuthorizationEntity(target, EntityType.Object);
            _classTypeName = GetClassName(className);
        }

        #endregion


        // Deserialization Constructor
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected UnauthorizedActionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Rebuilds state from the keys GetObjectData writes. Only the identity's ID, name and
            // type come back, and action and target return with their display name equal to their
            // name. A null class name was stored as empty text, which Message treats like null.
            _identity = new ConcreteAuthorizationIdentity(info.GetInt32("Identity.Id"), new FQName(info.GetString("Identity.Name")), (IdentityType)info.GetValue("Identity.IdentityType", typeof(IdentityType)));
            _action = new ConcreteAuthorizationEntity((Guid)info.GetValue("Action.Id", typeof(Guid)), info.GetString("Action.Name"), (EntityType)info.GetValue("Action.EntityType", typeof(EntityType)));
            _target = new ConcreteAuthorizationEntity((Guid)info.GetValue("Target.Id", typeof(Guid)), info.GetString("Target.Name"), (EntityType)info.GetValue("Target.EntityType", typeof(EntityType)));
            _classTypeName = info.GetString("ClassTypeName");
        }

        /// <summary>
        /// Writes identity, action and target under fixed keys whose names and value types must
        /// match what the serialization constructor reads; a missing FQName is stored as empty
        /// text.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Identity.Id", _identity.ID);
            info.AddValue("Identity.Name", _identity.FullyQualifiedName != null ? _identity.FullyQualifiedName.FQN : String.Empty);
            info.AddValue("Identity.IdentityType", _identity.Type);

            info.AddValue("Action.Id", _action.ID);
            info.AddValue("Action.Name", _action.Name);
            info.AddValue("Action.EntityType", _action.EntityType);

            info.AddValue("Target.Id", _target.ID);
            info.AddValue("Target.Name", _target.Name);
            info.AddValue("Target.EntityType", _target.EntityType);

            info.AddValue("ClassTypeName", _classTypeName ?? String.Empty);
        }

        /// <summary>
        /// Returns the single GeneralAction whose bits overlap rights. No overlap leaves Unknown,
        /// and a second overlap resets to Unknown and ends the scan; e.g. rights overlapping both
        /// View and Modify give Unknown, so callers fall back to the rights text.
        /// </summary>
        private static GeneralAction MapRightsToAction(GeneralRights rights)
        {
            GeneralAction output = GeneralAction.Unknown;
            foreach (GeneralAction current in _generalActions)
            {
                if (((Int64)current & (Int64)rights) != 0)
                {
                    if (output == GeneralAction.Unknown)
                    {
                        output = current;
                    }
                    else
                    {
                        // Multiple actions detected; return unknown
                        output = GeneralAction.Unknown;
                        break;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Maps a general action to an action entity with a fixed Guid and English name per action;
        /// any other value, including Unknown, gives null.
        /// </summary>
        private static IAuthorizationEntity MapActionToAction(GeneralAction action)
        {
            switch (action)
            {
                case GeneralAction.View:
                    return new ConcreteAuthorizationEntity(new Guid("5F87F66A-3D19-42CB-BAAD-8DF15FE3E395"), "View", EntityType.Action);
                case GeneralAction.Create:
                    return new ConcreteAuthorizationEntity(new Guid("1E3C83D0-0336-45B9-9285-910F03A6E79C"), "Create", EntityType.Action);
                case GeneralAction.Modify:
                    return new ConcreteAuthorizationEntity(new Guid("0A97BF91-E7DC-49E1-A82B-FE020754CDF1"), "Modify", EntityType.Action);
                case GeneralAction.Delete:
                    return new ConcreteAuthorizationEntity(new Guid("F251A7FD-E34F-4EA7-8D9F-A3BF2999A43A"), "Delete", EntityType.Action);
                case GeneralAction.Execute:
                    return new ConcreteAuthorizationEntity(new Guid("13D7090A-37B7-4D7B-A373-D546360B4EA6"), "Execute", EntityType.Action);
                case GeneralAction.Security:
                    return new ConcreteAuthorizationEntity(new Guid("B1AEDFD7-6275-4193-9C5E-868968EB7EC2"), "Security", EntityType.Action);
                case GeneralAction.ChangeOwner:
                    return new ConcreteAuthorizationEntity(new Guid("0FA35752-2FD9-4605-9440-28CC2AEFAA55"), "Change Owner", EntityType.Action);
                case GeneralAction.Impersonate:
                    return new ConcreteAuthorizationEntity(new Guid("77040355-7B42-48F7-984E-6CD09316BAF8"), "Impersonate", EntityType.Action);
            }
            return null;
        }

        /// <summary>
        /// Null, empty or whitespace names and any name other than StyleProfile come back
        /// unchanged; StyleProfile in any letter case becomes the localized singular resource text,
        /// e.g. "styleprofile" gives that text while "Form" stays "Form".
        /// </summary>
        private string GetClassName(string className)
        {
            if(string.IsNullOrWhiteSpace(className))
                return className;

            if (!className.Equals("StyleProfile", StringComparison.InvariantCultureIgnoreCase))
                return className;

            return Properties.Resources.StyleProfileSingular;
        }
    }
}
