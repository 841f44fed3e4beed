namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingMappingFactory"/> exports: generates model items from a Mapping and applies changes back.</summary>
    public interface IEventingMappingFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.Mapping>
    {
    }
}
