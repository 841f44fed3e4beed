/*
 * Keeps one component name in static state, so every caller reads and overwrites the same value.
 */
namespace SourceCode.Install.Common.ConfigClasses
{
    class Component
    {
        private static string _componentName;

        public static string ComponentName
        {
            get { return _componentName; }
            set { _componentName = value; }
        }

        public Component()
        {

        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        static bool GetComponentInfo()
        {
            return true;
        }
    }
}
