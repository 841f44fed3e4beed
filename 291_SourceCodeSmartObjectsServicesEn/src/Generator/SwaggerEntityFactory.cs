/*
 * Supplies the entity template with one SwaggerEntityFacade per entry of a schema-to-name map,
 * addressed by position.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Swagger Entity Factory
    /// </summary>
    public class SwaggerEntityFactory : IEntityFactory
    {
        readonly IReadOnlyDictionary<SwaggerSchema, string> _nameMap;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nameMap"></param>
        public SwaggerEntityFactory(IReadOnlyDictionary<SwaggerSchema, string> nameMap)
        {
            // NameCount is captured once here, so Create accepts indexes 0 to NameCount - 1 of
            // this map.
            _nameMap = nameMap ?? throw new ArgumentNullException(nameof(nameMap));
            NameCount = nameMap.Count;
        }

        /// <inheritdoc />
        public EntityFacade Create(int index)
        {
            // A new facade is built on every call, and an invalid index throws from its
            // constructor.
            return new SwaggerEntityFacade(_nameMap, index);
        }

        public int NameCount { get; private set; }
    }
}
