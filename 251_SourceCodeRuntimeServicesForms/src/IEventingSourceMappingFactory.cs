namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingSourceMappingFactory"/> exports: generates model items from a SourceMapping and applies changes back.</summary>
    internal interface IEventingSourceMappingFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.SourceMapping>
    {
    }
}
