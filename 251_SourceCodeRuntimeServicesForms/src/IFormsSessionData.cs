/*
 * Describes a forms session: its server connection, a settable MergeProvider and a custom control
 * factory. It supplies display-name helpers for rules, actions, handlers and conditions. It also
 * groups get, existence-check, deploy and undo-check-out operations for control types, fonts,
 * forms, images, themes, style profiles, validation patterns and views. Forms, views and style
 * profiles can be addressed by Guid or by name, and full form and view objects also need a
 * version. The session is IDisposable, so its owner must dispose it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using FormsAuthoring = SourceCode.Forms.Authoring;
using FormsManagement = SourceCode.Forms.Management;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using ValidationPattern = SourceCode.Forms.Management.ValidationPattern;

namespace SourceCode.Runtime.Services.Forms
{
    public interface IFormsSessionData : IDisposable
    {
        SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection SessionConnection { get; }
        /// <summary>
        /// MergeProvider is the only settable property; the connection and the control factory are
        /// get-only.
        /// </summary>
        MergeProvider MergeProvider { get; set; }
        ICustomControlFactory CustomControlFactory { get; }

        string GetRuleDisplayName(Event eventitem, bool includeStateName);
        string GetActionDisplayName(Action action);
        string GetHandlerDisplayName(Handler handler);
        string GetConditionDisplayName(Condition condition);
        /// <summary>
        /// Handlers and actions have both a short and a full display-name method. Events and
        /// conditions have one method each, and the event one takes an includeStateName flag.
        /// </summary>
        string GetHandlerFullDisplayName(Handler handler);
        string GetActionFullDisplayName(Action action);
        bool IsViewSystemMethod(string methodName);
        void PostDeploymentValidation(List<Context> contexts);

        // Control Types //
        FileInfoCollection GetControlTypeFileInfoCollection(ControlTypeInfo controlType);
        ControlTypeInfo GetControlType(string name);
        IEnumerable<ControlTypeInfo> GetControlTypes();
        bool IsControlTypesCached();
        FormsManagement.ControlTypeExplorer GetControlTypeExplorer();
        void DeployControlType(ControlTypeInfo controlType, FileInfoCollection files);
        bool HasControlDeploymentRights();

        // Fonts //
        IEnumerable<Font> GetFonts();
        void DeployFont(Font font);

        // Forms //
        IEnumerable<FormInfo> GetForms(FormsManagement.Filters.Criteria criteria);
        FormInfo GetFormInfo(Guid guid);
        FormInfo GetFormInfo(string name);
        Form GetForm(string name, int version);
        Form GetForm(Guid guid, int version);
        /// <summary>
        /// Takes a Guid, a name and a version together and returns the definition as a string
        /// rather than a Form. GetViewDefinition has the same shape.
        /// </summary>
        string GetFormDefinition(Guid guid, string name, int version);
        /// <summary>
        /// skipReferenceValidation defaults to true, so a caller must pass false explicitly to
        /// change it. DeployView and DeployStyleProfile use the same default.
        /// </summary>
        void DeployForm(Form form, bool checkIn, bool skipReferenceValidation = true);
        bool CheckFormExists(Guid guid);
        bool CheckFormExists(string name);
        /// <summary>
        /// Takes a batch of form Guids rather than a single one; UndoViewsCheckOut does the same
        /// for views.
        /// </summary>
        void UndoFormsCheckOut(IEnumerable<Guid> forms);

        // Images //
        Image GetImage(long id);
        Image GetImage(string name);
        Image GetImage(int checkSum);
        /// <summary>
        /// Every parameter is optional. id and checkSum are nullable and name defaults to null,
        /// while includeImage and includeImageCheckSum both default to false.
        /// </summary>
        IEnumerable<Image> GetImages(
            long? id = null,
            string name = null,
            int? checkSum = null,
            bool includeImage = false,
            bool includeImageCheckSum = false);
        void SaveImage(Image image);

        // Themes //
        IEnumerable<FormsManagement.Theme> GetThemes();

        // StyleProfiles //
        IEnumerable<StyleProfileInfo> GetStyleProfiles();
        StyleProfileInfo GetStyleProfileInfo(Guid guid);
        StyleProfileInfo GetStyleProfileInfo(string name);
        StyleProfile GetStyleProfile(string name);
        bool CheckStyleProfileExists(string name);
        void DeployStyleProfile(StyleProfile styleProfile, bool checkIn, bool skipReferenceValidation = true);

        // Validation Patterns //
        void DeployValidationPattern(ValidationPattern validationPattern);
        IEnumerable<ValidationPattern> GetValidationPatterns();

        // Views //
        IEnumerable<ViewInfo> GetViews(FormsManagement.Filters.Criteria criteria);
        ViewInfo GetViewInfo(Guid guid);
        ViewInfo GetViewInfo(string name);
        View GetView(string name, int version);
        View GetView(Guid guid, int version);
        string GetViewDefinition(Guid guid, string name, int version);
        void DeployView(View view, bool checkIn, bool skipReferenceValidation = true);
        bool CheckViewExists(Guid guid);
        bool CheckViewExists(string name);
        void UndoViewsCheckOut(IEnumerable<Guid> views);
    }
}
