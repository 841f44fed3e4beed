/*
 * Holds the in-memory model built while generating an app. An app component groups the
 * SmartObjects, views and forms created for it. Settings and survey questions carry plain field
 * values, and ChildNode forms a simple named tree. AppSettingGroup and AccessRight each act as a
 * fixed set of choices identified by Guid, exposed through static getters and gathered in a static
 * Levels list. Every getter builds a new instance on each call, so two reads of the same choice
 * are separate objects and should be compared by Guid rather than by reference.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    class IntermediateAppComponent
    {
        public List<IntermediateSmartObject> IntermediateSmartObjects;

        public List<IntermediateView> IntermediateViews;

        public List<IntermediateForm> IntermediateForms;

        /// <summary>
        /// Both constructors end in Init, so the three lists are non-null right after construction;
        /// this one leaves AppComponentType at the enum's default value.
        /// </summary>
        public IntermediateAppComponent()
        {
            Init();
        }

        public IntermediateAppComponent(AppComponentType appComponentType)
        {
            this.AppComponentType = appComponentType;

            Init();
        }

        /// <summary>
        /// Public, so calling it again replaces all three lists with empty ones and drops anything
        /// already added to them.
        /// </summary>
        public void Init()
        {
            this.IntermediateSmartObjects = new List<IntermediateSmartObject>();

            this.IntermediateViews = new List<IntermediateView>();

            this.IntermediateForms = new List<IntermediateForm>();
        }

        public AppComponentType AppComponentType;
    }

    class IntermediateAppSetting
    {

        /// <summary>
        /// Null here means no group was assigned; the getter below substitutes General in that
        /// case.
        /// </summary>
        private AppSettingGroup _appSettingGroup = null; 

        public System.Guid Guid;

        public int SortBy;

        public string Title;

        public string Value;

        public string Detail;

        internal AppSettingGroup AppSettingGroup
        {
            get
            {
                // Each read with no stored group returns a new General instance rather than a
                // shared one, so compare groups by their Guid.
                return _appSettingGroup ?? AppSettingGroup.General;
            }
            set { _appSettingGroup = value; }
        }


        public AppSettingType AppSettingType;

    }

    class IntermediateSurveyQuestion
    {
        public System.Guid id;

        public int index;

        public string title;

        public string description;

        public SmartObjectDataType k2Type;

        public SurveyControlType subType;

        public bool isRequired;

        public bool otherRequired;

        public List<XmlValue> options;

        public List<XmlValue> details;
    }

    /// <summary>
    /// Enumerating a node yields only its direct Children, not the node itself and not deeper
    /// descendants.
    /// </summary>
    class ChildNode : System.Collections.IEnumerable
    {

        /// <summary>
        /// Parent is not set here; linking a child back to its parent is left to the code that adds
        /// it to Children.
        /// </summary>
        public ChildNode(string nodeName)
        {
            this.Name = nodeName;

            Children = new List<ChildNode>();

        }

        public string Name = string.Empty;
        public ChildNode Parent;
        public List<ChildNode> Children;

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.Children.GetEnumerator();
        }

        /// <summary>
        /// The explicit interface implementation forwards to the public GetEnumerator, so both
        /// paths enumerate the same Children list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

    class AppSettingGroup
    {
        /// <summary>
        /// Private, so the only instances are the ones built by the three static getters below.
        /// </summary>
        AppSettingGroup(System.Guid guid)
        {
            this.Guid = guid;
        }
        

        internal System.Guid Guid { get; set; }

        internal static AppSettingGroup General
        {
            get
            {
                return new AppSettingGroup(new System.Guid("5648695e-104b-40ad-9062-d522a05d2901"));
            }
        }

        internal static AppSettingGroup TitleAndDetail
        {
            get
            {
                return new AppSettingGroup(new System.Guid("2c66f6b1-3e06-4649-8956-ad4f4f5d38fa"));
            }
        }

        internal static AppSettingGroup AppHost
        {
            get
            {
                return new AppSettingGroup(new System.Guid("a9ac9a0d-74ff-459d-8b19-ee687d721154"));
            }
        }

        /// <summary>
        /// Built once during type initialization from the getters, so its entries are distinct
        /// objects from those returned by later getter calls; match entries on Guid.
        /// </summary>
        internal static List<AppSettingGroup> Levels = new List<AppSettingGroup>()
            {
                General,
                TitleAndDetail,
                AppHost,
        };

    }
    class AccessRight
    {
        /// <summary>
        /// The private constructor limits AccessRight to the six predefined levels below, each
        /// built anew on every getter call.
        /// </summary>
        private AccessRight(int sortBy, string title, System.Guid guid, string description)
        {
            this.Guid = guid;
            this.SortBy = sortBy;
            this.Description = description;
            this.Title = title;
        }
        
        public System.Guid Guid{ get; set; }
        public int SortBy{ get; set; }
        public string Description{get; set;}
        public string Title{get; set;}

        public static AccessRight FullControl
        {
            get
            {
                return new AccessRight(
                    sortBy: 1,
                    title: "Full Control",
                    guid: new System.Guid("23c2affa-840b-4368-9b0a-7788e9d10ff3"),
                    description: "Users will be able to view, create, update and delete records"
                    );
            }
        }
        public static AccessRight Update
        {
            get
            {
                return new AccessRight(
                    sortBy: 2,
                    title: "Update",
                    guid: new System.Guid("8a293d4a-b160-4683-89e3-98476dad5705"),
                    description: "Users will be able to view, create and update records"
                    );
            }
        }

        public static AccessRight Create
        {
            get
            {
                return new AccessRight(
                    sortBy: 3,
                    title: "Create",
                    guid: new System.Guid("13ec8c6f-7641-48b8-894f-ab67ed07caf5"),
                    description: "Users will be able to view and create records"
                    );
            }
        }

        public static AccessRight View
        {
            get
            {
                return new AccessRight(
                    sortBy: 4,
                    title: "View",
                    guid: new System.Guid("23057f93-d289-47fd-89b6-8097c2af229d"),
                    description: "Users will only be able to view records"
                    );
            }
        }

        public static AccessRight UserSpecific
        {
            get
            {
                return new AccessRight(
                    sortBy: 5,
                    title: "User Specific",
                    guid: new System.Guid("9590694f-61c3-4b78-bb7e-f27437734b7a"),
                    description: "Only users with explicitly configured action rights will have access to the list"
                    );
            }
        }

        public static AccessRight Denied
        {
            get
            {
                return new AccessRight(
                    sortBy: 6,
                    title: "Denied",
                    guid: new System.Guid("0887b0d4-cc4a-4675-af31-ab98ec6246f4"),
                    description: "No user will be able to access the list"
                    );
            }
        }

        /// <summary>
        /// Ordered from widest access to none, matching SortBy 1 through 6; like the getters, each
        /// element is its own instance, so look levels up by Guid.
        /// </summary>
        public static List<AccessRight> Levels = new List<AccessRight>()
        {
            FullControl,
            Update,
            Create,
            View,
            UserSpecific,
            Denied

        };
    }
}
