/*
 * Declares the shared enumerations the app generator works with: association and CRUDL kinds, app
 * types and components, categories, forms, framework pieces, rules, workflow options, system
 * variables, SmartObject data sources and types, survey controls, and view kinds. No member sets
 * an explicit value, so every enum numbers its members from 0 in declaration order. Reordering or
 * inserting a member shifts the numbers of all that follow, which matters wherever a value is
 * saved or compared as an integer. Several enums start with None, so an uninitialized field of
 * that type reads as None.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.WebDesigner.Management;
using SourceCode.SmartObjects.Services.AppWizard.Workflow;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using Newtonsoft.Json;
using static SourceCode.SmartObjects.Services.AppWizard.ModelPorts;
using Environment = System.Environment;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    #region Enumerations

    public enum AssociationType //Do not move from here as this is used throughout AppGen code.
    {
        Child,
        Lookup
    }

    /// <summary>
    /// Create is 0 and List is 4, so a CRUDL field left unassigned reads as Create.
    /// </summary>
    public enum CRUDL //Do not move from here as this is used throughout AppGen code.
    {
        Create,
        Read,
        Update,
        Delete,
        List
    }

    /// <summary>
    /// Internal, so only this assembly can name it; its thirteen members run from AppPrimary at 0
    /// to AppSurveyOwner at 12.
    /// </summary>
    internal enum AppComponentType
    {
        AppPrimary,
        AppReference,
        AppSetting,
        AppComment,
        AppAttachment,
        AppSecondary,
        AppLookup,
        AppAdministrator,
        AppFramework,
        AppWorkflow,
        AppDelete,
        AppSurveyParticipant,
        AppSurveyOwner
    }

    internal enum AppSettingType
    {
        FormTitleAndDetail,
        AppSettingGeneric,
        AppSettingSpecific,
        WorkflowForm
    }

    internal enum AppType
    {
        DataApproval,
        Survey,
        List,
        DocumentContent,
        TEST
    }

    internal enum CategoryType
    {
        SmartObjects,
        Forms,
        Views,
        Administration,
        Owner,
        Participant
    }

    /// <summary>
    /// Seventeen members run from None at 0 through Framework at 16, so a form type that was never
    /// set compares equal to None.
    /// </summary>
    public enum FormType
    {
        None,
        Update,
        ReadOnly,
        Report,
        AppOverview,
        Landing,
        Submit,
        Delete,
        Administration,
        Registration,
        ReviewApproval,
        ReviewQuery,
        ReadOnlyComment,
        ReadOnlyAttachment,
        Lookup,
        Redirect,
        Framework
    }

    /// <summary>
    /// WorkflowReport is 1 and AppWizardAppSetting is 25; adding a member above
    /// WorkspaceNavigationLink renumbers it and the four members after it.
    /// </summary>
    public enum FrameworkType
    {
        None,
        WorkflowReport,
        ActionBarSubmit,
        ActionBarReview,
        FormHeaderThin,
        FormFooter,
        FormHeaderFull,
        DeploymentMessage,
        FormInfo,
        LaunchNotification,
        AppsFavorite,
        NotificationMessageDetail,
        CSVExport,
        PostSubmit,
        DeployConfig,
        FormBehaviour,
        NavigationBar,
        StatusBar,
        AppSettingGroup,
        RegisteredApplication,
        RegisteredApplicationForm,
        
        WorkspaceNavigationLink,
        WorkspaceNavigationScheme,
        WorkspaceNavigationLinkStyle,
        WorkspaceNavigationTargetType,
        AppWizardAppSetting
    }

    public enum RuleType
    {
        Form,
        View
    }

    /// <summary>
    /// AddedDeleted is 0, so an unset value reads as AddedDeleted.
    /// </summary>
    internal enum StartWorkflowOn
    {
        AddedDeleted,
        Added,
        Deleted
    }

    /// <summary>
    /// Hide is 0, so a default PendingRecords value is Hide rather than Show.
    /// </summary>
    internal enum PendingRecords
    {
        Hide,
        Show
    }

    public enum SystemVariable
    {
        CurrentUserFQN,
        CurrentUserDisplayName,
        CurrentDate,
        CurrentUserEmail
    }

    public enum SmartObjectDataSource
    {
        New,
        Existing
    }

    /// <summary>
    /// Four members carry a DescriptionAttribute with a readable label, which can only be read by
    /// reflecting over the enum field. The rest carry none, and ToString still returns the bare
    /// member name, for example Memo rather than its label.
    /// </summary>
    public enum SmartObjectDataType
    {
        AutoGUID,
        Autonumber,
        Date,
        [System.ComponentModel.Description("Date and Time")]
        DateTime,
        Decimal,
        File,
        Guid,
        HyperLink,
        Image,
        [System.ComponentModel.Description("Multiple Lines of Text")]
        Memo,
        Number,
        [System.ComponentModel.Description("Single Line of Text")]
        Text,
        Time,
        XML,
        [System.ComponentModel.Description("Yes/No")]
        YesNo,
    }

    /// <summary>
    /// Every member except None carries a DescriptionAttribute label; None is 0 and is the default.
    /// </summary>
    internal enum SurveyControlType
    {
        None,
        [System.ComponentModel.Description("Star Rating")]
        RatingStar,
        [System.ComponentModel.Description("Satisfaction Rating")]
        RatingSatisfaction,
        [System.ComponentModel.Description("Low High Rating")]
        RatingHighLow,
        [System.ComponentModel.Description("Select All That Apply (Horizontal list)")]
        AllHorizontal,
        [System.ComponentModel.Description("Select All That Apply (Vertical list)")]
        AllVertical,
        [System.ComponentModel.Description("Select a Single Value (Horizontal list)")]
        SingleHorizontal,
        [System.ComponentModel.Description("Select a Single Value (Vertical list)")]
        SingleVertical,
        [System.ComponentModel.Description("Select a Single Value (Dropdown list)")]
        SingleDropDown

    }

    internal enum WorkflowStepType
    {
        Runtime,
        DesignTime
    }

    internal enum WorkflowType
    {
        None,
        OneStep,
        TwoStep,
        OneStepRework,
        TwoStepRework,
        Survey
    }

    /// <summary>
    /// View kinds run from None at 0 to Framework at 5; ViewSubType below also starts at None and
    /// ends with ListLandingDraft at 11.
    /// </summary>
    public enum ViewType
    {
        None,
        Item,
        ItemReadonly,
        ListReadonly,
        ListEditable,
        Framework
    }

    public enum ViewSubType
    {
        None,
        Lookup,
        WorkflowStep,
        Comment,
        ItemStandard,
        ItemPrimary,
        ItemStandardReadOnly,
        ItemDelete,
        ListStandard,
        ListStandardReadOnly,
        ListLanding,
        ListLandingDraft
    }

    /// <summary>
    /// Internal; Standard is 0 and Draft is 3.
    /// </summary>
    internal enum ListViewType
    {
        Standard,
        ReadOnly,
        Editable,
        Draft
    }
    #endregion Enumerations
}
