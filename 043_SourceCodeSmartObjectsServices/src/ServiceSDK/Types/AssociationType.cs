/*
 * Four association cardinalities, OneToOne to ManyToMany, numbered 0 to 3 in order.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
    public enum AssociationType
    {
        OneToOne,
        OneToMany,
        ManyToOne,
        ManyToMany
    }
}
