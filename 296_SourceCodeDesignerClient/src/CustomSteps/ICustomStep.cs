/*
 * Custom step metadata: name, description, toolbox location, the service type, object and method
 * it calls, an icon and an activation flag.
 */
namespace SourceCode.Designer.Client.CustomSteps
{
    public interface ICustomStep
    {
         string Name { get; set; }
         string Description { get; set; }
         string ToolboxPath { get; set; }
         string ServiceType { get; set; }
         string ServiceObject { get; set; }
         string ServiceMethod { get; set; }
         byte[] Icon { get; set; }
         bool Activated { get; set; }
    }
}
