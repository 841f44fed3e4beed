using System;

namespace SourceCode
{
    /// <summary>
    /// Flags combine, e.g. Abstract | Deployable is 5.
    /// </summary>
    [Flags]
    public enum ComplexTypeFlags : long
    {
        None = 0,
        Abstract = 1,
        System = 2,
        Deployable = 4,
        Dynamic = 8,
        BindInstances = 16,
        Instantiable = 32,
        Structure = 64,
        Type = 128,
        Generic = 256,
        /// <summary>
        /// The type's events are implied by its members rather than declared.
        /// </summary>
        EventsImplicit = 512,
        /// <summary>
        /// Other items use the type by reference rather than by a copy of it.
        /// </summary>
        IsByRef = 1024,
        /// <summary>
        /// The type stands for a runtime service's kind of item rather than an item.
        /// </summary>
        Service = 2048,
        /// <summary>
        /// Items of the type are packaged and deployed; Serialize and Include are its other names.
        /// </summary>
        Serializable = 4096,
        Serialize = Serializable,
        Include = Serializable,
        /// <summary>
        /// The item came from a signed package, so it may be deployed into the system namespaces.
        /// </summary>
        DeployAsSystem = 8192,
        /// <summary>
        /// The type is a package of processes.
        /// </summary>
        ProcessPackage = 16384,
        /// <summary>
        /// The item stands in the model for one outside it, which the model only refers to.
        /// </summary>
        External = 32768,
        /// <summary>
        /// The type is offered to every session, as the base types of a runtime service are.
        /// </summary>
        IsPublic = 65536,
        /// <summary>
        /// The type belongs to the runtime service that declares it, as the service types of the
        /// SmartObjects runtime service do.
        /// </summary>
        IsLocal = 131072,
        /// <summary>
        /// The type is not deployed with the package.
        /// </summary>
        NotDeployable = 262144,
        /// <summary>
        /// The item replaces the one it stands for outside the model.
        /// </summary>
        Replace = 524288,
        /// <summary>
        /// The type is a service instance, which runs as system when ExecuteAsSystem is set.
        /// </summary>
        ServiceInstance = 1048576,
        ExecuteAsSystem = 2097152,
        /// <summary>
        /// The type is a routing token, a category or a deployment server type.
        /// </summary>
        RoutingToken = 4194304,
        Category = 8388608,
        DeployServer = 16777216,
        // The names and markings of the SharePoint runtime services (part 260).
        IsDynamic = Dynamic,
        IsStructureOnly = Structure,
        SPField = 0x2000000,
        ReadOnly = 0x4000000,
        Readonly = ReadOnly,
        IsReadOnly = ReadOnly,
        OverridesProperties = 0x8000000,
        CustomUI = 0x10000000,
        Root = 0x20000000,
        RootTypeDefinition = Root,
        // The marking the web designer runtime service (part 136) gives the process types it weaves.
        WeavesContents = 0x40000000,
        // The names the management controls (part 113) use, each with its own value.
        AllowCreate = 0x80000000L,
        AlwaysDeploy = 0x100000000L,
        CanExclude = 0x200000000L,
        DeployableArtifact = 0x400000000L,
        DeployableInGraph = 0x800000000L,
        DeployableItem = 0x1000000000L,
        Display = 0x2000000000L,
        Empty = 0x4000000000L,
        Entity = 0x8000000000L,
        IncludeByValue = 0x10000000000L,
        IsDeployable = 0x20000000000L,
        IsForm = 0x40000000000L,
        IsReferenceType = 0x80000000000L,
        LocalItem = 0x100000000000L,
        MultipleItems = 0x200000000000L,
        PackageByReference = 0x400000000000L,
        ProcessDataGroup = 0x800000000000L,
        ProvidesData = 0x1000000000000L,
        Published = 0x2000000000000L,
        Reference = 0x4000000000000L,
        Referenced = 0x8000000000000L,
        SmartObject = 0x10000000000000L,
        Static = 0x20000000000000L,
        // The names the forms runtime service (part 251) gives, each with its own value.
        IsSystem = System,
        IncludeInjectedTarget = 0x40000000000000,
        IsCustom = 0x80000000000000,
        KeyData = 0x100000000000000,
        Locked = 0x200000000000000,
        Runtime = 0x400000000000000,
        SystemDeployable = 0x800000000000000,
        Users = 0x1000000000000000,
        // The workflow deployment service (part 195) marks the process types that carry a definition.
        SupportsDefinition = 0x2000000000000000,
        // The deployment service (part 174): a service instance made for a session only.
        TemporaryServiceInstance = 0x4000000000000000,
    }
}
