/*
 * Serves SmartForms style profiles to the runtime service layer: wildcard lookup, complex-type
 * descriptions, JSON definitions, deployment and validation. GetItemDefinition returns a profile
 * as JSON, and Deploy parses JSON from the item definition back into a StyleProfile, which the
 * imported factory applies to the model item before the session data deploys it. FindProperties
 * answers a Guid property query directly when the Guid names a known profile and otherwise defers
 * to the base service. Validation warns or fails according to the profile's check-out state, then
 * reports and clears any error messages the factory has gathered for the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Text.RegularExpressions;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Serialization;

namespace SourceCode.Runtime.Services.Forms.Services
{
    [RuntimeServiceExport]
    [HandlesType("Style Profile", "urn:SourceCode/SmartForms", HandlesTypeFlags.Add|HandlesTypeFlags.Delete|HandlesTypeFlags.Deploy|HandlesTypeFlags.Update)]
    [HandlesType("urn:SourceCode/SmartForms/StyleProfile")]
    public class StyleProfileService : BaseService
    {
        #region Fields

        /// <summary>
        /// Result of the check-out test used by OnValidate; neither CheckCheckOutStatus overload
        /// returns Unknown.
        /// </summary>
        private enum CheckOutStatus
        {
            Unknown,
            
            CheckedIn,
            
            CheckedOutByCurrentUser,
            
            CheckedOutByOtherUser,

            NewDesignNotCheckedin
        }

        /// <summary>
        /// Filled by MEF composition; it converts between StyleProfile objects and model items and
        /// reports and removes the per-item error messages used during validation.
        /// </summary>
        [Import(typeof(IStyleProfileFactory))] 
        private IStyleProfileFactory _factory;

        #endregion

        #region Constructors

        public StyleProfileService()
        {
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// The whole definition stream is read as text, parsed into a StyleProfile, applied to the
        /// model item by the factory, and then deployed through the session data.
        /// </summary>
        public override void Deploy(IDeploymentContext context)
        {
            try
            {
                string json;
                var item = (ComplexType)context.Item;
                using (var stream = item.Definition.OpenRead())
                {
                    json = stream.ConvertToString();
                }

                // The profile is disposed after deployment, so the factory and the session data
                // must finish with it inside this block.
                using(var styleProfile = new StyleProfile(json, true))
                {
                    _factory.ApplyChanges(item, styleProfile);
                    _formsSessionData.DeployStyleProfile(styleProfile, true, true);
                }

                // Reached only when parsing and both deploy steps succeed; any exception,
                // including one from a null item or definition, becomes a Failed result and is
                // logged under code 30003.
                context.Result = new DeploymentResult(DeploymentResultStatus.Succeeded);
            }
            catch (Exception ex)
            {
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
                _logger.LogExceptionInfo(30003, ex);
            }
        }

        public override Stream GetItemDefinition(MemberRefBase memberRef)
        {
            if(memberRef == null)
                throw new ArgumentNullException("memberRef");

            // The 'as' cast gives null for a reference that is not a TypeRef, and that case is
            // reported as InvalidCastException.
            var typeRef = memberRef as TypeRef;
            if(typeRef == null)
                throw new InvalidCastException("memberRef");
            
            var styleProfile = _formsSessionData.GetStyleProfile(typeRef.Name);

            if (styleProfile != null)
            {
                // A found profile is returned as its JSON text, the same form Deploy parses;
                // otherwise the base service answers.
                return styleProfile.ToJson().ConvertToStream();
            }
            
            return base.GetItemDefinition(memberRef);
        }

        /// <summary>
        /// Deferred iterator: the argument check and the matching run only when the caller starts
        /// enumerating. A request passes only if its root namespace pattern matches the
        /// StyleProfile namespace and its base type patterns match 'urn:SourceCode/SmartForms' and
        /// 'Style Profile'; a missing base type counts as '*'.
        /// </summary>
        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            var itemRef = (TypeRef)options.Item;
            if (itemRef == null)
                throw new ArgumentNullException("itemRef");

            using(Wildcard.OpenContext())
            {
                var itemNamespace = FormalNamespace.Parse(itemRef.Namespace);
                
                var baseType = itemRef.BaseType ?? new TypeRef("*", "*");
                if (Wildcard.Create(itemNamespace.RootNamespace).IsMatch("urn:SourceCode/SmartForms/StyleProfile") && Wildcard.Create(baseType.Namespace).IsMatch("urn:SourceCode/SmartForms") && Wildcard.Create(baseType.Name).IsMatch("Style Profile"))
                {
                    var styleProfiles = _formsSessionData.GetStyleProfiles();
                    if (styleProfiles != null)
                    {
                        // The requested name is itself the pattern, so a name of '*' lists every
                        // stored profile.
                        var wc = Wildcard.Create(itemRef.Name);

                        var result = from t in styleProfiles where wc.IsMatch(t.Name) select t;
                        if (result != null)
                            foreach (var item in result)
                                yield return item.GetTypeRef();
                    }
                }
            }
        }

        /// <summary>
        /// A query is answered here only for a Guid property whose reference value is a non-empty
        /// Guid of an existing profile; it gets one read-only, required property, and every other
        /// query falls through to the base service.
        /// </summary>
        internal override IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            var propertyRef = options.Item as PropertyRef;
            if(propertyRef == null)
                throw new ArgumentNullException("propertyRef");

            // The name test is case-sensitive, so only exactly 'Guid' takes the lookup path.
            if (propertyRef.Name.Equals("Guid"))
            {
                // Check if guid is being used.
                var valueRef = propertyRef.GetValueRefFromReference();
                // A value that is not a Guid, or is Guid.Empty, skips the lookup and goes to the
                // base service.
                if (valueRef.Value is Guid && (Guid)valueRef.Value != Guid.Empty)
                {
                    var styleProfile = _formsSessionData.GetStyleProfileInfo((Guid)valueRef.Value);
                    if (styleProfile != null)
                    {
                        // Built on the found profile's own type reference and child namespace,
                        // typed VarChar and valued with the profile's Guid.
                        var pr = new PropertyRef(styleProfile.GetTypeRef(), "Guid", styleProfile.GetTypeRef().CreateChildNamespace(), new TypeRef(DataType.VarChar), new ValueRef(styleProfile.Guid))
                        {
                            ModifierAttributes = AssignableModifiers.ReadOnly,
                            Required = true
                        };
                        yield return pr;
                        // Ends the iterator so the base properties are not also returned for this
                        // query.
                        yield break;
                    }
                }
            }
                        
            // The base service deals with the standard properties for a lookupproperty.
            foreach (var item in base.FindProperties(options))
                yield return item;
        }

        /// <summary>
        /// The base result is built first; the factory then adds to it by ref only when the type
        /// name matches a stored profile, otherwise the base result comes back unchanged.
        /// </summary>
        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
        {
            var typeRef = options.Item as TypeRef;
            if (typeRef == null)
                throw new ObjectNullException("typeRef");

            var result = base.GetComplexType(options, includeReferenceInfo);

            var styleProfile = _formsSessionData.GetStyleProfile(typeRef.Name);

            if (styleProfile != null)
            {
                _factory.Generate(styleProfile, options, ref result);
            }

            return result;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Adds check-out results for a named item, then factory error messages for any non-null
        /// item. A check-out by the current or another user gives a warning naming the owner, a
        /// design never checked in gives a failure, and a checked-in item adds nothing.
        /// </summary>
        internal override void OnValidate(IValidationContext context)
        {
            if(context == null)
                throw new ArgumentNullException("context");

            var name = context.Item != null ? context.Item.Name : string.Empty;

            if (!string.IsNullOrEmpty(name))
            {
                string checkedoutBy;
                var checkoutStatus = CheckCheckOutStatus(name, out checkedoutBy);

                switch (checkoutStatus)
                {
                    case CheckOutStatus.CheckedOutByCurrentUser:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut,string.Format(Runtime.Services.Forms.Properties.Resources.ValidationItemCheckedOutLatestCheckoutUsed, checkedoutBy), ValidationResultType.Warning));
                        break;
                    case CheckOutStatus.CheckedOutByOtherUser:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut, string.Format(Runtime.Services.Forms.Properties.Resources.ValidationItemCheckedOutLatestCheckinUsed, checkedoutBy), ValidationResultType.Warning));
                        break;
                    case CheckOutStatus.NewDesignNotCheckedin:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut, Runtime.Services.Forms.Properties.Resources.ValidationItemNewDesignNoCheckin,ValidationResultType.Failure));
                        break;
                }
            }

            if (context.Item != null)
            {
                var item = (ComplexType)context.Item;
                var messages = _factory.GetErrorMessages(item);
                if (messages != null && messages.Count > 0)
                {
                    foreach (var message in messages)
                    {
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ReferenceInformation, message, ValidationResultType.Failure));
                    }
                    // Messages are cleared once reported, so validating the same item again
                    // repeats none of them unless the factory records new ones.
                    _factory.RemoveErrorMessages(item);
                }
            }
        }

        /// <summary>
        /// A stored profile info decides the status from its check-out fields; with no info, a
        /// profile that still exists counts as a new design never checked in, and a name unknown to
        /// both counts as checked in.
        /// </summary>
        private CheckOutStatus CheckCheckOutStatus(string name, out string checkedOutBy)
        {
            checkedOutBy = string.Empty;
            var styleProfileInfo = _formsSessionData.GetStyleProfileInfo(name);

            if (styleProfileInfo != null)
            {
                return CheckCheckOutStatus(styleProfileInfo, out checkedOutBy);
            }

            // Check for new style profile.
            if (_formsSessionData.CheckStyleProfileExists(name))
            {
                return CheckOutStatus.NewDesignNotCheckedin;
            }

            // not checked out.
            return CheckOutStatus.CheckedIn;
        }

        /// <summary>
        /// A check-out whose owner equals the current session owner's FQN, ignoring case, means the
        /// current user, so owners differing only in letter case count as the same user; any other
        /// owner means another user.
        /// </summary>
        private CheckOutStatus CheckCheckOutStatus(IVersioningObject instance, out string checkedOutBy)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            checkedOutBy = string.Empty;

            if (instance.IsCheckedOut)
            {
                // The owner is passed back for both check-out cases so that the validation
                // messages can name them.
                checkedOutBy = instance.CheckedOutBy;
                
                if (instance.CheckedOutBy.Equals(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, StringComparison.OrdinalIgnoreCase))
                {
                    return CheckOutStatus.CheckedOutByCurrentUser;
                }

                return CheckOutStatus.CheckedOutByOtherUser;

            }

            return CheckOutStatus.CheckedIn;
            
        }
        #endregion
    }
}
