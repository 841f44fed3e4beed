/*
 * Keeps one service name in a static field, so every Service instance and caller shares the same
 * value.
 */
namespace SourceCode.Install.Common.ConfigClasses
{
	class Service
	{

        private static string _serviceName;

        public static string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        public Service()
        {

        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        static bool GetServiceInfo()
        {
            return true;
        }

        
    }
}
