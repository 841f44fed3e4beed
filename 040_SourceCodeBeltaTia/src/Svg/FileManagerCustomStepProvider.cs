using System;
using System.Collections.Generic;
using SourceCode.Designer.Client.CustomSteps;
using SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// The SCDesignerClient does not have a class constructor that takes a ServiceConfiguration param, it can either query the default servicecomfiguration, or databse servicecomfiguration.
    /// This class circumvents that problem
    /// </summary>
    internal class FileManagerCustomStepProvider : ICustomStepProvider
    {
        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host"></param>
        /// <param name="designerClient"></param>
        public FileManagerCustomStepProvider(string host, IDesignerClient designerClient)
        {
            _host = host;
            _designerClient = designerClient;
        }
        #endregion	
        #region public methods

        /// <summary>
        /// Does not work for this instance
        /// </summary>
        /// <param name="toolboxPath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public ICustomStep GetCustomStep(string toolboxPath, string name)
        {
            // Only the full list is supported; callers must use GetCustomSteps.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calls the DesignerClient ExecuteFrameworkMethod API directly, which works for this instance
        /// </summary>
        /// <param name="toolboxPath"></param>
        /// <returns></returns>
        public IEnumerable<ICustomStep> GetCustomSteps(string toolboxPath = null)
        {
            // The method takes one argument, null, and toolboxPath is not passed on, so every
            // custom step is returned.
            IFrameworkMethodInfo info = new FrameworkMethodInfo(new object[] { null })
            {
                Host = _host,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.CustomSteps,
                Method = FrameworkMethodInfoConstants.Method.GetCustomSteps,
            };

            // The designer client must also implement IFrameworkConfig, otherwise the cast throws
            // InvalidCastException, as does a result that is not a sequence of ICustomStep.
            object customSteps = ((IFrameworkConfig)_designerClient).ExecuteFrameworkMethod(info);
            return (IEnumerable<ICustomStep>)customSteps;
        }
        #endregion
        #region private variables

        private string _host;
        private IDesignerClient _designerClient;
        #endregion

    }
}
