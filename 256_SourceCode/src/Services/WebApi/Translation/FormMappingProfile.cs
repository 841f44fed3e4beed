/*
 * Registers AutoMapper mappings that turn form management objects into the web API's form,
 * parameter and state models.
 */
using AutoMapper;

using SourceCode.Forms.Management;
using SourceCode.Services.WebApi.Models;
using SourceCode.Services.WebApi.Services;

namespace SourceCode.Services.WebApi.Translation
{
	public class FormMappingProfile : Profile
	{
		public override string ProfileName => "FormMappingProfile";

		protected override void Configure()
		{
			// Form.Id comes from Guid, Url from the IRetrieveRuntimeUrl resolver, and ModifiedDate
			// is converted to UTC; other members match by name.
			Mapper.CreateMap<FormInfo, Form>()
				.ForMember(x => x.Id, o => o.MapFrom(s => s.Guid))
				.ForMember(x => x.Url, o => o.ResolveUsing<IRetrieveRuntimeUrl>())
				.ForMember(x => x.ModifiedDate, o => o.MapFrom(s => s.ModifiedDate.ToUniversalTime()));
			// Form and view parameters both map onto the same Parameter model.
			Mapper.CreateMap<FormParameter, Parameter>();
			Mapper.CreateMap<ViewParameter, Parameter>();
			Mapper.CreateMap<State, FormState>();
		}
	}
}
