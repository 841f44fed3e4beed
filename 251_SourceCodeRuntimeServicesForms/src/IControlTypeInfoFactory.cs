namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ControlTypeInfoFactory"/> exports: generates model items from a ControlTypeInfo and applies changes back.</summary>
    public interface IControlTypeInfoFactory : IBaseFactory<SourceCode.Forms.Management.ControlTypeInfo>
    {
    }
}
