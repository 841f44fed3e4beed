/*
 * Public enum of three values with implicit numbers, from Entity at 0 through Complex at 2.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.OData.Enums
{
    public enum ODataServiceObjectType
    {
        Entity,

        ServiceOperation,

        Complex
    }
}
