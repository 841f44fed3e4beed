using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.Logging;
using SourceCode.Text.RegularExpressions;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using View = SourceCode.Forms.Authoring.View;
using DataType = SourceCode.ComponentModel.DataType;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// MEF Services base Class implementing IFormsFindReference
    /// </summary>
    [Export(typeof(IFormsFindReference))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FormsFindReference : IFormsFindReference, IDisposable
    {
        #region Private & Internal Fields

        /// <summary>
        /// The logger.
        /// </summary>
        [Import(typeof(ILogger))]
        internal ILogger _logger;

        /// <summary>
        /// The query context
        /// </summary>
        [Import(typeof(IQueryContext))]
        IQueryContext _queryContext;

        /// <summary>
        /// The forms session data
        /// </summary>
        [Import(typeof(IFormsSessionData))]
        internal IFormsSessionData _formsSessionData;

        /// <summary>
        /// The unknown cache
        /// </summary>
        private UnknownCache _unknownCache = new UnknownCache();

        /// <summary>
        /// The forms session cache
        /// </summary>
        [Import(typeof(IFormsSessionCache))]
        internal IFormsSessionCache _formsSessionCache;

        /// <summary>
        /// Whether this instance has been disposed
        /// </summary>
        private bool disposed;

        #endregion

        #region Public Methods

        /// <summary>
        /// Every not-found branch below funnels into this method. Each finder that sees
        /// FindOptionFlags.RaiseException formats a "[namespace]identifier" string and passes it
        /// here. The miss is written as an info message, not thrown, so callers that need a failure
        /// must test the returned null themselves.
        /// </summary>
        public void LogReferenceNotFound(string reference)
        {
            // This disposed guard recurs at the top of most members. Dispose sets the imported
            // services to null, so without the guard a later call would fail on a null field
            // instead of reporting ObjectDisposedException with this type's name.
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            _logger.LogMessageInfo(30051,
                reference,
                "urn:SourceCode/SmartForms");
        }

        /// <summary>
        /// Reads the form directly from session data rather than through the query context.
        /// Guid.Empty is treated as "no form" and returns null without calling session data at all.
        /// </summary>
        public Form FindForm(Guid formID)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return formID != Guid.Empty ? _formsSessionData.GetForm(formID, -1) : null;
        }

        /// <summary>
        /// Same as FindForm but for views: Guid.Empty returns null, and any other id is passed
        /// unchanged to the session data lookup.
        /// </summary>
        public View FindView(Guid viewID)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return viewID != Guid.Empty ? _formsSessionData.GetView(viewID, -1) : null;
        }

        /// <summary>
        /// Answers whether itemToExcludeGuid lives inside the same TContainer as obj. The method
        /// walks up from obj to its nearest container of that type, then searches that container's
        /// descendants; the true argument makes FindChild recurse. For example, a control Guid
        /// inside the form that owns obj gives true, and a Guid elsewhere or an obj without such a
        /// container gives false.
        /// </summary>
        public bool ExcludeFromFind<TContainer>(PersistableObject obj,
            Guid itemToExcludeGuid) where TContainer : PersistableObject
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // If obj has no ancestor of type TContainer, o is null and the method returns false
            // rather than throwing.
            var o = obj.FindContainerOfType<TContainer>();
            if (o != null && o.FindChild(itemToExcludeGuid, true) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the view's primary source id from the view info in session data. Guid.Empty as
        /// input, a missing info, a missing Source or an empty SourceID all yield Guid.Empty, which
        /// callers can test as "no source".
        /// </summary>
        public Guid FindViewPrimarySource(Guid viewGuid)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (viewGuid != Guid.Empty)
            {
                SourceCode.Forms.Management.ViewInfo info = _formsSessionData.GetViewInfo(viewGuid);
                if (info != null && info.Source != null && !string.IsNullOrEmpty(info.Source.SourceID))
                {
                    // Guid.Parse throws FormatException for text that is not a GUID, so a
                    // non-empty SourceID must hold a GUID string.
                    return Guid.Parse(info.Source.SourceID);
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Image lookup differs from the other finders: it asks session data for the numeric image
        /// id instead of querying, then turns the Image into a TypeRef. The not-found handling
        /// follows the shared pattern, and both flags may be set together, so a miss is logged and
        /// still answered with a placeholder.
        /// </summary>
        public TypeRef FindReferenceImage(long imageId, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Every finder gates on options containing GetOptionFlags.AllOptions. Without that
            // flag the method returns null straight away; it neither queries nor logs, and it
            // builds no placeholder.
            if (options.Contains(GetOptionFlags.AllOptions))
            {
                TypeRef targetTyperef = null;
                if (_formsSessionData != null)
                {
                    // A null session data field or an unknown id both leave targetTypeRef null, so
                    // either case falls into the not-found branch below.
                    Image image = _formsSessionData.GetImage(imageId);
                    if (image != null)
                    {
                        targetTyperef = image.GetTypeRef();
                    }
                }

                if (targetTyperef == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        // The logged identifier is the image namespace in brackets followed by the
                        // numeric id, e.g. "[urn:SourceCode/SmartForms/Image]42" for image 42.
                        string targetname = string.Format("[{0}]{1}", "urn:SourceCode/SmartForms/Image", imageId);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The temporary Image exists only to produce a TypeRef carrying the name
                        // that _unknownCache gives for imageId. The using block disposes the Image
                        // as soon as GetTypeRef has returned, so only the TypeRef leaves this
                        // scope.
                        using (Image image = new Image() { Name = _unknownCache.UnknownImageName[imageId] })
                        {
                            targetTyperef = image.GetTypeRef();
                        }
                    }
                }
                return targetTyperef;
            }
            return null;
        }

        /// <summary>
        /// Looks up a style profile by its Guid property. The query template is a PropertyRef on a
        /// TypeRef named "*" in the StyleProfile namespace, using the style profile base type. It
        /// names property "Guid" of type UniqueIdentifier and holds styleProfileGuid as its value,
        /// so any profile whose Guid equals the argument matches. Only the first result is kept.
        /// </summary>
        public PropertyRef FindReferenceStyleProfile(Guid styleProfileGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var stylePro = FormalNamespace.Parse("urn:SourceCode/SmartForms/StyleProfile");
                    // The property's own namespace is the StyleProfile namespace plus a "*" atom,
                    // so the Guid property of any profile TypeRef is matched, not just one named
                    // profile.
                    var findItems =
                        _queryContext.FindItems(
                            QueryItemOptions.Create(
                                new PropertyRef(
                                    new TypeRef("*", stylePro.ToString(), Constants.BaseTypes.StyleProfileBaseType),
                                    "Guid",
                                    new FormalNamespace(stylePro, "*").ToString(),
                                    new TypeRef(DataType.UniqueIdentifier),
                                    new ValueRef(styleProfileGuid)),
                                1));
                    // A null findItems, or an empty result, leaves result null and leads into the
                    // not-found branch.
                    result = (PropertyRef)findItems?.Result.FirstOrDefault();
                }

                // On a miss with RaiseException, the text
                // "[urn:SourceCode/SmartForms/StyleProfile]<guid>" is logged.
                // ConstructDummyIfNotFound builds the same shape as the query template, with the
                // wildcard name replaced by the placeholder name from _unknownCache. The
                // placeholder therefore still carries the Guid that was asked for.
                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                            "urn:SourceCode/SmartForms/StyleProfile",
                            styleProfileGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var stylePro = FormalNamespace.Parse("urn:SourceCode/SmartForms/StyleProfile");
                        string targetname = _unknownCache.UnknownStyleProfileName[styleProfileGuid];
                        result = new PropertyRef(
                            new TypeRef(targetname, stylePro.ToString(), Constants.BaseTypes.StyleProfileBaseType),
                            "Guid",
                            new FormalNamespace(stylePro, targetname).ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(styleProfileGuid));
                    }
                }
                return result;
            }
            return null;
        }


        /// <summary>
        /// Control types are found by name rather than by Guid: the template is a bare TypeRef with
        /// the given name under the Control namespace and the control base type. A null or empty
        /// type returns null without querying or logging.
        /// </summary>
        public TypeRef FindReferenceControlType(string type, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (!string.IsNullOrEmpty(type) && options.Contains(GetOptionFlags.AllOptions))
            {
                TypeRef result = null;
                if (_queryContext != null)
                {
                    result = (TypeRef)_queryContext.FindItems(
                        QueryItemOptions.Create(
                        new TypeRef(type, "urn:SourceCode/SmartForms/Control", Constants.BaseTypes.ControlBaseType),
                        1)).Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/SmartForms/Control",
                        type);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The placeholder is simply the query template, so it keeps the requested
                        // type name instead of taking a name from _unknownCache.
                        result = new TypeRef(type, "urn:SourceCode/SmartForms/Control", Constants.BaseTypes.ControlBaseType);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Same Guid-property lookup as FindReferenceStyleProfile, but under the ValidationPattern
        /// namespace and base type. Here Guid.Empty returns null before any query runs.
        /// </summary>
        public PropertyRef FindReferenceValidationPattern(Guid validationpatternGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Both conditions must hold: a non-empty Guid and AllOptions. If either fails, the
            // method returns null without logging, even when RaiseException is set.
            if (validationpatternGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var stylePro = FormalNamespace.Parse("urn:SourceCode/SmartForms/ValidationPattern");
                    var item = _queryContext.FindItems(
                            QueryItemOptions.Create(
                            new PropertyRef(
                            new TypeRef("*", stylePro.ToString(), Constants.BaseTypes.ValidationPatternBaseType),
                            "Guid",
                            new FormalNamespace(stylePro, "*").ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(validationpatternGuid)),
                            1));

                    result = (PropertyRef)item.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/SmartForms/ValidationPattern",
                            validationpatternGuid.ToString());
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var stylePro = FormalNamespace.Parse("urn:SourceCode/SmartForms/ValidationPattern");
                        string targetname = _unknownCache.UnknownValidationPatternName[validationpatternGuid];
                        result = new PropertyRef(
                            new TypeRef(targetname, stylePro.ToString(), Constants.BaseTypes.ValidationPatternBaseType),
                            "Guid",
                            new FormalNamespace(stylePro, targetname).ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(validationpatternGuid));
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Resolves a view by the Guid property of any view TypeRef. FindReferenceSource,
        /// FindReferenceField, FindReferenceViewControl and the view parameter lookup call this
        /// first with RaiseException only. A missing view is therefore logged there and no
        /// placeholder view is built, and the returned ref's parent TypeRef becomes the scope of
        /// their own search.
        /// </summary>
        public PropertyRef FindReferenceView(Guid viewGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Guid.Empty or missing AllOptions returns null, which makes the dependent view-scoped
            // lookups skip their query and go straight to their own not-found handling.
            if (viewGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var findViews = FormalNamespace.Parse("urn:SourceCode/SmartForms/View");
                    var item = _queryContext.FindItems(
                            QueryItemOptions.Create(
                            new PropertyRef(
                            new TypeRef("*", findViews.ToString(), Constants.BaseTypes.ViewBaseType),
                            "Guid",
                            new FormalNamespace(findViews, "*").ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(viewGuid)),
                            1));

                    result = (PropertyRef)item.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/SmartForms/View",
                            viewGuid.ToString());
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var findViews = FormalNamespace.Parse("urn:SourceCode/SmartForms/View");
                        // The placeholder name is taken from _unknownCache.UnknownViewName for
                        // viewGuid, and the placeholder still carries viewGuid as the value of its
                        // Guid property.
                        string targetname = _unknownCache.UnknownViewName[viewGuid];
                        result = new PropertyRef(
                            new TypeRef(targetname, findViews.ToString(), Constants.BaseTypes.ViewBaseType),
                            "Guid",
                            new FormalNamespace(findViews, targetname).ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(viewGuid));
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Form counterpart of FindReferenceView. FindReferenceFormControl and the form parameter
        /// lookup call it with RaiseException to obtain the form TypeRef that scopes their search.
        /// </summary>
        public PropertyRef FindReferenceForm(Guid formGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (formGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var findForms = FormalNamespace.Parse("urn:SourceCode/SmartForms/Form");
                    var item = _queryContext.FindItems(
                            QueryItemOptions.Create(
                            new PropertyRef(
                            new TypeRef("*", findForms.ToString(), Constants.BaseTypes.FormBaseType),
                            "Guid",
                            new FormalNamespace(findForms, "*").ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(formGuid)),
                            1));

                    result = (PropertyRef)item.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/SmartForms/Form",
                            formGuid.ToString());
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The form placeholder follows the view placeholder: its name comes from
                        // _unknownCache.UnknownFormName and its value is formGuid.
                        var findForms = FormalNamespace.Parse("urn:SourceCode/SmartForms/Form");
                        string targetname = _unknownCache.UnknownFormName[formGuid];
                        result = new PropertyRef(
                            new TypeRef(targetname, findForms.ToString(), Constants.BaseTypes.FormBaseType),
                            "Guid",
                            new FormalNamespace(findForms, targetname).ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(formGuid));
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Name-based lookup of a process under urn:SourceCode/WebWorkflows with the web workflow
        /// process base type. A null or empty processName returns null, and the placeholder is the
        /// query template itself.
        /// </summary>
        public TypeRef FindReferenceWebWorkflow(string processName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (!string.IsNullOrEmpty(processName) && options.Contains(GetOptionFlags.AllOptions))
            {
                TypeRef result = null;
                if (_queryContext != null)
                {
                    var findItems = _queryContext.FindItems(
                        QueryItemOptions.Create(
                        new TypeRef(processName, "urn:SourceCode/WebWorkflows", Constants.BaseTypes.WebWorkflowProcessBaseType),
                        1));

                    result = (TypeRef)findItems.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/WebWorkflows",
                        processName);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        result = new TypeRef(processName, "urn:SourceCode/WebWorkflows", Constants.BaseTypes.WebWorkflowProcessBaseType);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Name-based lookup under urn:SourceCode/Workflows. FindReferenceProcessActivity calls it
        /// with FindOptionFlags.None to locate an activity's process without logging. It calls it
        /// again with ConstructDummyIfNotFound to obtain a process ref for a placeholder activity.
        /// </summary>
        public TypeRef FindReferenceProcess(string processName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions) && !string.IsNullOrEmpty(processName))
            {
                TypeRef result = null;
                if (_queryContext != null)
                {
                    // TypeRef
                    result = (TypeRef)_queryContext.FindItems(
                        QueryItemOptions.Create(
                        new TypeRef(processName, "urn:SourceCode/Workflows", Constants.BaseTypes.ProcessBaseType),
                        1)).Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                            "urn:SourceCode/Workflows",
                            processName);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        result = new TypeRef(processName, "urn:SourceCode/Workflows", Constants.BaseTypes.ProcessBaseType);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Finds a workflow activity from a "process\activity" path. The activity is searched under
        /// a namespace built from the process ref's namespace and name plus an "Activity" atom,
        /// with the Activity type of urn:SourceCode/Workflow as base. A null or empty path returns
        /// null.
        /// </summary>
        public TypeRef FindReferenceProcessActivity(string activityFullName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (!string.IsNullOrEmpty(activityFullName))
            {
                // The path is split at its last backslash, so a nested process keeps its own
                // separators: "Folder\Proc\Approve" gives processName "Folder\Proc" and
                // activityName "Approve".
                string processName = activityFullName.Substring(0, activityFullName.LastIndexOf('\\'));
                string activityName = activityFullName.Substring(activityFullName.LastIndexOf('\\') + 1);

                if (options.Contains(GetOptionFlags.AllOptions))
                {
                    TypeRef result = null;
                    if (_queryContext != null)
                    {
                        // The process is looked up with FindOptionFlags.None, so a missing process
                        // neither logs nor produces a placeholder here. result then stays null and
                        // the not-found branch below takes over.
                        var processRef = FindReferenceProcess(processName, options, FindOptionFlags.None);
                        if (processRef != null)
                        {
                            // TypeRef
                            var activityNamespace = new FormalNamespace(processRef.Namespace, processRef.Name, new FormalNamespaceAtom("Activity"));
                            var findItems = _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new TypeRef(activityName, activityNamespace.ToString(), new TypeRef("Activity", "urn:SourceCode/Workflow", null)),
                                1));

                            result = (TypeRef)findItems.Result.FirstOrDefault();
                        }
                    }

                    if (result == null)
                    {
                        if (findoptions.Contains(FindOptionFlags.RaiseException))
                        {
                            // Unlike the other finders, the bracket holds
                            // "processName_activityName" rather than a namespace, followed by the
                            // activity name, e.g. "[Proc_Approve]Approve".
                            string targetname = string.Format("[{0}]{1}",
                                processName + "_" + activityName,
                                activityName);
                            LogReferenceNotFound(targetname);
                        }

                        // Construct Dummy Item
                        if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                        {
                            // The second process lookup uses ConstructDummyIfNotFound, so it
                            // yields the real process or a TypeRef named processName. The
                            // placeholder activity thus gets a process namespace even when the
                            // process does not exist. Required = false marks the placeholder
                            // activity as not required.
                            var processRef = FindReferenceProcess(processName, options, FindOptionFlags.ConstructDummyIfNotFound);
                            if (processRef != null)
                            {
                                var activityNamespace = new FormalNamespace(processRef.Namespace, processRef.Name, new FormalNamespaceAtom("Activity"));
                                result = new TypeRef(activityName, activityNamespace.ToString(), new TypeRef("Activity", "urn:SourceCode/Workflow", null))
                                {
                                    Required = false
                                };
                            }
                        }
                    }
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Guid-property lookup for smos. The template TypeRef is named "*" under
        /// urn:SourceCode/SmartObjects/SmartObject, with a base TypeRef "SmartObject" in
        /// urn:SourceCode/SmartObjects, and it matches on the "Guid" property. findoptions defaults
        /// to None, so a plain call returns null on a miss without logging or building a
        /// placeholder.
        /// </summary>
        public PropertyRef FindReferenceSmartObject(Guid smoGuid, GetItemOptions options, FindOptionFlags findoptions = FindOptionFlags.None)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (smoGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var smoNamespace = FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject");
                    var findItems =
                        _queryContext.FindItems(
                            QueryItemOptions.Create(
                            new PropertyRef(
                            new TypeRef("*",
                              "urn:SourceCode/SmartObjects/SmartObject",
                              new TypeRef("SmartObject", "urn:SourceCode/SmartObjects", null)),
                              "Guid",
                              new FormalNamespace(smoNamespace, "*").ToString(),
                              new TypeRef(DataType.UniqueIdentifier),
                              new ValueRef(smoGuid)),
                              1));

                    result = (PropertyRef)findItems.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                             "urn:SourceCode/SmartObjects/SmartObject",
                            smoGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var smoNamespace = FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject");
                        string targetname = _unknownCache.UnknownSmartObjectName[smoGuid];
                        result = new PropertyRef(
                            new TypeRef(targetname,
                              "urn:SourceCode/SmartObjects/SmartObject",
                              new TypeRef("SmartObject", "urn:SourceCode/SmartObjects", null)),
                              "Guid",
                              new FormalNamespace(smoNamespace, targetname).ToString(),
                              new TypeRef(DataType.UniqueIdentifier),
                              new ValueRef(smoGuid)
                              );
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns every property ref of one smo. It consults
        /// _formsSessionCache.SmartObjectPropertiesRef first, keyed by smoTypeRef.UniqueName, so
        /// repeated lookups on the same smo avoid a query. A null smoTypeRef returns null. options
        /// is not checked for null here; its public caller checks it before calling.
        /// </summary>
        private IEnumerable<PropertyRef> FindReferenceSmartObjectProperties(TypeRef smoTypeRef, GetItemOptions options)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options.Contains(GetOptionFlags.AllOptions))
            {
                IEnumerable<PropertyRef> result = null;
                if (smoTypeRef != null)
                {
                    // The cache is scanned over its key/value pairs, comparing keys with Equals,
                    // and FirstOrDefault yields null when no key matches, which triggers the query
                    // below.
                    result = _formsSessionCache.SmartObjectPropertiesRef.Where(sc => sc.Key.Equals(smoTypeRef.UniqueName)).Select(sc => sc.Value).FirstOrDefault();
                    if (result == null)
                    {
                        if (_queryContext != null)
                        {
                            var smoProperties = new FormalNamespace(smoTypeRef.Namespace, smoTypeRef.Name, new FormalNamespaceAtom("Properties"));
                            result = _queryContext.FindItems(
                                   QueryItemOptions.Create(
                                   new PropertyRef(smoTypeRef, "*", smoProperties.ToString(), new TypeRef("*", "urn:SourceCode/ComponentModel"), new ValueRef("*"))))
                                .Result.Cast<PropertyRef>();

                            // Only a non-empty list is stored, so an smo with no properties is
                            // queried again on every call while an smo with properties is served
                            // from the cache afterwards.
                            if (result.Any())
                            {
                                _formsSessionCache.SmartObjectPropertiesRef.Add(smoTypeRef.UniqueName, result);
                            }
                        }
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Picks the property named propertyName from the smo's property list, using an exact,
        /// case-sensitive comparison. The placeholder keeps smoTypeRef as its target and uses the
        /// smo's Properties namespace. It falls back to DataType.Text when propertyReturnType is
        /// null and sets DisplayName only for a non-empty propertyDisplayName.
        /// </summary>
        public PropertyRef FindReferenceSmartObjectProperty(TypeRef smoTypeRef, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (smoTypeRef == null)
            {
                throw new ArgumentNullException("smoTypeRef");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                var properties = FindReferenceSmartObjectProperties(smoTypeRef, options);
                if (properties != null)
                {
                    // properties is null when AllOptions passed but the cache was empty and no
                    // query context is present; result then stays null and the not-found branch
                    // decides the outcome.
                    result = properties.FirstOrDefault(pref => pref.Name == propertyName);
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}-{2}",
                            "urn:SourceCode/SmartObjects/SmartObject",
                            smoTypeRef.Name,
                            propertyName);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The placeholder namespace is the smo's namespace and name plus a
                        // "Properties" atom, the same scope FindReferenceSmartObjectProperties
                        // queries, so a later real property would sit alongside it.
                        result = new PropertyRef(smoTypeRef,
                            propertyName,
                            new FormalNamespace(smoTypeRef.Namespace, smoTypeRef.Name, new FormalNamespaceAtom("Properties")).ToString(),
                            propertyReturnType ?? new TypeRef(DataType.Text));
                        if (!string.IsNullOrEmpty(propertyDisplayName))
                        {
                            result.DisplayName = propertyDisplayName;
                        }
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Resolves a property returned by an smo method. The method is resolved first with
        /// ConstructDummyIfNotFound. The search for propertyName then runs under the method's
        /// ReturnType namespace combined with the return type's name. If the resolved method has no
        /// ReturnType, the method returns null and neither logs nor builds a placeholder.
        /// </summary>
        public PropertyRef FindReferenceSmartObjectMethodReturnProperty(TypeRef smoTypeRef, string methodName, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (smoTypeRef == null)
            {
                throw new ArgumentNullException("smoTypeRef");
            }
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentOutOfRangeException("methodName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                // The method lookup always asks for a placeholder on a miss, so method is null
                // only when the lookup itself returns null, which the null-conditional below also
                // covers.
                var method = FindReferenceSmartObjectMethod(smoTypeRef, methodName, options, FindOptionFlags.ConstructDummyIfNotFound);
                if (method?.ReturnType != null)
                {
                    var returnType = method.ReturnType;
                    // The property scope combines the parsed namespace of the return type with the
                    // return type's name, giving the namespace in which that type declares its
                    // properties.
                    var propertyNamespace = FormalNamespace.Create(FormalNamespace.Parse(returnType.Namespace), returnType.Name).ToString();
                    var queryItemOptions = QueryItemOptions.Create(new PropertyRef(returnType, propertyName, propertyNamespace, new TypeRef("*", "urn:SourceCode/ComponentModel"), new ValueRef("*")));
                    var result = _queryContext.FindItems(queryItemOptions).Result.Cast<PropertyRef>().ToList().FirstOrDefault();
                    if (result == null)
                    {
                        if (findoptions.Contains(FindOptionFlags.RaiseException))
                        {
                            string targetname = string.Format("[{0}]{1}-{2}",
                                "urn:SourceCode/SmartObjects/SmartObject",
                                method.Name,
                                propertyName);
                            LogReferenceNotFound(targetname);
                        }

                        // Construct Dummy Item
                        if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                        {
                            // The placeholder namespace is built atom by atom: the SmartObject
                            // namespace, then the smo name, "Methods", methodName and
                            // "ReturnType". For smo "Customer" and method "Load" that gives the
                            // chain SmartObject/Customer/Methods/Load/ReturnType, which is where a
                            // real return property of that method sits.
                            var qualifiedNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject"), smoTypeRef.Name), "Methods"), methodName), "ReturnType");
                            result = new PropertyRef(smoTypeRef,
                                  propertyName,
                                  qualifiedNamespace.ToString(),
                                  propertyReturnType ?? new TypeRef(DataType.Text));
                            string actualPropertyDisplayName = string.IsNullOrEmpty(propertyDisplayName) ? propertyName : propertyDisplayName;
                            string actualMethodDisplayName = string.IsNullOrEmpty(method.DisplayName) ? method.Name : method.DisplayName;
                            // The display name is formatted from a resource with the property
                            // display name (or propertyName) and then the method display name (or
                            // method.Name). The fallback matters because a placeholder MethodRef
                            // may have an empty DisplayName.
                            result.DisplayName = string.Format(Properties.Resources.MethodReturnPropertyDisplayName, actualPropertyDisplayName, actualMethodDisplayName);
                        }
                    }

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors the return-property lookup, but scopes the search to the method's "InputType"
        /// namespace built from the smo name and methodName. The resolved method must still carry a
        /// ReturnType before any search runs.
        /// </summary>
        public PropertyRef FindReferenceSmartObjectMethodInputProperty(TypeRef smoTypeRef, string methodName, string propertyName, TypeRef propertyReturnType, GetItemOptions options, FindOptionFlags findoptions, string propertyDisplayName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (smoTypeRef == null)
            {
                throw new ArgumentNullException("smoTypeRef");
            }
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentOutOfRangeException("methodName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                var method = FindReferenceSmartObjectMethod(smoTypeRef, methodName, options, FindOptionFlags.ConstructDummyIfNotFound);
                if (method?.ReturnType != null)
                {
                    var returnType = method.ReturnType;
                    // The same atom chain as the return-property placeholder, ending in
                    // "InputType"; for "Customer" and "Load" it is
                    // SmartObject/Customer/Methods/Load/InputType. It serves both as the query
                    // scope (with the return type name appended) and as the placeholder namespace.
                    var qualifiedNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject"), smoTypeRef.Name), "Methods"), methodName), "InputType");
                    var propertyNamespace = FormalNamespace.Create(qualifiedNamespace, returnType.Name).ToString();
                    var queryItemOptions = QueryItemOptions.Create(new PropertyRef(returnType, propertyName, propertyNamespace, new TypeRef("*", "urn:SourceCode/ComponentModel"), new ValueRef("*")));
                    var result = _queryContext.FindItems(queryItemOptions).Result.Cast<PropertyRef>().ToList().FirstOrDefault();
                    if (result == null)
                    {
                        if (findoptions.Contains(FindOptionFlags.RaiseException))
                        {
                            string targetname = string.Format("[{0}]{1}-{2}",
                                "urn:SourceCode/SmartObjects/SmartObject",
                                method.Name,
                                propertyName);
                            LogReferenceNotFound(targetname);
                        }

                        // Construct Dummy Item
                        if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                        {
                            result = new PropertyRef(smoTypeRef,
                                  propertyName,
                                  qualifiedNamespace.ToString(),
                                  propertyReturnType ?? new TypeRef(DataType.Text));
                            string actualPropertyDisplayName = string.IsNullOrEmpty(propertyDisplayName) ? propertyName : propertyDisplayName;
                            string actualMethodDisplayName = string.IsNullOrEmpty(method.DisplayName) ? method.Name : method.DisplayName;
                            // Uses the MethodInputPropertyDisplayName resource instead of the
                            // return-property one, with the same argument order: property first,
                            // then method.
                            result.DisplayName = string.Format(Properties.Resources.MethodInputPropertyDisplayName, actualPropertyDisplayName, actualMethodDisplayName);
                        }
                    }

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Fonts are matched on a "FontFamily" property of type String that holds the family name,
        /// on any Font TypeRef ("*"). A null or empty family returns null without querying.
        /// </summary>
        public PropertyRef FindReferenceFontFamily(string fontFamily, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (!string.IsNullOrEmpty(fontFamily) && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // The parsed font namespace is only used to build the property namespace; the
                    // TypeRef namespace is passed as the literal string.
                    var fontNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/Font");

                    // PropertyRef
                    var findItems =
                        _queryContext.FindItems(QueryItemOptions.Create(new PropertyRef(
                                    new TypeRef("*", "urn:SourceCode/SmartForms/Font", Constants.BaseTypes.FontBaseType),
                                    "FontFamily",
                                    new FormalNamespace(fontNamespace, "*").ToString(),
                                    new TypeRef(DataType.String),
                                    new ValueRef(fontFamily)), 1));

                    result = (PropertyRef)findItems.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}", "urn:SourceCode/SmartForms/Font", fontFamily);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var fontNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/Font");

                        // The placeholder TypeRef is named from _unknownCache.UnknownFontName,
                        // keyed by the family string, while its value stays the requested family,
                        // so by-value lookups can still match on it.
                        var name = _unknownCache.UnknownFontName[fontFamily];
                        result = new PropertyRef(new TypeRef(name, "urn:SourceCode/SmartForms/Font", Constants.BaseTypes.FontBaseType),
                            "FontFamily",
                            new FormalNamespace(fontNamespace, name).ToString(),
                            new TypeRef(DataType.String),
                            new ValueRef(fontFamily));
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// The query is a MethodRef named methodName in the smo's "Methods" namespace. Its
        /// ReturnType is a wildcard TypeRef under .../Methods/&lt;methodName&gt;/ReturnType, so a
        /// hit carries the method's real return type. The method-property finders rely on that
        /// ReturnType and check it before searching.
        /// </summary>
        public MethodRef FindReferenceSmartObjectMethod(TypeRef smoTypeRef, string methodName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (smoTypeRef == null)
            {
                throw new ArgumentNullException("smoTypeRef");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                MethodRef result = null;
                if (_queryContext != null)
                {
                    // MethodRef
                    var methodsNamespace = new FormalNamespace(new FormalNamespace(FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject"), smoTypeRef.Name), "Methods");
                    // For smo "Customer" and method "Load", methodsNamespace is
                    // SmartObject/Customer/Methods and returnTypeNamespace extends it with
                    // Load/ReturnType.
                    var returnTypeNamespace = new FormalNamespace(new FormalNamespace(methodsNamespace, methodName), "ReturnType");
                    var findItems =
                        _queryContext.FindItems(
                            QueryItemOptions.Create(new MethodRef(smoTypeRef, methodName, methodsNamespace.ToString(), null)
                            { ReturnType = new TypeRef("*", returnTypeNamespace.ToString(), null) }));

                    result = findItems.Result.Cast<MethodRef>().FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}-{2}",
                            "urn:SourceCode/SmartObjects/SmartObject",
                            smoTypeRef.Name,
                            methodName);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var methodsNamespace = new FormalNamespace(new FormalNamespace(FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject"), smoTypeRef.Name), "Methods");
                        // The placeholder MethodRef is created without setting ReturnType, which
                        // is why the method-property finders test method?.ReturnType before they
                        // use it.
                        result = new MethodRef(smoTypeRef, methodName, methodsNamespace.ToString(), null);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Matches a "FieldId" property with the given Guid on any TypeRef under the
        /// EnvironmentSettings Fields namespace; here the property namespace in the template is a
        /// bare "*". Guid.Empty or missing AllOptions returns null.
        /// </summary>
        public PropertyRef FindReferenceEnvironmentField(Guid fieldId, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (fieldId != Guid.Empty && options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;
                if (_queryContext != null)
                {
                    // PropertyRef
                    var findItems = _queryContext.FindItems(
                       QueryItemOptions.Create(
                       new PropertyRef(
                       new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", null),
                       "FieldId",
                       "*",
                       new TypeRef(DataType.UniqueIdentifier),
                       new ValueRef(fieldId)), 1));

                    result = (PropertyRef)findItems.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}", "urn:SourceCode/EnvironmentSettings/Fields", fieldId);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        var fields = FormalNamespace.Parse("urn:SourceCode/EnvironmentSettings/Fields");
                        string targetname = _unknownCache.UnknownEnvironmentFieldName[fieldId];
                        // The placeholder gets a base TypeRef "Field" in
                        // urn:SourceCode/EnvironmentSettings, a name from _unknownCache, and a
                        // property namespace made of the Fields namespace plus that name.
                        result = new PropertyRef(
                            new TypeRef(targetname, "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef("Field", "urn:SourceCode/EnvironmentSettings")),
                            "FieldId",
                            new FormalNamespace(fields, targetname).ToString(),
                            new TypeRef(DataType.UniqueIdentifier),
                            new ValueRef(fieldId));
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Name-based theme lookup under urn:SourceCode/SmartForms/Theme with the theme base type.
        /// A null or empty theme returns null without querying.
        /// </summary>
        public TypeRef FindReferenceTheme(string theme, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (!string.IsNullOrEmpty(theme) && options.Contains(GetOptionFlags.AllOptions))
            {
                TypeRef result = null;
                if (_queryContext != null)
                {
                    var findItems = _queryContext.FindItems(
                        QueryItemOptions.Create(
                        new TypeRef(theme, "urn:SourceCode/SmartForms/Theme", Constants.BaseTypes.ThemeBaseType),
                        1));

                    result = (TypeRef)findItems.Result.FirstOrDefault();
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}",
                        "urn:SourceCode/SmartForms/Theme",
                        theme);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // As with control types and workflows, the theme placeholder is the query
                        // template and keeps the requested theme name.
                        result = new TypeRef(theme, "urn:SourceCode/SmartForms/Theme", Constants.BaseTypes.ThemeBaseType);
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Find propertyref from Sh2013 List object, Utilising ItemName and ItemValue settings
        /// </summary>
        /// <typeparam name="T">CLR target</typeparam>
        /// <param name="propertyName">ItemName</param>
        /// <param name="propertyValue">ItemValue</param>
        /// <param name="targetTypeRef">Target TypeRef to use for extraction of related properties</param>
        /// <param name="siteUrl">SiteUrl of the targetted Sh2013 List object</param>
        /// <param name="listId">ListId of the targetted Sh2013 List object</param>
        /// <param name="options">The options.</param>
        /// <returns>
        /// PropertyRef that referenced the targetted Sh2013 propertiesRef
        /// null, if not found
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// propertyName
        /// or
        /// propertyValue
        /// or
        /// siteUrl
        /// or
        /// targetTypeRef
        /// or
        /// options
        /// </exception>
        private PropertyRef FindReferenceSharepoint2013Property<T>(string propertyName, T propertyValue, TypeRef targetTypeRef, string siteUrl, string listId, GetItemOptions options)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (targetTypeRef == null)
            {
                throw new ArgumentNullException("targetTypeRef");
            }
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }
            if (string.IsNullOrEmpty(listId))
            {
                throw new ArgumentNullException("listId");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                // GetItem loads the full target item with GetOptionFlags.Default. A result that is
                // not a ComplexType, including a null result, goes to the else branch and is
                // logged as a missing target.
                var item = _queryContext.GetItem(GetItemOptions.CreateInclude(targetTypeRef, GetOptionFlags.Default)).Result as ComplexType;
                if (item != null)
                {
                    var propertyNamespace = new FormalNamespaceAtom("Property");
                    var compfullNamespace = new FormalNamespace(new FormalNamespace(item.Namespace, item.Name), propertyNamespace);

                    // The property is first looked up in its expected namespace: the target's
                    // namespace and name plus a "Property" atom. If that misses, any Property
                    // member with the same name is accepted, whatever its namespace.
                    var properties = item.GetMember<Property>(propertyName, compfullNamespace.ToString());
                    if (properties == null)
                    {
                        properties = item.GetMembersOfType<Property>().Where(m => m.Name.Equals(propertyName)).FirstOrDefault();
                    }

                    if (properties != null)
                    {
                        // The stored value is converted to T before comparing, and for strings a
                        // case-insensitive ordinal match also counts, so stored "Title" matches
                        // requested "title". A property whose value differs falls through to null
                        // without any log entry.
                        var propValue = properties.GetValue().TryConvert<T>();
                        if (propValue.Equals(propertyValue) || (propValue is string && propValue.ToString().Equals(propertyValue.ToString(), StringComparison.OrdinalIgnoreCase)))
                        {
                            return properties.GetReference();
                        }
                    }
                    else
                    {
                        // Only the missing-property case is logged here; the caller's not-found
                        // handling may log the same miss again through LogReferenceNotFound.
                        _logger.LogErrorInfo("FormsFindReference", "FindReferenceSharepoint2013Property", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingSP2013FailedToFindPropertyInTarget, propertyName, targetTypeRef.ToString()));
                    }
                }
                else
                {
                    _logger.LogErrorInfo("FormsFindReference", "FindReferenceSharepoint2013Property", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingSP2013FailedToFindTarget, targetTypeRef.ToString()));
                }
            }

            return null;
        }

        /// <summary>
        /// Find propertyref for Sh2013List objects, Utilising ItemName and ItemValue settings
        /// </summary>
        /// <param name="propertyName">ItemName</param>
        /// <param name="propertyValue">ItemValue</param>
        /// <param name="targetTypeRef">Target TypeRef to use for extraction of related properties</param>
        /// <param name="returnType">Return Type of the propertyref that is expected</param>
        /// <param name="siteUrl">SiteUrl of the targetted Sh2013 List object</param>
        /// <param name="listId">ListId of the targetted Sh2013 List object</param>
        /// <param name="options">The options.</param>
        /// <param name="findoptions">The findoptions.</param>
        /// <returns>
        /// PropertyRef that referenced the targetted Sh2013 propertiesRef
        /// null, if not found
        /// </returns>
        public PropertyRef FindReferenceSharepoint2013ListSettingProperty(string propertyName, string propertyValue, TypeRef targetTypeRef, DataType returnType, string siteUrl, string listId, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyValue))
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }
            if (string.IsNullOrEmpty(listId))
            {
                throw new ArgumentNullException("listId");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                // target type ref
                if (targetTypeRef == null)
                {
                    // With no target given, a "ListSetting" TypeRef is built. Its namespace is
                    // made from the Items namespace, the site URI with any trailing slash trimmed,
                    // the URI's absolute path and listId, and it uses the list-setting base type.
                    // new Uri throws UriFormatException when siteUrl is not an absolute URI.
                    var uri = new Uri(siteUrl);
                    var listFullNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", uri.AbsoluteUri.TrimEnd('/')).ToString(), uri.AbsolutePath).ToString(), listId);
                    targetTypeRef = new TypeRef("ListSetting", listFullNamespace.ToString(), Constants.SharePoint2013.ListSettingItemTypeBase);
                }

                PropertyRef result = null;
                // For UniqueIdentifier settings the text is converted to a Guid first, so the
                // generic comparison checks Guid equality on the converted stored value rather
                // than comparing text.
                if (returnType == DataType.UniqueIdentifier)
                {
                    result = FindReferenceSharepoint2013Property(propertyName, propertyValue.TryConvert<Guid>(), targetTypeRef, siteUrl, listId, options);
                }
                else
                {
                    result = FindReferenceSharepoint2013Property(propertyName, propertyValue, targetTypeRef, siteUrl, listId, options);
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}:'{2}'",
                            "urn:SourceCode/SharePoint/Items",
                            propertyName,
                            propertyValue);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The placeholder is named "<propertyName>: <propertyValue>", e.g. "Title:
                        // Orders", on the target TypeRef with returnType as its type; no ValueRef
                        // is passed to it.
                        result = new PropertyRef(
                            targetTypeRef,
                            string.Format("{0}: {1}", propertyName, propertyValue),
                            new TypeRef(returnType));
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Find propertyref for Sh2013 Field objects, Utilising ItemName and ItemValue settings
        /// </summary>
        /// <param name="propertyName">ItemName</param>
        /// <param name="propertyValue">ItemValue</param>
        /// <param name="targetTypeRef">Target TypeRef to use for extraction of related properties</param>
        /// <param name="returnType">Return Type of the propertyref that is expected</param>
        /// <param name="siteUrl">SiteUrl of the targetted Sh2013 List object</param>
        /// <param name="listId">ListId of the targetted Sh2013 List object</param>
        /// <param name="fieldAtom">The field atom.</param>
        /// <param name="options">The options.</param>
        /// <param name="findoptions">The findoptions.</param>
        /// <returns>
        /// PropertyRef that referenced the targetted Sh2013 propertiesRef
        /// null, if not found
        /// If SiteUrl and ListID are properly defined, the FindReferenceSharepoint2013Property() method is called.
        /// Otherwise, the FindItems() Method of the query context is called.
        /// </returns>
        public PropertyRef FindReferenceSharepoint2013FieldProperty(string propertyName, string propertyValue, TypeRef targetTypeRef, DataType returnType, string siteUrl, string listId, string fieldAtom, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyValue))
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (string.IsNullOrEmpty(fieldAtom))
            {
                throw new ArgumentNullException("fieldAtom");
            }

            if (options.Contains(GetOptionFlags.AllOptions))
            {
                PropertyRef result = null;

                // reverttoFind is set only when no target was given and siteUrl or listId is
                // missing. A caller-supplied targetTypeRef always takes the direct path through
                // FindReferenceSharepoint2013Property.
                bool reverttoFind = false;
                // targetTypeRef
                if (targetTypeRef == null)
                {
                    if (!string.IsNullOrEmpty(siteUrl) && !string.IsNullOrEmpty(listId))
                    {
                        var uri = new Uri(siteUrl);
                        var fieldFullNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", uri.AbsoluteUri.TrimEnd('/')).ToString(), uri.AbsolutePath).ToString(), listId);
                        // The field TypeRef is named by fieldAtom, in the same site/list namespace
                        // used for list settings, with the field base type.
                        targetTypeRef = new TypeRef(fieldAtom, fieldFullNamespace.ToString(), Constants.SharePoint2013.FieldItemTypeBase);
                        reverttoFind = false;
                    }
                    else
                    {
                        reverttoFind = true;
                    }
                }

                if (!reverttoFind)
                {
                    result = FindReferenceSharepoint2013Property(propertyName, propertyValue, targetTypeRef, siteUrl, listId, options);
                }
                else
                {
                    // Without a site and list, the code logs a warning and falls back to a query.
                    // Its namespace wildcards three levels ("*" for site, path and list), then
                    // appends fieldAtom and "Property". The template matches propertyName holding
                    // propertyValue, typed by returnType, on any TypeRef whose base is "Field" in
                    // urn:SourceCode/SharePoint.
                    _logger.LogWarningInfo("FormsFindReference", "FindReferenceSharepoint2013FieldProperty", Properties.Resources.LoggingSP2013MissingSiteUrlListIDUsingFindItem);
                    var fieldFullNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", "*").ToString(), "*").ToString(), "*"), fieldAtom), "Property");
                    var Sh2013Property = new PropertyRef(new TypeRef("*", fieldFullNamespace.ToString(), new TypeRef("Field", "urn:SourceCode/SharePoint")), propertyName, fieldFullNamespace.ToString(), new TypeRef(returnType), new ValueRef(propertyValue));
                    if (_queryContext != null)
                    {
                        result = (PropertyRef)_queryContext.FindItems(
                            QueryItemOptions.Create(Sh2013Property, 1)).Result.FirstOrDefault();
                    }
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]{1}:'{2}'",
                            "urn:SourceCode/SharePoint/Items",
                            propertyName,
                            propertyValue);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        result = new PropertyRef(
                            targetTypeRef,
                            string.Format("{0}: {1}", propertyName, propertyValue),
                            new TypeRef(returnType));
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Resolves a source inside a view. The view is found first, and only a missing view is
        /// logged there. The query then looks for a "Guid" property equal to sourceGuid on any
        /// source-base TypeRef under the view's "Sources" namespace. An empty Guid, missing
        /// AllOptions or a missing query context returns null without logging.
        /// </summary>
        public PropertyRef FindReferenceSource(Guid viewGuid, Guid sourceGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (viewGuid != Guid.Empty && sourceGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                PropertyRef viewRef = FindReferenceView(viewGuid, options, FindOptionFlags.RaiseException);
                if (viewRef != null)
                {
                    // The view lookup returns the view's Guid PropertyRef, not the view itself.
                    // FindParentTargetOfType walks up to the owning TypeRef, whose name and
                    // namespace form the search scope.
                    TypeRef viewTypeRef = viewRef.FindParentTargetOfType<TypeRef>();
                    if (viewTypeRef != null)
                    {
                        // PropertyRef
                        var formNamespace = new FormalNamespace(viewTypeRef.Namespace, viewTypeRef.Name, new FormalNamespaceAtom("Sources"));
                        var findItems =
                            _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new PropertyRef(
                                new TypeRef("*", formNamespace.ToString(), Constants.BaseTypes.SourceBaseType),
                                "Guid",
                                new FormalNamespace(formNamespace, "*").ToString(),
                                new TypeRef(DataType.UniqueIdentifier),
                                new ValueRef(sourceGuid)),
                                1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]View ID: {1} | Source ID: {2}",
                            "urn:SourceCode/SmartForms/View",
                            viewGuid,
                            sourceGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // The placeholder targets the source base type directly and encodes both
                        // ids in its name, e.g. "Source Guid: <source> View: <view>", because a
                        // view TypeRef may be unavailable when the view itself was not found.
                        result = new PropertyRef(
                            Constants.BaseTypes.SourceBaseType,
                            string.Format("Source Guid: {0} View: {1}", sourceGuid, viewGuid),
                            new TypeRef(DataType.UniqueIdentifier));
                    }
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Finds Field ReferenceItem
        /// </summary>
        /// <param name="viewGuid"></param>
        /// <param name="fieldGuid"></param>
        /// <param name="options"></param>
        /// <param name="findoptions"></param>
        /// <returns></returns>
        public PropertyRef FindReferenceField(Guid viewGuid, Guid fieldGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            // Same scheme as FindReferenceSource, but it uses the field base type and the view
            // namespace extended with "*" instead of "Sources".
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (viewGuid != Guid.Empty && fieldGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                PropertyRef viewRef = FindReferenceView(viewGuid, options, FindOptionFlags.RaiseException);
                if (viewRef != null)
                {
                    TypeRef viewTypeRef = viewRef.FindParentTargetOfType<TypeRef>();
                    if (viewTypeRef != null)
                    {
                        // PropertyRef
                        var formNamespace = new FormalNamespace(viewTypeRef.Namespace, viewTypeRef.Name, new FormalNamespaceAtom("*"));
                        // Because the view namespace ends in a "*" atom, a field with that Guid is
                        // matched in any sub-namespace of the view, and the field base type
                        // narrows the hits.
                        var findItems =
                            _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new PropertyRef(
                                new TypeRef("*", formNamespace.ToString(), Constants.BaseTypes.FieldBaseType),
                                "Guid",
                                new FormalNamespace(formNamespace, "*").ToString(),
                                new TypeRef(DataType.UniqueIdentifier),
                                new ValueRef(fieldGuid)),
                                1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]View ID: {1} | Field ID: {2}",
                        "urn:SourceCode/SmartForms/View",
                        viewGuid,
                        fieldGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        result = new PropertyRef(
                            Constants.BaseTypes.FieldBaseType,
                            string.Format("Field Guid: {0} View: {1}", fieldGuid, viewGuid),
                            new TypeRef(DataType.UniqueIdentifier));
                    }
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Finds a control in a view by Guid. It searches any sub-namespace ("*") of the view for a
        /// control-base TypeRef whose Guid property equals controlGuid. sourceName and
        /// sourceDisplayName are used only for the placeholder's display text.
        /// </summary>
        public PropertyRef FindReferenceViewControl(Guid viewGuid, Guid controlGuid, GetItemOptions options, FindOptionFlags findoptions, string sourceName = null, string sourceDisplayName = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (viewGuid != Guid.Empty && controlGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                PropertyRef viewRef = FindReferenceView(viewGuid, options, FindOptionFlags.RaiseException);

                if (viewRef != null)
                {
                    TypeRef viewTypeRef = viewRef.FindParentTargetOfType<TypeRef>();
                    if (viewTypeRef != null)
                    {
                        // Control PropertiesRef
                        var viewFullNamespace = new FormalNamespace(viewTypeRef.Namespace, viewTypeRef.Name, new FormalNamespaceAtom("*"));
                        var findItems = _queryContext.FindItems(
                            QueryItemOptions.Create(
                                new PropertyRef(
                                    new TypeRef("*", viewFullNamespace.ToString(), Constants.BaseTypes.ControlBaseType),
                                    "Guid",
                                    new FormalNamespace(viewFullNamespace, "*").ToString(),
                                    new TypeRef(DataType.UniqueIdentifier),
                                    new ValueRef(controlGuid)), 1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }
                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]View ID: {1} | Control ID: {2}",
                        "urn:SourceCode/SmartForms/View",
                        viewGuid,
                        controlGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // Target
                        // Determine View Name
                        var viewFullNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/View");
                        // viewName stays null when the view was not found or has no Target; the
                        // placeholder is created anyway, on a possibly unnamed view TypeRef.
                        string viewName = null;
                        if (viewRef != null)
                        {
                            if (viewRef.Target != null)
                            {
                                viewName = viewRef.Target.Name;
                            }
                        }

                        // Displayname calculations
                        string displayNamePattern = Properties.Resources.ValidationItemControlWithGuid;
                        // The display pattern starts from the ValidationItemControlWithGuid
                        // resource. ValidationItemAndName is appended when a name is known, with
                        // sourceDisplayName preferred over sourceName. string.Format then receives
                        // controlGuid as the first argument and that name as the second.
                        string displayName = !string.IsNullOrEmpty(sourceDisplayName)
                                    ? sourceDisplayName
                                    : sourceName;
                        if (!string.IsNullOrEmpty(displayName))
                        {
                            displayNamePattern += Properties.Resources.ValidationItemAndName;
                        }

                        // PropertyRef dummy item
                        result = new PropertyRef(
                            new TypeRef(viewName, viewFullNamespace.ToString(), Constants.BaseTypes.ViewBaseType),
                            string.Format(displayNamePattern, controlGuid, displayName),
                            new TypeRef(DataType.UniqueIdentifier));
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Form counterpart of FindReferenceViewControl: the form is resolved through
        /// FindReferenceForm, and controls are searched in any sub-namespace of the form's TypeRef.
        /// </summary>
        public PropertyRef FindReferenceFormControl(Guid formGuid, Guid controlGuid, GetItemOptions options, FindOptionFlags findoptions, string sourceName = null, string sourceDisplayName = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (formGuid != Guid.Empty && controlGuid != Guid.Empty && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                // RaiseException here logs a missing form once; formRef stays null and the control
                // placeholder is then built on an unnamed form TypeRef.
                PropertyRef formRef = FindReferenceForm(formGuid, options, FindOptionFlags.RaiseException);

                if (formRef != null)
                {
                    TypeRef formTypeRef = formRef.FindParentTargetOfType<TypeRef>();
                    if (formTypeRef != null)
                    {
                        // Control PropertiesRef
                        var formFullNamespace = new FormalNamespace(formTypeRef.Namespace, formTypeRef.Name, new FormalNamespaceAtom("*"));
                        var findItems =
                            _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new PropertyRef(
                                new TypeRef("*", formFullNamespace.ToString(), Constants.BaseTypes.ControlBaseType),
                                "Guid",
                                new FormalNamespace(formFullNamespace, "*").ToString(),
                                new TypeRef(DataType.UniqueIdentifier),
                                new ValueRef(controlGuid)),
                                1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }
                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]Form ID: {1} | Control ID: {2}",
                        "urn:SourceCode/SmartForms/Form",
                        formGuid,
                        controlGuid);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // Target
                        // Determine Form Name
                        var formFullNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/Form");
                        string formName = null;
                        if (formRef != null)
                        {
                            if (formRef.Target != null)
                            {
                                formName = formRef.Target.Name;
                            }
                        }

                        // Displayname calculations
                        string displayNamePattern = Properties.Resources.ValidationItemControlWithGuid;
                        string displayName = !string.IsNullOrEmpty(sourceDisplayName)
                                    ? sourceDisplayName
                                    : sourceName;
                        if (!string.IsNullOrEmpty(displayName))
                        {
                            displayNamePattern += Properties.Resources.ValidationItemAndName;
                        }

                        // PropertyRef dummy item
                        result = new PropertyRef(
                            new TypeRef(formName, formFullNamespace.ToString(), Constants.BaseTypes.FormBaseType),
                            string.Format(displayNamePattern, controlGuid, displayName),
                            new TypeRef(DataType.UniqueIdentifier));
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Parameters can be identified by Guid or by name, and a non-empty parameterGuid wins. A
        /// Guid switches the match to the "Guid" property with UniqueIdentifier type; otherwise the
        /// match uses "Name" with String type. For example, (Guid.Empty, "OrderId") searches Name
        /// == "OrderId", while (g, "OrderId") ignores the name and searches Guid == g.
        /// </summary>
        private PropertyRef FindReferenceFormParameter(Guid formGuid, Guid parameterGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // arguments logic
            bool isGuid = parameterGuid != Guid.Empty;
            // isName is cleared when a Guid is present so that the log text and placeholder report
            // "ID" and the Guid, not the name.
            bool isName = !string.IsNullOrEmpty(parameterName);
            string identifierValue = parameterName;
            DataType identifierDataType = DataType.String;
            string identifier = "Name";
            if (isGuid)
            {
                identifierValue = parameterGuid.ToString();
                identifierDataType = DataType.UniqueIdentifier;
                identifier = "Guid";
                isName = false;
            }

            // The lookup needs a non-empty formGuid, at least one identifier, AllOptions and a
            // query context. The single | evaluates both flags but gives the same result as ||.
            if (formGuid != Guid.Empty && (isGuid | isName) && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                PropertyRef formRef = FindReferenceForm(formGuid, options, FindOptionFlags.RaiseException);
                if (formRef != null)
                {
                    TypeRef formTypeRef = formRef.FindParentTargetOfType<TypeRef>();
                    if (formTypeRef != null)
                    {
                        // Parameter PropertiesRef
                        var formFullNamespace = new FormalNamespace(formTypeRef.Namespace, formTypeRef.Name, new FormalNamespaceAtom("*"));
                        var findItems =
                            _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new PropertyRef(
                                new TypeRef("*", formFullNamespace.ToString(), Constants.BaseTypes.ParameterBaseType),
                                identifier,
                                new FormalNamespace(formFullNamespace, "*").ToString(),
                                new TypeRef(identifierDataType),
                                new ValueRef(identifierValue)),
                                1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]Form ID: {1} | Parameter {2}: {3}",
                        "urn:SourceCode/SmartForms/Form",
                        formGuid,
                        isGuid ? "ID" : "Name",
                        identifierValue);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // Target
                        // Determine Form Name
                        var formFullNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/Form");
                        string formName = null;
                        if (formRef != null)
                        {
                            if (formRef.Target != null)
                            {
                                formName = formRef.Target.Name;
                            }
                        }

                        // PropertyRef dummy item
                        if (!string.IsNullOrEmpty(formName))
                        {
                            // Unlike the control finders, a parameter placeholder is built only
                            // when the form's name is known, so ConstructDummyIfNotFound can still
                            // return null here.
                            result = new PropertyRef(
                                new TypeRef(formName, formFullNamespace.ToString(), Constants.BaseTypes.FormBaseType),
                                string.Format(@"Parameter with {0}: {1}", isGuid ? "ID" : "Name", identifierValue),
                                new TypeRef(identifierDataType));
                        }
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Public entry by Guid: it passes a null name, so with Guid.Empty nothing identifies the
        /// parameter and the lookup returns null.
        /// </summary>
        public PropertyRef FindReferenceFormParameter(Guid formGuid, Guid parameterGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            return FindReferenceFormParameter(formGuid, parameterGuid, null, options, findoptions);
        }

        /// <summary>
        /// Public entry by name: it passes Guid.Empty, so the name drives the lookup as a String
        /// match on "Name".
        /// </summary>
        public PropertyRef FindReferenceFormParameter(Guid formGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions)
        {
            return FindReferenceFormParameter(formGuid, Guid.Empty, parameterName, options, findoptions);
        }

        /// <summary>
        /// Same identifier selection and flow as the form parameter lookup, but scoped to the view
        /// found through FindReferenceView and to parameter-base TypeRefs under it.
        /// </summary>
        private PropertyRef FindReferenceViewParameter(Guid viewGuid, Guid parameterGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // arguments logic
            bool isGuid = parameterGuid != Guid.Empty;
            bool isName = !string.IsNullOrEmpty(parameterName);
            string identifierValue = parameterName;
            DataType identifierDataType = DataType.String;
            string identifier = "Name";
            if (isGuid)
            {
                identifierValue = parameterGuid.ToString();
                identifierDataType = DataType.UniqueIdentifier;
                identifier = "Guid";
                isName = false;
            }

            if (viewGuid != Guid.Empty && (isGuid | isName) && options.Contains(GetOptionFlags.AllOptions) && _queryContext != null)
            {
                PropertyRef result = null;
                PropertyRef viewRef = FindReferenceView(viewGuid, options, FindOptionFlags.RaiseException);
                if (viewRef != null)
                {
                    TypeRef viewTypeRef = viewRef.FindParentTargetOfType<TypeRef>();
                    if (viewTypeRef != null)
                    {
                        // Parameter PropertiesRef
                        var viewFullNamespace = new FormalNamespace(viewTypeRef.Namespace, viewTypeRef.Name, new FormalNamespaceAtom("*"));
                        var findItems =
                            _queryContext.FindItems(
                                QueryItemOptions.Create(
                                new PropertyRef(
                                new TypeRef("*", viewFullNamespace.ToString(), Constants.BaseTypes.ParameterBaseType),
                                identifier,
                                new FormalNamespace(viewFullNamespace, "*").ToString(),
                                new TypeRef(identifierDataType),
                                new ValueRef(identifierValue)),
                                1));

                        result = (PropertyRef)findItems.Result.FirstOrDefault();
                    }
                }

                if (result == null)
                {
                    if (findoptions.Contains(FindOptionFlags.RaiseException))
                    {
                        string targetname = string.Format("[{0}]View ID: {1} | Parameter {2}: {3}",
                        "urn:SourceCode/SmartForms/View",
                        viewGuid,
                        isGuid ? "ID" : "Name",
                        identifierValue);
                        LogReferenceNotFound(targetname);
                    }

                    // Construct Dummy Item
                    if (findoptions.Contains(FindOptionFlags.ConstructDummyIfNotFound))
                    {
                        // Target
                        // Determine View Name
                        var viewFullNamespace = FormalNamespace.Parse("urn:SourceCode/SmartForms/View");
                        string viewName = null;
                        if (viewRef != null)
                        {
                            if (viewRef.Target != null)
                            {
                                viewName = viewRef.Target.Name;
                            }
                        }

                        // PropertyRef dummy item
                        if (!string.IsNullOrEmpty(viewName))
                        {
                            // As for forms, the view parameter placeholder requires a known view
                            // name; otherwise result stays null.
                            result = new PropertyRef(
                                new TypeRef(viewName, viewFullNamespace.ToString(), Constants.BaseTypes.ViewBaseType),
                                string.Format(@"Parameter with {0}: {1}", isGuid ? "ID" : "Name", identifierValue),
                                new TypeRef(identifierDataType));
                        }
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Public entry by Guid for view parameters; a null name means Guid.Empty yields null.
        /// </summary>
        public PropertyRef FindReferenceViewParameter(Guid viewGuid, Guid parameterGuid, GetItemOptions options, FindOptionFlags findoptions)
        {
            return FindReferenceViewParameter(viewGuid, parameterGuid, null, options, findoptions);
        }

        /// <summary>
        /// Public entry by name for view parameters; Guid.Empty makes the lookup match on "Name".
        /// </summary>
        public PropertyRef FindReferenceViewParameter(Guid viewGuid, string parameterName, GetItemOptions options, FindOptionFlags findoptions)
        {
            return FindReferenceViewParameter(viewGuid, Guid.Empty, parameterName, options, findoptions);
        }
        #endregion

        #region Findbyvalue methods

        /// <summary>
        /// Works out which form or view an item's references point into. Starting from the root of
        /// item, a Form gives Form and any other named root gives View. A non-empty subFormGuid
        /// replaces that answer with the form or view opened by the sub form action and reloads
        /// parentItem. A non-empty instanceGuid then narrows the answer to the view placed at that
        /// instance. A root that is not IBaseNamedObject, or an unresolved sub form, gives null.
        /// </summary>
        public Tuple<Guid, FormsArtifactType> FindSourceArtifactTypeAndGuid(PersistableObject item, Guid subFormGuid, Guid instanceGuid)
        {
            var parentItem = item.FindRoot() as IBaseNamedObject;
            if (parentItem == null)
            {
                return null;
            }

            var result = new Tuple<Guid, FormsArtifactType>(parentItem.Guid, parentItem is Form ? FormsArtifactType.Form : FormsArtifactType.View);

            if (!subFormGuid.Equals(Guid.Empty))
            {
                // We have a linked subform
                result = GetSubItemGuid(parentItem, subFormGuid);

                if (result != null)
                {
                    if (result.Item2 == FormsArtifactType.Form)
                    {
                        // parentItem is reloaded from session data so that the later instance
                        // lookup searches the sub item's own panels rather than those of the outer
                        // item.
                        parentItem = _formsSessionData.GetForm(result.Item1, -1);
                    }
                    else if (result.Item2 == FormsArtifactType.View)
                    {
                        parentItem = _formsSessionData.GetView(result.Item1, -1);
                    }
                }
            }

            // parentItem as Form is null for a view, and GetViewGuidFromInstanceGuid then returns
            // Guid.Empty, so an instance redirects the result only when the current item is a
            // form.
            if (result != null && parentItem != null && !instanceGuid.Equals(Guid.Empty))
            {
                // We have an instance
                Guid viewGuid = GetViewGuidFromInstanceGuid(parentItem as Form, instanceGuid);

                if (!viewGuid.Equals(Guid.Empty))
                {
                    result = new Tuple<Guid, FormsArtifactType>(viewGuid, FormsArtifactType.View);
                }
            }

            return result;
        }

        public Tuple<Guid, FormsArtifactType> FindSourceArtifactTypeAndGuid(PersistableObject item, Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid)
        {
            var parentItem = item.FindRoot() as IBaseNamedObject;
            if (parentItem == null)
            {
                return null;
            }

            var result = new Tuple<Guid, FormsArtifactType>(parentItem.Guid, parentItem is Form ? FormsArtifactType.Form : FormsArtifactType.View);

            if (instanceGuid != Guid.Empty && subFormGuid == Guid.Empty)
            {
                // We have a instance
                Guid viewGuid = GetViewGuidFromInstanceGuid(parentItem as Form, instanceGuid);

                if (viewGuid != Guid.Empty)
                {
                    result = new Tuple<Guid, FormsArtifactType>(viewGuid, FormsArtifactType.View);
                }
            }
            else if (subFormGuid != Guid.Empty)
            {
                // We have a linked subform
                result = GetSubItemGuid(parentItem, subFormGuid);

                if (result != null)
                {
                    if (result.Item2 == FormsArtifactType.Form)
                    {
                        parentItem = _formsSessionData.GetForm(result.Item1, -1);
                    }
                    else if (result.Item2 == FormsArtifactType.View)
                    {
                        parentItem = _formsSessionData.GetView(result.Item1, -1);
                    }
                }
            }

            // This step runs for a sub form instance whether or not a sub form was given; without
            // one, parentItem is still the root, so J is searched in the root form's panels.
            if (result != null && parentItem != null && subFormInstanceGuid != Guid.Empty)
            {
                // We have an instance
                Guid viewGuid = GetViewGuidFromInstanceGuid(parentItem as Form, subFormInstanceGuid);

                if (viewGuid != Guid.Empty)
                {
                    result = new Tuple<Guid, FormsArtifactType>(viewGuid, FormsArtifactType.View);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the inputs, picks the destination artifact, then dispatches to the matching
        /// by-value finder. useSfiid selects which FindSourceArtifactTypeAndGuid overload is used,
        /// and the two overloads take their Guids in different orders. FormsItemType.None is
        /// rejected up front, and a null destination returns null.
        /// </summary>
        public PropertyRef FindReferenceItemByValue(ModelItemSet<RefBase> references, PersistableObject instance, FormsItemType itemType, Guid originalValue, Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid, bool useSfiid)
        {
            if (references == null)
            {
                throw new ArgumentNullException("references");
            }
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            if (itemType == FormsItemType.None)
            {
                throw new ArgumentOutOfRangeException("itemType");
            }

            Tuple<Guid, FormsArtifactType> destination = null;
            // The destination from either overload is a (Guid, FormsArtifactType) pair; only its
            // artifact type affects the search below.
            if (useSfiid)
            {
                destination = FindSourceArtifactTypeAndGuid(instance, instanceGuid, subFormGuid, subFormInstanceGuid);
            }
            else
            {
                destination = FindSourceArtifactTypeAndGuid(instance, subFormGuid, instanceGuid);
            }

            return FindPropertyRef(references, destination, itemType, originalValue);
        }

        /// <summary>
        /// Control and Parameter are the only item types handled, for either artifact type; any
        /// other type throws ArgumentOutOfRangeException. A destination that is neither Form nor
        /// View falls through to null. The destination Guid is not passed on, since the by-value
        /// finders search the whole reference set by namespace.
        /// </summary>
        private PropertyRef FindPropertyRef(ModelItemSet<RefBase> references, Tuple<Guid, FormsArtifactType> target, FormsItemType itemType, Guid originalValue)
        {
            if (target != null)
            {
                if (target.Item2 == FormsArtifactType.Form)
                {
                    // Form target
                    switch (itemType)
                    {
                        case FormsItemType.Control:
                            return FindReferenceFormControlByValue(references, originalValue);
                        case FormsItemType.Parameter:
                            return FindReferenceFormParameterByValue(references, originalValue);
                        default:
                            throw new ArgumentOutOfRangeException("itemType", itemType, null);
                    }
                }
                else if (target.Item2 == FormsArtifactType.View)
                {
                    // View Target
                    switch (itemType)
                    {
                        case FormsItemType.Control:
                            return FindReferenceViewControlByValue(references, originalValue);
                        case FormsItemType.Parameter:
                            return FindReferenceViewParameterByValue(references, originalValue);
                        default:
                            throw new ArgumentOutOfRangeException("itemType", itemType, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the form view GUID from instance GUID.
        /// </summary>
        /// <param name="subFormGuid"></param>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        private Tuple<Guid, FormsArtifactType> GetSubItemGuid(IBaseNamedObject instance, Guid subFormGuid)
        {
            // Maps a sub form id to the form or view it opens, relative to one named instance. An
            // empty subFormGuid returns null before any cache access.
            if (subFormGuid == Guid.Empty)
            {
                return null;
            }

            // The cache key is "<subFormGuid>_<instance Guid>", the same shape as the keys written
            // in the scan below. A sub form resolved once for this instance is therefore returned
            // without rescanning.
            var subItemGuid = _formsSessionCache.SubItemLookup[subFormGuid + "_" + instance.Guid];
            if (subItemGuid != null)
            {
                return subItemGuid;
            }

            // We don't have it cached so we look for it
            var eventCollections = new List<EventCollection>();

            // Only state containers contribute events; for any other instance eventCollections
            // stays empty and the method returns null.
            if (instance is IStateContainer)
            {
                // We are a view or statechanged event form
                foreach (var state in ((IStateContainer)instance).States)
                {
                    eventCollections.Add(state.Events);
                }
            }

            Tuple<Guid, FormsArtifactType> result = null;

            foreach (var eventCollection in eventCollections)
            {
                foreach (Event myEvent in eventCollection)
                {
                    foreach (Handler handler in myEvent.Handlers)
                    {
                        foreach (Action action in handler.Actions)
                        {
                            // Only OpenForm and OpenView actions with at least one property count;
                            // OpenForm reads its target from "FormID", OpenView from "ViewID", and
                            // an empty Guid there is skipped.
                            if (action.ActionType == ActionType.OpenForm || action.ActionType == ActionType.OpenView)
                            {
                                if (action.Properties.Count > 0)
                                {
                                    string propName = "FormID";
                                    FormsArtifactType subItemType = FormsArtifactType.Form;
                                    if (action.ActionType == ActionType.OpenView)
                                    {
                                        propName = "ViewID";
                                        subItemType = FormsArtifactType.View;
                                    }

                                    Guid targetGuid = action.Properties.GetGuid(propName, Guid.Empty);

                                    if (targetGuid != Guid.Empty)
                                    {
                                        // cache or look for right subform
                                        string key = action.SubFormGuid + "_" + instance.Guid;
                                        var tempResult = new Tuple<Guid, FormsArtifactType>(targetGuid, subItemType);

                                        // Every target found is cached, not just the requested
                                        // one, and the loop does not stop at a match, so one scan
                                        // fills the lookup for all sub forms of this instance. A
                                        // later match for the same sub form overwrites result.
                                        _formsSessionCache.SubItemLookup.Add(key, tempResult);

                                        if (action.SubFormGuid == subFormGuid)
                                        {
                                            result = tempResult;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the nearest panel container from the form, then searches each panel's descendants
        /// for instanceGuid. The first AreaItem found yields the Guid of the view placed in it. A
        /// null form, an empty instanceGuid, no container, or no matching AreaItem all give
        /// Guid.Empty, which callers treat as "no redirect".
        /// </summary>
        private Guid GetViewGuidFromInstanceGuid(Form instance, Guid instanceGuid)
        {
            if (instance != null)
            {
                if (instanceGuid != Guid.Empty)
                {
                    IPanelContainer panelContainer = instance.FindContainerOfType<IPanelContainer>();
                    if (panelContainer != null)
                    {
                        foreach (Panel panel in panelContainer.Panels)
                        {
                            AreaItem areaItem = panel.FindChild(instanceGuid, true) as AreaItem;
                            if (areaItem != null)
                            {
                                return areaItem.ViewGuid;
                            }
                        }
                    }
                }
            }

            // default result
            return Guid.Empty;
        }

        /// <summary>
        /// The pattern "urn:SourceCode/SmartForms/Form*" ends in a wildcard, so control refs in any
        /// namespace under the form namespace qualify, narrowed by the control base type; the value
        /// compared is the control's old Guid.
        /// </summary>
        public PropertyRef FindReferenceFormControlByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, string.Format("{0}*", "urn:SourceCode/SmartForms/Form"), Constants.BaseTypes.ControlBaseType);
        }

        public PropertyRef FindReferenceFormParameterByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, string.Format("{0}*", "urn:SourceCode/SmartForms/Form"), Constants.BaseTypes.ParameterBaseType);
        }

        /// <summary>
        /// Name-based variant: with DataType.String the candidates are String-valued parameter
        /// refs, and the comparison in FindReferencePropertyRefByValue also accepts a
        /// case-insensitive match.
        /// </summary>
        public PropertyRef FindReferenceFormParameterByName(ModelItemSet<RefBase> references, string parameterName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, parameterName, DataType.String, string.Format("{0}*", "urn:SourceCode/SmartForms/Form"), Constants.BaseTypes.ParameterBaseType);
        }

        public PropertyRef FindReferenceViewControlByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, string.Format("{0}*", "urn:SourceCode/SmartForms/View"), Constants.BaseTypes.ControlBaseType);
        }

        public PropertyRef FindReferenceViewParameterByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, string.Format("{0}*", "urn:SourceCode/SmartForms/View"), Constants.BaseTypes.ParameterBaseType);
        }

        public PropertyRef FindReferenceViewParameterByName(ModelItemSet<RefBase> references, string parameterName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, parameterName, DataType.String, string.Format("{0}*", "urn:SourceCode/SmartForms/View"), Constants.BaseTypes.ParameterBaseType);
        }

        /// <summary>
        /// Finds the reference type reference by value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="references">The references.</param>
        /// <param name="originalValue">The original value.</param>
        /// <param name="ns">Search by namespace</param>
        /// <param name="baseType">Search by BaseType</param>
        /// <returns></returns>
        /// <exception cref="ObjectDisposedException"></exception>
        private TypeRef FindReferenceTypeRefByValue<T>(ModelItemSet<RefBase> references, T originalValue, string ns, TypeRef baseType = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            TypeRef result = null;

            // The wildcard context is opened with the case-insensitive, whitespace-ignoring,
            // anchor and multiline options and closed by the using block, so Wildcard.Create and
            // IsMatch below run under those options.
            using (Wildcard.OpenContext(WildcardOptions.CaseInsensitive | WildcardOptions.IgnoreWhitespace | WildcardOptions.AllowAnchors | WildcardOptions.Multiline))
            {
                var wc = Wildcard.Create(ns);
                var references1 = references.FindItems<TypeRef>(x => wc.IsMatch(x.Namespace));

                // Handle BaseType
                if (baseType != null)
                {
                    // With a base type given, only refs whose BaseType has the same Name and
                    // Namespace survive.
                    references1 = references1.Where(r => r.BaseType.Name.Equals(baseType.Name) && r.BaseType.Namespace.Equals(baseType.Namespace));
                }

                T matchValue = originalValue;
                // Renames are followed as a chain. matchValue starts at originalValue, and each
                // recorded change of "Name" whose old value equals it moves matchValue to the new
                // name and makes that ref the result. With original "A", ref R1 changed A to B and
                // ref R2 changed B to C, visiting R1 then R2 returns R2. The chain follows
                // iteration order, and the last matching ref wins.
                foreach (TypeRef tref in references1)
                {
                    // Refs without a Model are skipped before their change history is read.
                    if (tref.Model != null)
                    {
                        foreach (PropertyChangeInstruction change in tref.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name == "Name"))
                        {
                            if (object.Equals((string)change.OldValue, matchValue))
                            {
                                matchValue = (T)change.NewValue;
                                result = tref;
                            }
                        }
                    }
                }
            }

            // The debug entry records the original value, the namespace pattern and the ref found;
            // result is null when no rename matched.
            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceTypeRefValue<T>()", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemOriginalValue, originalValue)
                + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemNamespace, ns)
                + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnValue, result));

            return result;
        }
        /// <summary>
        /// Finds the reference property reference by value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="references">The references.</param>
        /// <param name="originalValue">The original value.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="targetNamespace">The target namespace.</param>
        /// <param name="targetBaseType">Target base Type</param>
        /// <returns></returns>
        /// <exception cref="ObjectDisposedException">FormsFindReferences</exception>
        /// <exception cref="System.ArgumentNullException">references</exception>
        private PropertyRef FindReferencePropertyRefByValue<T>(ModelItemSet<RefBase> references, T originalValue, DataType returnType, string targetNamespace, TypeRef targetBaseType = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (references == null)
            {
                throw new ArgumentNullException("references");
            }
            PropertyRef result = null;
            // Same wildcard context as the TypeRef search, applied here to the namespace of each
            // candidate's target TypeRef.
            using (Wildcard.OpenContext(WildcardOptions.CaseInsensitive | WildcardOptions.IgnoreWhitespace | WildcardOptions.AllowAnchors | WildcardOptions.Multiline))
            {
                var wc = Wildcard.Create(targetNamespace);
                // Candidates are PropertyRefs whose ReturnType name equals returnType's name and
                // whose target is a TypeRef in a namespace matching the pattern, e.g. Guid-valued
                // properties on form controls.
                var references1 =
                    references.FindItems<PropertyRef>(
                        x =>
                            x.ReturnType.Name == returnType.ToString() && x.Target is TypeRef &&
                            wc.IsMatch(((x.Target as TypeRef)).Namespace));

                // Handle BaseType
                if (targetBaseType != null)
                {
                    references1 = references1.Where(r => (r.Target as TypeRef).BaseType.Name.Equals(targetBaseType.Name) && (r.Target as TypeRef).BaseType.Namespace.Equals(targetBaseType.Namespace));
                }

                T matchValue = originalValue;
                foreach (PropertyRef pref in references1)
                {
                    // Only refs with both a value and a Model are examined. Among their changes,
                    // only PropertyChanged entries are checked.
                    if (pref.Value != null && pref.Model != null)
                    {
                        foreach (var changeInstruct in pref.GetChanges())
                        {
                            if (changeInstruct.Type == ChangeType.PropertyChanged)
                            {
                                var actualChangeInstruction = changeInstruct as PropertyChangeInstruction;
                                if (actualChangeInstruction != null)
                                {
                                    object oldValue = actualChangeInstruction.OldValue as ValueRef == null ? actualChangeInstruction.OldValue : (actualChangeInstruction.OldValue as ValueRef).Value;
                                    object newValue = actualChangeInstruction.NewValue as ValueRef == null ? actualChangeInstruction.NewValue : (actualChangeInstruction.NewValue as ValueRef).Value;

                                    // Old and new values wrapped in a ValueRef are unwrapped
                                    // first. A change matches when its old value equals
                                    // matchValue, or, for String return types, equals it ignoring
                                    // case. Each match advances matchValue to the converted new
                                    // value: G1 changed to G2 on one ref and G2 to G3 on a later
                                    // ref ends on the later ref, which is returned.
                                    if (matchValue.Equals(oldValue) || (returnType == DataType.String && oldValue != null && matchValue.ToString().Equals(oldValue.ToString(), StringComparison.OrdinalIgnoreCase)))
                                    {
                                        matchValue = newValue.TryConvert<T>();
                                        result = pref;
                                    }
                                }
                                else
                                {
                                    // A PropertyChanged entry that is not a
                                    // PropertyChangeInstruction is only logged at debug level and
                                    // skipped; the search carries on.
                                    _logger.LogDebugInfo(@"FormsFindReferences", "FindReferencePropertyRefByValue<T>()", string.Format(Properties.Resources.LoggingObjectNotOfType, "SourceCode.ComponentModel.Design.PropertyChangeInstruction"));
                                }
                            }
                        }
                    }
                }

                _logger.LogDebugInfo(@"FormsFindReferences", "FindReferencePropertyRefByValue<T>()", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemOriginalValue, originalValue)
                    + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnType, returnType)
                    + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemNamespace, targetNamespace)
                    + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnValue, result));
            }

            return result;
        }

        /// <summary>
        /// The namespace has no trailing "*", so only refs whose target namespace matches the Form
        /// namespace itself and has the form base type qualify.
        /// </summary>
        public PropertyRef FindReferenceFormByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/SmartForms/Form", Constants.BaseTypes.FormBaseType);
        }

        public PropertyRef FindReferenceViewByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/SmartForms/View", Constants.BaseTypes.ViewBaseType);
        }

        public PropertyRef FindReferenceSmartObjectByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // No base type filter is passed, so any Guid-valued property ref targeting a TypeRef
            // in the SmartObject namespace is a candidate.
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/SmartObjects/SmartObject");
        }

        /// <summary>
        /// Gets the type of the SmartObject.
        /// </summary>
        /// <param name="references">The references.</param>
        /// <param name="smoGuid">The SMO GUID.</param>
        /// <returns>TypeRef of the SmartObject</returns>
        private static TypeRef GetSmartObjectTypeRef(ModelItemSet<RefBase> references, Guid smoGuid)
        {
            if (smoGuid != Guid.Empty)
            {
                // similar to a check for smo properties referenced
                foreach (PropertyRef reference in references.FindItems<PropertyRef>(x => x.ReturnType.Name == DataType.UniqueIdentifier.ToString()
                                                                                       && x.Target is TypeRef
                                                                                       && (x.Target as TypeRef).Namespace == "urn:SourceCode/SmartObjects/SmartObject"))
                {
                    // The ref's Value is resolved through GetValueRefFromReference and cast to
                    // Guid, so these refs must hold a Guid value. The first ref whose value equals
                    // smoGuid yields its target TypeRef, and namespace equality here is an exact
                    // string comparison.
                    if (reference.Value != null && smoGuid.Equals((Guid)reference.Value.GetValueRefFromReference().Value))
                    {
                        TypeRef smoTypeRef = reference.GetTargetOfType<TypeRef>();
                        if (smoTypeRef != null)
                        {
                            return smoTypeRef;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Finds the SmartObject properties referenced for the target specified, from a list of references.
        /// </summary>
        /// <param name="references">The references.</param>
        /// <param name="smoGuid">The target guid.</param>
        /// <returns>
        /// value from a existing reference, if found.
        /// else, null value
        /// </returns>
        public string FindReferenceSmartObjectNameValue(ModelItemSet<RefBase> references, Guid smoGuid)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // ByTargetGuid

            string result = null;
            // similar to a check for smo properties referenced
            TypeRef smoTypeRef = GetSmartObjectTypeRef(references, smoGuid);
            // The name returned is the TypeRef's current Name as recorded in the references; it is
            // null when no ref carries smoGuid.
            if (smoTypeRef != null)
            {
                result = smoTypeRef.Name;
            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceSmartObjectNameValue()",
                string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemSmartObjectGuid, smoGuid)
                + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnValue, result));

            return result;
        }

        /// <summary>
        /// Maps an old smo property name to the property ref it was renamed to. With a resolvable
        /// smoGuid, candidates are limited to that smo's properties. Otherwise, when the Guid is
        /// empty or its TypeRef is missing (logged as an error), every property ref on a TypeRef
        /// whose base is SmartObject in urn:SourceCode/SmartObjects is considered. The Name-change
        /// chain is then followed with an exact, case-sensitive comparison.
        /// </summary>
        public PropertyRef FindReferenceSmartObjectPropertyByValue(ModelItemSet<RefBase> references, string originalValue, TypeRef propertyReturnType, Guid smoGuid)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // ByValue
            PropertyRef result = null;

            if (!string.IsNullOrEmpty(originalValue))
            {
                // look for smo property refs
                // if a value is specified, then utilise it so that we can support same properties but on different smos.
                List<PropertyRef> propRefs = null;
                // Limiting candidates to one smo keeps a rename on one smo from matching a
                // same-named property on another.
                if (smoGuid != Guid.Empty)
                {
                    TypeRef smoTypeRef = GetSmartObjectTypeRef(references, smoGuid);
                    if (smoTypeRef != null)
                    {
                        propRefs = references.FindItems<PropertyRef>(x => x.Target is TypeRef && ((TypeRef)x.Target).Equals(smoTypeRef)).ToList();
                    }
                    else
                    {
                        _logger.LogErrorInfo(@"FormsFindReferences", "FindReferenceSmartObjectPropertyByValue()", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingUnableToFindTypeRefForSmoGuid, smoGuid));
                    }
                }

                if (propRefs == null)
                {
                    propRefs = references.FindItems<PropertyRef>(x => (x.Target as TypeRef)?.BaseType != null && ((TypeRef)x.Target).BaseType.Name.Equals("SmartObject") && ((TypeRef)x.Target).BaseType.Namespace.Equals("urn:SourceCode/SmartObjects")).ToList();
                }

                // An empty candidate list leaves result null. A null or empty originalValue also
                // returns null, and both paths still write the debug entry.
                if (propRefs.Count > 0)
                {
                    if (propertyReturnType != null)
                    {
                        propRefs = propRefs.Where(r => r.ReturnType.Equals(propertyReturnType)).ToList();
                    }

                    string matchValue = originalValue;
                    foreach (PropertyRef propRef in propRefs)
                    {
                        foreach (PropertyChangeInstruction change in
                        propRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name == "Name").ToList())
                        {
                            if (string.Equals((string)change.OldValue, matchValue))
                            {
                                matchValue = change.NewValue.ToString();
                                result = propRef;
                            }
                        }
                    }
                }
            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceSmartObjectPropertyByValue()",
                String.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemOriginalValue, originalValue)
                + "|" + String.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnType, propertyReturnType)
                + "|" + String.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemSmartObjectGuid, smoGuid)
                + "|" + String.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnValue, result));

            return result;
        }
        /// <summary>
        /// Property Reference by SmartObject method return type
        /// </summary>
        /// <param name="references">MIS</param>
        /// <param name="smoGuid">SmartObject</param>
        /// <param name="methodName">Method Name</param>
        /// <param name="originalPropertyName">PropertyName</param>
        /// <param name="propertyReturnType">ReturnType</param>
        /// <returns></returns>
        /// <exception cref="ObjectDisposedException">FormsFindReferences</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// smoGuid
        /// or
        /// methodName
        /// or
        /// originalPropertyName
        /// </exception>
        public PropertyRef FindReferenceSmartObjectMethodReturnPropertyByValue(ModelItemSet<RefBase> references, Guid smoGuid, string methodName, string originalPropertyName, TypeRef propertyReturnType)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // checks
            if (smoGuid == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("smoGuid");
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentOutOfRangeException("methodName");
            }

            if (string.IsNullOrEmpty(originalPropertyName))
            {
                throw new ArgumentOutOfRangeException("originalPropertyName");
            }

            // The search uses the same candidate selection, ReturnType filter and Name-change
            // chain as FindReferenceSmartObjectPropertyByValue, starting from
            // originalPropertyName.
            PropertyRef result = null;

            // look for smo property refs
            // if a value is specified, then utilise it so that we can support same properties but on different smos.
            List<PropertyRef> propRefs = null;
            if (smoGuid != Guid.Empty)
            {
                TypeRef smoTypeRef = GetSmartObjectTypeRef(references, smoGuid);
                if (smoTypeRef != null)
                {
                    propRefs = references.FindItems<PropertyRef>(x => x.Target is TypeRef && ((TypeRef)x.Target).Equals(smoTypeRef)).ToList();
                }
                else
                {
                    _logger.LogErrorInfo(@"FormsFindReferences", "FindReferenceSmartObjectMethodReturnPropertyByValue()", string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingUnableToFindTypeRefForSmoGuid, smoGuid));
                }
            }

            if (propRefs == null)
            {
                propRefs = references.FindItems<PropertyRef>(x => (x.Target as TypeRef)?.BaseType != null && ((TypeRef)x.Target).BaseType.Name.Equals("SmartObject") && ((TypeRef)x.Target).BaseType.Namespace.Equals("urn:SourceCode/SmartObjects")).ToList();
            }

            if (propRefs.Count > 0)
            {
                if (propertyReturnType != null)
                {
                    propRefs = propRefs.Where(r => r.ReturnType.Equals(propertyReturnType)).ToList();
                }

                string matchValue = originalPropertyName;
                foreach (PropertyRef propRef in propRefs)
                {
                    foreach (PropertyChangeInstruction change in
                    propRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name == "Name").ToList())
                    {
                        if (string.Equals((string)change.OldValue, matchValue))
                        {
                            matchValue = change.NewValue.ToString();
                            result = propRef;
                        }
                    }
                }
            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceSmartObjectPropertyByValue()",
                string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemOriginalValue, originalPropertyName)
                + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnType, propertyReturnType)
                + "|" + string.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemSmartObjectGuid, smoGuid)
                + "|" + String.Format(SourceCode.Runtime.Services.Forms.Properties.Resources.LoggingItemReturnValue, result));

            return result;
        }

        /// <summary>
        /// Finds the ref carrying smoGuid as GetSmartObjectTypeRef does, loads that smo through the
        /// query context with GetOptionFlags.None, and returns its DisplayName. The first ref whose
        /// item loads wins, and Guid.Empty or no match returns null.
        /// </summary>
        public string FindReferenceSmartObjectDisplayNameValue(ModelItemSet<RefBase> references, Guid smoGuid)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceSmartObjectDisplayNameValue()",
                String.Format(Properties.Resources.LoggingItemSmartObjectGuid, smoGuid));

            if (smoGuid != Guid.Empty)
            {
                // similar to a check for smo properties referenced
                foreach (PropertyRef reference in references.FindItems<PropertyRef>(x => x.ReturnType.Name == DataType.UniqueIdentifier.ToString()
                                                                                       && x.Target is TypeRef
                                                                                       && (x.Target as TypeRef).Namespace == "urn:SourceCode/SmartObjects/SmartObject"))
                {
                    if (reference.Value != null && smoGuid.Equals((Guid)reference.Value.GetValueRefFromReference().Value))
                    {
                        GetItemResult smoResult = _queryContext.GetItem(GetItemOptions.CreateInclude(reference.GetTargetOfType<TypeRef>(), GetOptionFlags.None));
                        if (smoResult != null && smoResult.Result != null)
                        {
                            // The loaded item is cast to MemberItemBase, so a result of another
                            // type throws InvalidCastException instead of returning null.
                            return ((MemberItemBase)smoResult.Result).DisplayName;
                        }
                    }
                }
            }

            return null;
        }

        public PropertyRef FindReferenceValidationPatternByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/SmartForms/ValidationPattern", Constants.BaseTypes.ValidationPatternBaseType);
        }

        /// <summary>
        /// Control types are TypeRefs named after the type, so the rename chain follows Name
        /// changes on TypeRefs in the Control namespace rather than property values.
        /// </summary>
        public TypeRef FindReferenceControlTypeByValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferenceTypeRefByValue(references, originalValue, "urn:SourceCode/SmartForms/Control", Constants.BaseTypes.ControlBaseType);
        }

        /// <summary>
        /// Returns the session Image behind the first image TypeRef in references. It returns null
        /// when references is null or holds no image ref; an image ref that resolves neither by
        /// name nor by checksum throws.
        /// </summary>
        public Image FindReferenceImageValue(ModelItemSet<RefBase> references)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            Image result = null;
            // ByTargetGuid

            if (references != null)
            {
                // Namespace matching uses Contains, so sub-namespaces of the Image namespace also
                // qualify; the base type filter then keeps only image-base refs.
                var imgreferences = references.FindItems<TypeRef>(x => x.Namespace.Contains("urn:SourceCode/SmartForms/Image"));
                var imgref = imgreferences.Where(r => r.BaseType.Name.Equals(Constants.BaseTypes.ImageBaseType.Name) && r.BaseType.Namespace.Equals(Constants.BaseTypes.ImageBaseType.Namespace)).FirstOrDefault();
                if (imgref != null)
                {
                    result = _formsSessionData.GetImage(imgref.Name);
                    if (result == null)
                    {
                        // Do a smart check if SourceObject was cached
                        var sourceObj = imgref.ParentItem;
                        if (sourceObj != null)
                        {
                            // The fallback searches the parent item's model for a persistable
                            // object with the same name and namespace as the image ref, whose
                            // "ImageCheckSum" property identifies the image.
                            var scene = (ComplexType)(sourceObj.Model.Where(i => i.ItemType == ItemTypes.PersistableObject &&
                            i.Name.Equals(imgref.Name) && (((i as TypedItemBase).Namespace)).Equals(imgref.Namespace))).FirstOrDefault();

                            if (scene != null)
                            {
                                var sceneImageCheckSum = scene.GetMember<Property>("ImageCheckSum", scene.CreateChildNamespace());
                                if (sceneImageCheckSum != null)
                                {
                                    int checksum = 0;
                                    // int.TryParse leaves the image unresolved when the checksum
                                    // text is missing or not an int, e.g. "12ab"; result stays
                                    // null and the exception below is thrown.
                                    if (int.TryParse(sceneImageCheckSum.GetValue(), out checksum))
                                    {
                                        result = _formsSessionData.GetImage(checksum);
                                    }
                                }
                            }
                        }
                    }

                    // Sanity checking
                    if (result == null)
                    {
                        // Reached only when an image ref exists but neither lookup found the
                        // image; the message names the ref.
                        throw new Exception(string.Format(Properties.Resources.ImageNotFoundException, imgref.Name));
                    }
                }

            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceImageValue()",
                String.Format(Properties.Resources.LoggingItemReturnValue, result));

            return result;
        }

        public PropertyRef FindReferenceFontFamilyByValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.String, "urn:SourceCode/SmartForms/Font", Constants.BaseTypes.FontBaseType);
        }

        public TypeRef FindReferenceProcessByValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferenceTypeRefByValue(references, originalValue, "urn:SourceCode/Workflows", Constants.BaseTypes.ProcessBaseType);
        }

        /// <summary>
        /// Rebuilds a "process\activity" path after renames. The process part is updated from
        /// recorded Namespace changes on Activity TypeRefs, and the activity part is followed
        /// through Name changes under the new process's Activity namespace. For example,
        /// "P1\Approve" with activity namespaces moved from P1 to P2 and no activity rename gives
        /// "P2\Approve".
        /// </summary>
        public string FindReferenceProcessActivityValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            string result = null;

            if (!string.IsNullOrEmpty(originalValue))
            {
                // The path is split at the last backslash, the same way
                // FindReferenceProcessActivity splits it, so nested process names stay whole.
                string procName = originalValue.Substring(0, originalValue.LastIndexOf('\\'));
                string actName = originalValue.Substring(originalValue.LastIndexOf('\\') + 1);

                foreach (TypeRef item in references.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Activity", "urn:SourceCode/Workflow")))
                {
                    var changeinstruc = item.GetChanges().OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name == "Namespace");
                    // The process is matched on the ObjectName of the old namespace, and break
                    // stops at the first matching change, so later activity refs are not
                    // consulted.
                    if (changeinstruc != null && FormalNamespace.Parse((string)changeinstruc.OldValue).ObjectName == procName)
                    {
                        procName = FormalNamespace.Parse((string)changeinstruc.NewValue).ObjectName;
                        break;
                    }
                }

                var actNamespace = new FormalNamespace("urn:SourceCode/Workflows", procName, new FormalNamespaceAtom("Activity"));
                var actInheritTypeRef = new TypeRef("Activity", "urn:SourceCode/Workflow", null);

                TypeRef actRef = FindReferenceTypeRefByValue(references, actName, actNamespace.ToString(), actInheritTypeRef);
                if (actRef != null)
                {
                    // A renamed activity ref supplies the new name through its value; without one,
                    // the original activity name is kept.
                    actName = actRef.GetValue<string>();
                }

                // A null or empty originalValue skips this and returns null; otherwise the result
                // always has the "process\activity" shape.
                result = string.Format("{0}\\{1}", procName, actName);
            }

            _logger.LogDebugInfo(@"FormsFindReferences", "FindReferenceProcessActivityValue()",
                String.Format(Properties.Resources.LoggingItemReturnValue, result));
            return result;
        }

        public TypeRef FindReferenceWebWorkflowByValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferenceTypeRefByValue(references, originalValue, "urn:SourceCode/WebWorkflows", Constants.BaseTypes.WebWorkflowProcessBaseType);
        }

        public PropertyRef FindReferenceEnvironmentFieldByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/EnvironmentSettings/Fields");
        }

        public TypeRef FindReferenceThemeByValue(ModelItemSet<RefBase> references, string originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferenceTypeRefByValue(references, originalValue, "urn:SourceCode/SmartForms/Theme", Constants.BaseTypes.ThemeBaseType);
        }

        public PropertyRef FindReferenceStyleProfileByValue(ModelItemSet<RefBase> references, Guid originalValue)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindReferencePropertyRefByValue(references, originalValue, DataType.UniqueIdentifier, "urn:SourceCode/SmartForms/StyleProfile", Constants.BaseTypes.StyleProfileBaseType);
        }

        /// <summary>
        /// Translates a stored list-setting value to its renamed counterpart. For UniqueIdentifier
        /// settings the old value must parse to a non-empty Guid. An unparseable or empty Guid, or
        /// no match, returns itemValue unchanged.
        /// </summary>
        public string FindReferenceSharepoint2013ListSettingValue(ModelItemSet<RefBase> references, string itemName, string itemValue, DataType returnType)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (returnType == DataType.UniqueIdentifier)
            {
                Guid oldItemValue;
                if (Guid.TryParse(itemValue, out oldItemValue) && oldItemValue != Guid.Empty)
                {
                    PropertyRef listSettingRef = FindReferencePropertyRefByValue(references, oldItemValue, returnType, string.Format("{0}*", "urn:SourceCode/SharePoint/Items"), Constants.SharePoint2013.ListSettingItemTypeBase);
                    // A match is returned in "B" format, upper-cased: braces around the hyphenated
                    // hex digits, as in "{0A1B...}".
                    return listSettingRef != null ? listSettingRef.GetValue<Guid>().ToString("B").ToUpperInvariant() : itemValue;
                }
            }
            else
            {
                PropertyRef listSettingRef = FindReferencePropertyRefByValue(references, itemValue, returnType, string.Format("{0}*", "urn:SourceCode/SharePoint/Items"), Constants.SharePoint2013.ListSettingItemTypeBase);
                return listSettingRef != null ? listSettingRef.GetValue<string>() : itemValue;
            }

            return itemValue;
        }

        /// <summary>
        /// Same translation for field values, searching field-base refs under any namespace beneath
        /// urn:SourceCode/SharePoint/Items.
        /// </summary>
        public string FindReferenceSharepoint2013FieldValue(ModelItemSet<RefBase> references, string itemName, string itemValue, DataType returnType)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (returnType == DataType.UniqueIdentifier)
            {
                // Here Guid.Parse is used, so itemValue must be a valid GUID string or a
                // FormatException is thrown, and an empty Guid is still searched.
                PropertyRef oldRef = FindReferencePropertyRefByValue(references, Guid.Parse(itemValue), returnType, string.Format("{0}*", "urn:SourceCode/SharePoint/Items"), Constants.SharePoint2013.FieldItemTypeBase);
                return oldRef != null ? oldRef.GetValue<Guid>().ToString("B").ToUpperInvariant() : itemValue;
            }
            else
            {
                PropertyRef oldRef = FindReferencePropertyRefByValue(references, itemValue, returnType, string.Format("{0}*", "urn:SourceCode/SharePoint/Items"), Constants.SharePoint2013.FieldItemTypeBase);
                return oldRef != null ? oldRef.GetValue<string>() : itemValue;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Runs once, because the disposed flag makes repeated calls no-ops. Only a managed dispose
        /// (disposing true) disposes _unknownCache. The imported service references are cleared in
        /// both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_unknownCache != null)
                    {
                        _unknownCache.Dispose();
                    }
                }

                // Clearing the fields releases this instance's hold on the imported services; from
                // here on, the guarded members throw ObjectDisposedException.
                _queryContext = null;
                _logger = null;
                _formsSessionData = null;
                _unknownCache = null;
                _formsSessionCache = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Public dispose entry; GC.SuppressFinalize tells the runtime that no finalizer needs to
        /// run for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
