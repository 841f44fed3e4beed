// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Plain properties read by name through GetProperty, and child objects such as RootFolder,
    /// Fields and Views come through GetChild. Editable settings write back through SetProperty.
    /// GetItems, GetItemById and AddItem each return a new object through Method, Recycle returns a
    /// Guid result, and Update and DeleteObject return nothing.
    /// </summary>
    public class List : SecurableObject
    {
        public List(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public int BaseTemplate => GetProperty<int>(nameof(BaseTemplate));
        public BaseType BaseType => GetProperty<BaseType>(nameof(BaseType));
        public bool AllowContentTypes => GetProperty<bool>(nameof(AllowContentTypes));
        public DateTime Created => GetProperty<DateTime>(nameof(Created));
        public bool ContentTypesEnabled { get { return GetProperty<bool>(nameof(ContentTypesEnabled)); } set { SetProperty(nameof(ContentTypesEnabled), value); } }
        public string DefaultDisplayFormUrl { get { return GetProperty<string>(nameof(DefaultDisplayFormUrl)); } set { SetProperty(nameof(DefaultDisplayFormUrl), value); } }
        public string DefaultEditFormUrl { get { return GetProperty<string>(nameof(DefaultEditFormUrl)); } set { SetProperty(nameof(DefaultEditFormUrl), value); } }
        public string DefaultNewFormUrl { get { return GetProperty<string>(nameof(DefaultNewFormUrl)); } set { SetProperty(nameof(DefaultNewFormUrl), value); } }
        public string DefaultViewUrl => GetProperty<string>(nameof(DefaultViewUrl));
        public string DocumentTemplateUrl { get { return GetProperty<string>(nameof(DocumentTemplateUrl)); } set { SetProperty(nameof(DocumentTemplateUrl), value); } }
        public DraftVisibilityType DraftVersionVisibility { get { return GetProperty<DraftVisibilityType>(nameof(DraftVersionVisibility)); } set { SetProperty(nameof(DraftVersionVisibility), value); } }
        public bool EnableAttachments { get { return GetProperty<bool>(nameof(EnableAttachments)); } set { SetProperty(nameof(EnableAttachments), value); } }
        public bool EnableFolderCreation { get { return GetProperty<bool>(nameof(EnableFolderCreation)); } set { SetProperty(nameof(EnableFolderCreation), value); } }
        public bool EnableMinorVersions { get { return GetProperty<bool>(nameof(EnableMinorVersions)); } set { SetProperty(nameof(EnableMinorVersions), value); } }
        public bool EnableModeration { get { return GetProperty<bool>(nameof(EnableModeration)); } set { SetProperty(nameof(EnableModeration), value); } }
        public bool EnableVersioning { get { return GetProperty<bool>(nameof(EnableVersioning)); } set { SetProperty(nameof(EnableVersioning), value); } }
        public string EntityTypeName => GetProperty<string>(nameof(EntityTypeName));
        public bool ForceCheckout { get { return GetProperty<bool>(nameof(ForceCheckout)); } set { SetProperty(nameof(ForceCheckout), value); } }
        public bool HasExternalDataSource => GetProperty<bool>(nameof(HasExternalDataSource));
        public ListDataSource DataSource => GetProperty<ListDataSource>(nameof(DataSource));
        public bool IsSiteAssetsLibrary => GetProperty<bool>(nameof(IsSiteAssetsLibrary));
        public string ImageUrl => GetProperty<string>(nameof(ImageUrl));
        public bool Hidden { get { return GetProperty<bool>(nameof(Hidden)); } set { SetProperty(nameof(Hidden), value); } }
        public bool IsApplicationList => GetProperty<bool>(nameof(IsApplicationList));
        public bool IsCatalog => GetProperty<bool>(nameof(IsCatalog));
        public int ItemCount => GetProperty<int>(nameof(ItemCount));
        public DateTime LastItemDeletedDate => GetProperty<DateTime>(nameof(LastItemDeletedDate));
        public DateTime LastItemModifiedDate => GetProperty<DateTime>(nameof(LastItemModifiedDate));
        public bool MultipleDataList => GetProperty<bool>(nameof(MultipleDataList));
        public bool NoCrawl { get { return GetProperty<bool>(nameof(NoCrawl)); } set { SetProperty(nameof(NoCrawl), value); } }
        public bool OnQuickLaunch { get { return GetProperty<bool>(nameof(OnQuickLaunch)); } set { SetProperty(nameof(OnQuickLaunch), value); } }
        public string ParentWebUrl => GetProperty<string>(nameof(ParentWebUrl));
        public string SchemaXml => GetProperty<string>(nameof(SchemaXml));
        public Guid TemplateFeatureId => GetProperty<Guid>(nameof(TemplateFeatureId));
        public Guid DefaultContentApprovalWorkflowId => GetProperty<Guid>(nameof(DefaultContentApprovalWorkflowId));
        public Web ParentWeb => GetChild<Web>(nameof(ParentWeb));
        public Workflow.WorkflowAssociationCollection WorkflowAssociations => GetChild<Workflow.WorkflowAssociationCollection>(nameof(WorkflowAssociations));
        public Folder RootFolder => GetChild<Folder>(nameof(RootFolder));
        public FieldCollection Fields => GetChild<FieldCollection>(nameof(Fields));
        public ContentTypeCollection ContentTypes => GetChild<ContentTypeCollection>(nameof(ContentTypes));
        public EventReceiverDefinitionCollection EventReceivers => GetChild<EventReceiverDefinitionCollection>(nameof(EventReceivers));
        public ViewCollection Views => GetChild<ViewCollection>(nameof(Views));
        public ListItemCollection GetItems(CamlQuery query) => Method<ListItemCollection>("GetItems", query);
        public ListItem GetItemById(int id) => Method<ListItem>("GetItemById", id);
        public ListItem AddItem(ListItemCreationInformation parameters) => Method<ListItem>("AddItem", parameters);
        public ClientResult<Guid> Recycle() => InvokeResult<Guid>("Recycle");
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
    }
}
