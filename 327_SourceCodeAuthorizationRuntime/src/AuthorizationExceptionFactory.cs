/*
 * Turns a list of text details from a data-layer failure into a typed authorization exception. The
 * first element is a code and later elements are its arguments. CreateException stores the inner
 * exception and the detail list in instance fields, then picks a private helper by code. Each
 * helper reads those fields, so a helper is only valid after CreateException has set them for the
 * current call. Null is returned when the detail is null or empty, when the code is not listed, or
 * when a helper cannot build an exception from the arguments it was given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.Data;

namespace SourceCode.Authorization.Runtime
{
    /// <summary>
    /// Keeps the per-call inputs in fields so that the private helpers need no parameters; every
    /// call to CreateException overwrites both fields.
    /// </summary>
    public class AuthorizationExceptionFactory : IDataExceptionFactory
    {
        private Exception _innerException;
        /// <summary>
        /// Index 0 is the code; from index 1 on, the meaning of each element depends on the code.
        /// </summary>
        private List<string> _paramList;

        public Exception CreateException(Exception innerException, IEnumerable<string> detail)
        {
            // A null detail returns null before either field is assigned.
            if (detail == null)
                return null;

            _innerException = innerException;
            // ToList reads the sequence once, so the count checks and indexed reads in the helpers
            // all see the same values.
            _paramList = detail.ToList();

            // Also guards the _paramList[0] read in the switch.
            if (_paramList.Count == 0)
                return null;

            // Codes must match exactly, including case; anything else falls through to the null
            // return at the end.
            switch (_paramList[0])
            {
                case "ActionIDAlreadyExists":
                    return HandleActionIdAlreadyExists();

                case "ActionNameAlreadyExists":
                    return HandleActionNameAlreadyExists();

                case "ActionNotFound":
                    return HandleActionOrClassOrObjectNotFound(EntityType.Action);
                    
                // All five identity-related codes share one handler, and each is reported as a
                // user identity.
                case "AuthorizedIdentityNotFound":
                    return HandleIdentityNotFound();
                    
                case "ClassIDAlreadyExists":
                    return HandleClassOrObjectAlreadyExists(EntityType.Class);
                    
                case "ClassNotFound":
                    return HandleActionOrClassOrObjectNotFound(EntityType.Class);
                    
                case "IdentityNotFound":
                    return HandleIdentityNotFound();
                    
                case "NotAuthorized":
                    return HandleNotAuthorized();
                    
                case "ObjectIDAlreadyExists":
                    return HandleClassOrObjectAlreadyExists(EntityType.Object);
                    
                case "ObjectNotFound":
                    return HandleActionOrClassOrObjectNotFound(EntityType.Object);
                    
                case "OwnerIdentityNotFound":
                    return HandleIdentityNotFound();
                    
                case "OwnerNotFound":
                    return HandleIdentityNotFound();
                    
                case "ParentClassNotFound":
                    return HandleClassOrObjectParentNotFound(EntityType.Class);

                case "ParentObjectNotFound":
                    return HandleClassOrObjectParentNotFound(EntityType.Object);
                    
                case "SessionUserIdentityNotFound":
                    return HandleIdentityNotFound();
                                            
                // The NotSpecified codes ignore any arguments; the two-argument
                // ArgumentNullException constructor takes a message and an inner exception, so the
                // localized text becomes Message, not ParamName.
                case "ActionNameAndClassIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ActionNameAndClassIDNotSpecified), _innerException);
                    
                case "ActionNameNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ActionNameNotSpecified), _innerException);
                    
                case "ClassNameAndIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ClassNameAndIDNotSpecified), _innerException);
                    
                case "IdentityIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_IdentityIDNotSpecified), _innerException);
                    
                case "IdentityNameAndIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_IdentityNameAndIDNotSpecified), _innerException);
                    
                case "ObjectIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ObjectIDNotSpecified), _innerException);
                    
                case "ObjectNameAndClassIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ObjectNameAndClassIDNotSpecified), _innerException);
                    
                case "ObjectNameAndIDNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_ObjectNameAndIDNotSpecified), _innerException);
                    
                case "RightsNotSpecified":
                    return new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Runtime.Resources.DBError_RightsNotSpecified), _innerException);
            }

            return null;
        }

        private Exception HandleActionIdAlreadyExists()
        {
            // Expects [code, actionId, classId]; with fewer elements only the entity type is
            // reported.
            if (_paramList.Count < 3)
                return new DuplicateEntityException(EntityType.Action, _innerException);

            Guid actionId, classId;
            // Both GUIDs must parse, otherwise the result is null; for example
            // ["ActionIDAlreadyExists", a GUID, "x"] yields null.
            return Guid.TryParse(_paramList[1], out actionId) && Guid.TryParse(_paramList[2], out classId) ? new DuplicateActionException(actionId, classId, _innerException) : null;
        }

        /// <summary>
        /// Expects [code, class, action]: the class comes before the action, and each may be a GUID
        /// or a text identifier.
        /// </summary>
        private Exception HandleActionNameAlreadyExists()
        {
            if (_paramList.Count < 3)
                return new DuplicateEntityException(EntityType.Action, _innerException);

            var classId = Guid.Empty;
            string classIdentifier = _paramList[1];
            var actionId = Guid.Empty;
            string actionIdentifier = _paramList[2];
            var classIsGuid = Guid.TryParse(classIdentifier, out classId);
            var actionIsGuid = Guid.TryParse(actionIdentifier, out actionId);
            // Each value is passed either as a parsed GUID with null text, or as Guid.Empty with
            // its raw text; for example ["ActionNameAlreadyExists", a GUID, "Read"] gives a class
            // ID and the action text "Read".
            return new DuplicateActionException(actionId, actionIsGuid? null : actionIdentifier, classId, classIsGuid ? null : classIdentifier);
        }

        private Exception HandleClassOrObjectAlreadyExists(EntityType entityType)
        {
            if (_paramList.Count < 2)
                return new DuplicateEntityException(entityType, _innerException);

            Guid entityId;
            // A GUID in element 1 selects the ID overload; any other text is passed as a name.
            return Guid.TryParse(_paramList[1], out entityId) ? new DuplicateEntityException(entityId, entityType, _innerException) : new DuplicateEntityException(_paramList[1], entityType, _innerException);
        }

        private Exception HandleActionOrClassOrObjectNotFound(EntityType entityType)
        {
            // With no arguments, only the entity type is reported and the inner exception is
            // dropped.
            if (_paramList.Count < 2)
                return new SourceCode.Authorization.Interfaces.EntityNotFoundException(entityType);

            Guid actionId;
            // actionId holds the parsed GUID for every entity type, not only actions. Text that is
            // not a GUID is passed as the identifier, and any third element is ignored in that
            // case.
            if (!Guid.TryParse(_paramList[1], out actionId))
                return new SourceCode.Authorization.Interfaces.EntityNotFoundException(_paramList[1], entityType);
			else if (_paramList.Count >= 3)
				return new SourceCode.Authorization.Interfaces.EntityNotFoundException(actionId, identifier: _paramList[2], entityType: entityType, innerException: _innerException);
			// Reached only when element 1 is a GUID and there is no third element;
			// ["ObjectNotFound", a GUID, "Report"] would instead carry both the ID and "Report".
			return new SourceCode.Authorization.Interfaces.EntityNotFoundException(actionId, entityType, _innerException);
        }

        private Exception HandleClassOrObjectParentNotFound(EntityType entityType)
        {
            if (_paramList.Count < 2)
                return new SourceCode.Authorization.Interfaces.EntityParentNotFoundException(entityType, _innerException);

            Guid entityId;
            // Builds the parent exception the same way as the duplicate check: a GUID goes to the
            // ID overload, any other text to the name overload.
            return Guid.TryParse(_paramList[1], out entityId) ? new SourceCode.Authorization.Interfaces.EntityParentNotFoundException(entityId, entityType, _innerException) : new SourceCode.Authorization.Interfaces.EntityParentNotFoundException(_paramList[1], entityType, _innerException);
        }

        private Exception HandleNotAuthorized()
        {
            // Needs at least [code, identityName, identity ID or label, actionName]; anything
            // shorter gives null.
            if (_paramList.Count < 4)
                return null;

            long identityId;
            // A numeric element 2 becomes the identity ID, and a fifth element is then ignored.
            // Otherwise element 2 is a label, and element 4, when present, becomes the action
            // label. For example, ["NotAuthorized", "svc", "12", "Write"] gives ID 12.
            return long.TryParse(_paramList[2], out identityId) ? new UnauthorizedActionException(identityName: _paramList[1], identityId: identityId, actionName: _paramList[3], innerException: _innerException) : _paramList.Count >= 5 ? new UnauthorizedActionException(identityName: _paramList[1], identityLabel: _paramList[2], actionName: _paramList[3], actionLabel: _paramList[4], innerException: _innerException) : new UnauthorizedActionException(identityName: _paramList[1], identityLabel: _paramList[2], actionName: _paramList[3], innerException: _innerException);
        }

        private Exception HandleIdentityNotFound()
        {
            // With no identifier argument, no exception is produced.
            if (_paramList.Count < 2)
                return null;

            int managerId;
            // The value is parsed as a 32-bit int, so "42" becomes ID 42, while "5000000000"
            // overflows, fails to parse and is passed as a name.
            return int.TryParse(_paramList[1], out managerId) ? new SourceCode.Authorization.Interfaces.IdentityNotFoundException(managerId, SourceCode.Hosting.Server.Interfaces.IdentityType.User, _innerException) : new SourceCode.Authorization.Interfaces.IdentityNotFoundException(_paramList[1], SourceCode.Hosting.Server.Interfaces.IdentityType.User, _innerException);
        }
    }
}
