using System;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
    public class SimpleRuleFieldPartResolver : RuntimeDataResolverBase
    {
        #region Properties (1) 

        public override string Id
        {
            get
            {
                return "1213E0EE-6A9B-492e-944B-4DC0E7EC59EE";
            }
        }

        #endregion Properties

        /// <summary>
        /// Returns a boolean value from a legacy rule field.  This is only here 
		/// for backwards compatibility with legacy processes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override object OnGetValue(string data)
        {
            // Resolves data through the resolver manager, then coerces the result with
            // Convert.ToBoolean, which throws on text other than "true" or "false".
            bool retval = Convert.ToBoolean(ResolverManager.GetValue(data));
            return retval;
        }
    }
}
