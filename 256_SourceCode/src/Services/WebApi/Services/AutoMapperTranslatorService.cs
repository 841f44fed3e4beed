using AutoMapper;
using SourceCode.Client;

namespace SourceCode.Services.WebApi.Services
{
    /// <summary>
    /// Translates the clients' objects into the API's models, and back, through the mapper that the
    /// application start configured with the API's mapping profiles.
    /// </summary>
    public class AutoMapperTranslatorService : ITranslatorService
    {
        private readonly IMapper _mapper;

        public AutoMapperTranslatorService(IMapper mapper)
        {
            _mapper = mapper;
        }

        public TDest Translate<TSource, TDest>(TSource source)
        {
            return _mapper.Map<TSource, TDest>(source);
        }

        /// <summary>
        /// Maps onto the given destination and returns it.
        /// </summary>
        public TDest Translate<TSource, TDest>(TSource source, TDest destination)
        {
            return _mapper.Map(source, destination);
        }
    }
}
