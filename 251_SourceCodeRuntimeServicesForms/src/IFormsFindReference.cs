/*
 * Declares the contract for resolving forms references. One family of methods takes an artifact
 * identifier plus GetItemOptions and FindOptionFlags and returns a TypeRef, PropertyRef or
 * MethodRef. The identifier is a Guid, a name string, or a long id for images. A second family,
 * named ByValue, ByName or Value, takes an existing ModelItemSet<RefBase> and an original value.
 * Other members return a Form or View for a Guid, return a view's primary source Guid, and work
 * out the Guid and FormsArtifactType behind an item. The interface extends IDisposable, so the
 * code that creates an implementation must dispose it.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.Logging;
using FormsManagement = SourceCode.Forms.Management;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using PropertyRef = SourceCode.ComponentModel.PropertyRef;
using DataType = SourceCode.ComponentModel.DataType;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Runtime.Services.Forms
{
    public interface IFormsFindReference : IDisposable
    {
        Form FindForm(Guid formID);
        View FindView(Guid viewID);
        /// <summary>
        /// Generic over the container type, which must derive from PersistableObject. It takes the
        /// object to check and the Guid of the item to exclude, and answers with a bool.
        /// </summary>
        bool ExcludeFromFind<TContainer>(PersistableObject obj, Guid itemToExcludeGuid) where TContainer : PersistableObject;
        Guid FindViewPrimarySource(Guid viewGuid);
        /// <summary>
        /// Images are the only artifact here keyed by a long id. The others use a Guid or a string
        /// such as a process name, control type, font family or theme.
        /// </summary>
        TypeRef FindReferenceImage(long imageId, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceStyleProfile(Guid styleProfileId, GetItemOptions options, FindOptionFlags findoptions);
        TypeRef FindReferenceControlType(string type, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceValidationPattern(Guid validationpatternGuid, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceView(Guid viewGuid, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceForm(Guid formGuid, GetItemOptions options, FindOptionFlags findoptions);
        TypeRef FindReferenceWebWorkflow(string processName, GetItemOptions options, FindOptionFlags findoptions);
        TypeRef FindReferenceProcess(string processName, GetItemOptions options, FindOptionFlags findoptions);
        TypeRef FindReferenceProcessActivity(string activityFullName, GetItemOptions options, FindOptionFlags findoptions);
        /// <summary>
        /// Only this lookup gives findoptions a default, FindOptionFlags.None, so callers may leave
        /// it out.
        /// </summary>
        PropertyRef FindReferenceSmartObject(Guid smoGuid, GetItemOptions options, FindOptionFlags findoptions = FindOptionFlags.None);
        /// <summary>
        /// The property, method return-property and method input-property lookups share a shape:
        /// the SmartObject TypeRef, member names and the property's return TypeRef. The display
        /// name defaults to null here and on the return-property lookup, but input-property callers
        /// must pass it.
        /// </summary>
        PropertyRef FindReferenceSmartObjectProperty(TypeRef smoTypeRef, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName = null);
        PropertyRef FindReferenceSmartObjectMethodReturnProperty(TypeRef smoTypeRef, string methodName, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName = null);
        PropertyRef FindReferenceSmartObjectMethodInputProperty(TypeRef smoTypeRef, string methodName, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName);
        PropertyRef FindReferenceFontFamily(string fontFamily, GetItemOptions options, FindOptionFlags findoptions);
        MethodRef FindReferenceSmartObjectMethod(TypeRef smoTypeRef, string methodName, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceEnvironmentField(Guid fieldId, GetItemOptions options, FindOptionFlags findoptions);
        TypeRef FindReferenceTheme(string theme, GetItemOptions options, FindOptionFlags findoptions);
        /// <summary>
        /// Both SharePoint 2013 lookups take the site URL and list id as strings and a DataType
        /// return type. The field variant also takes a fieldAtom string.
        /// </summary>
        PropertyRef FindReferenceSharepoint2013ListSettingProperty(string propertyName, string propertyValue, TypeRef targetTypeRef, DataType returnType, string siteUrl, string listId, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceSharepoint2013FieldProperty(string propertyName, string propertyValue, TypeRef targetTypeRef, DataType returnType, string siteUrl, string listId, string fieldAtom, GetItemOptions options, FindOptionFlags findoptions);
        /// <summary>
        /// Source, field, view control and view parameter lookups are scoped by the owning view's
        /// Guid. Form control and form parameter lookups are scoped by the form's Guid instead.
        /// </summary>
        PropertyRef FindReferenceSource(Guid viewGuid, Guid sourceGuid, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceField(Guid viewGuid, Guid fieldGuid, GetItemOptions options, FindOptionFlags findoptions);
        /// <summary>
        /// Source name and display name are optional and default to null; the form control lookup
        /// takes the same optional pair.
        /// </summary>
        PropertyRef FindReferenceViewControl(Guid viewGuid, Guid controlGuid, GetItemOptions options, FindOptionFlags findoptions, string sourceName = null, string sourceDisplayName = null);
        PropertyRef FindReferenceFormControl(Guid formGuid, Guid controlGuid, GetItemOptions options, FindOptionFlags findoptions, string sourceName = null, string sourceDisplayName = null);
        /// <summary>
        /// The two overloads differ only in the type of the second argument: a Guid selects lookup
        /// by id and a string selects lookup by name. Form parameters follow the same pattern.
        /// </summary>
        PropertyRef FindReferenceViewParameter(Guid viewGuid, Guid parameterGuid, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceViewParameter(Guid viewGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceFormParameter(Guid formGuid, Guid parameterGuid, GetItemOptions options, FindOptionFlags findoptions);
        PropertyRef FindReferenceFormParameter(Guid formGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions);

        /// <summary>
        /// Parameter order differs between the overloads. This one takes subFormGuid before
        /// instanceGuid, while the four-Guid overload takes instanceGuid first. Every argument is a
        /// Guid, so the compiler cannot catch a swapped pair.
        /// </summary>
        Tuple<Guid, FormsArtifactType> FindSourceArtifactTypeAndGuid(PersistableObject item, Guid subFormGuid, Guid instanceGuid);
        /// <summary>
        /// Adds subFormInstanceGuid. The returned tuple has the same Guid and FormsArtifactType
        /// shape that IFormsSessionCache.SubItemLookup holds.
        /// </summary>
        Tuple<Guid, FormsArtifactType> FindSourceArtifactTypeAndGuid(PersistableObject item, Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid);

        /// <summary>
        /// General ByValue entry point. Besides the reference set and original Guid, it takes the
        /// instance, a FormsItemType, the instance, sub-form and sub-form instance Guids, and a
        /// useSfiid flag.
        /// </summary>
        PropertyRef FindReferenceItemByValue(ModelItemSet<RefBase> references, PersistableObject instance, FormsItemType itemType, Guid originalValue, Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid, bool useSfiid);
        PropertyRef FindReferenceFormControlByValue(ModelItemSet<RefBase> references, Guid originalValue);
        PropertyRef FindReferenceFormParameterByValue(ModelItemSet<RefBase> references, Guid originalValue);
        PropertyRef FindReferenceViewControlByValue(ModelItemSet<RefBase> references, Guid originalValue);
        PropertyRef FindReferenceViewParameterByValue(ModelItemSet<RefBase> references, Guid originalValue);
        /// <summary>
        /// Name-based lookups over a reference set exist only for view parameters and form
        /// parameters; every other ByValue lookup matches a Guid or a string value.
        /// </summary>
        PropertyRef FindReferenceViewParameterByName(ModelItemSet<RefBase> references, string parameterName);
        PropertyRef FindReferenceFormByValue(ModelItemSet<RefBase> references, Guid originalValue);
        PropertyRef FindReferenceFormParameterByName(ModelItemSet<RefBase> references, string parameterName);
        PropertyRef FindReferenceViewByValue(ModelItemSet<RefBase> references, Guid originalValue);
        PropertyRef FindReferenceSmartObjectByValue(ModelItemSet<RefBase> references, Guid originalValue);
        /// <summary>
        /// These return a plain string rather than a reference object, as do the process activity
        /// and both SharePoint 2013 value lookups.
        /// </summary>
        string FindReferenceSmartObjectNameValue(ModelItemSet<RefBase> references, Guid smoGuid);
        string FindReferenceSmartObjectDisplayNameValue(ModelItemSet<RefBase> references, Guid smoGuid);
        /// <summary>
        /// Takes the SmartObject Guid and the property's return TypeRef along with the original
        /// property name. The method return-property variant below also needs the method name.
        /// </summary>
        PropertyRef FindReferenceSmartObjectPropertyByValue(ModelItemSet<RefBase> references, string originalValue, TypeRef propertyReturnType, Guid smoGuid);
        PropertyRef FindReferenceSmartObjectMethodReturnPropertyByValue(ModelItemSet<RefBase> references, Guid smoGuid, string methodName, string originalPropertyName, TypeRef propertyReturnType);
        PropertyRef FindReferenceValidationPatternByValue(ModelItemSet<RefBase> references, Guid originalValue);
        TypeRef FindReferenceControlTypeByValue(ModelItemSet<RefBase> references, string originalValue);
        /// <summary>
        /// Takes only the reference set, with no original value to match, and returns an Image
        /// rather than a reference.
        /// </summary>
        Image FindReferenceImageValue(ModelItemSet<RefBase> references);
        PropertyRef FindReferenceFontFamilyByValue(ModelItemSet<RefBase> references, string originalValue);
        TypeRef FindReferenceProcessByValue(ModelItemSet<RefBase> references, string originalValue);
        string FindReferenceProcessActivityValue(ModelItemSet<RefBase> references, string originalValue);
        TypeRef FindReferenceWebWorkflowByValue(ModelItemSet<RefBase> references, string originalValue);
        PropertyRef FindReferenceEnvironmentFieldByValue(ModelItemSet<RefBase> references, Guid originalValue);
        TypeRef FindReferenceThemeByValue(ModelItemSet<RefBase> references, string originalValue);
        PropertyRef FindReferenceStyleProfileByValue(ModelItemSet<RefBase> references, Guid originalValue);
        string FindReferenceSharepoint2013ListSettingValue(ModelItemSet<RefBase> references, string itemName, string itemValue, DataType returnType);
        string FindReferenceSharepoint2013FieldValue(ModelItemSet<RefBase> references, string itemName, string itemValue, DataType returnType);
    }
}
