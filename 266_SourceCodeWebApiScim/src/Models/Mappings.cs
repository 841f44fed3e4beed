/*
 * Registers AutoMapper maps that turn request models into domain SCIM models, and domain models
 * into response models. ApiProfile names each derived profile by its type name plus
 * ScimApiConstants.Version, so ScimProfile reports "ScimProfileV1".
 */
using System;
using AutoMapper;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Patching;
using static Newtonsoft.Json.JsonConvert;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <inheritdoc />
    public abstract class ApiProfile : Profile
    {
        /// <inheritdoc />
        public override string ProfileName => Name + ScimApiConstants.Version;

        /// <summary>
        /// Gets the name of this profile.
        /// </summary>
        protected string Name => GetType().Name;
    }

    /// <inheritdoc />
    public class ScimProfile : ApiProfile
    {
        /// <inheritdoc />
        public ScimProfile()
        {
            CreateMap<ScimMetadata, ScimResponseMetaData>();

            // ConstructUsing seeds the new member with Value and Reference from the request, and
            // AutoMapper then maps any remaining matching members by convention.
            CreateMap<ScimRequestMember, ScimMember>().ConstructUsing(x => new ScimMember { Value = x.Value, Reference = x.Reference });

            CreateMap<ScimRequestManager, ScimManager>().ConstructUsing(x => new ScimManager { Value = x.Value, Reference = x.Reference });

            CreateMap<ScimRequestEnterpriseUser, ScimEnterpriseUser>().ConstructUsing(x => new ScimEnterpriseUser { Manager = x.Manager });

            CreateMap<ScimUser, ScimUserResponse>();

            CreateMap<ScimGroup, ScimGroupResponse>();

            // Starting from an empty ScimUser lets members with matching names fill it; the group
            // and replace requests below follow the same pattern.
            CreateMap<ScimUserRequest, ScimUser>().ConstructUsing(x => new ScimUser());

            CreateMap<ScimGroupRequest, ScimGroup>().ConstructUsing(x => new ScimGroup());

            CreateMap<ScimReplaceUserRequest, ScimUser>().ConstructUsing(x => new ScimUser());

            CreateMap<ScimReplaceGroupRequest, ScimGroup>().ConstructUsing(x => new ScimGroup());

            CreateMap<ScimUserPatchRequest, ScimUserPatch>();

            CreateMap<ScimGroupPatchRequest, ScimGroupPatch>();
        }
    }
}
