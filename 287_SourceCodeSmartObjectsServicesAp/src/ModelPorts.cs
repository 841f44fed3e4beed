/*
 * Groups four nested enums, one per side of a shape, each naming three ports valued 0 to 2.
 * Because they are nested in a static class, code names them as ModelPorts.Top or imports them
 * with using static, as the generation enums file does.
 */
namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Enumeration of ModelPort types
    /// </summary>
    public static class ModelPorts
    {
        #region enumerations
        public enum Top
        {
            topPorts_0,
            topPorts_1,
            topPorts_2
        }
        public enum Right
        {
            rightPorts_0,
            rightPorts_1,
            rightPorts_2
        }
        public enum Bottom
        {
            bottomPorts_0,
            bottomPorts_1,
            bottomPorts_2
        }
        public enum Left
        {
            leftPorts_0,
            leftPorts_1,
            leftPorts_2
        }

        #endregion enumerations
    }
}
