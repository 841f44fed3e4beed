using System;

namespace SourceCode.ServiceObjectModel.Core.Runtime
{
	/// <summary>
	/// Essential enhancements used by the Service Object Broker to optimize Service Object execution
	/// </summary>
	public class ServiceObjectModelInvokeEnhancements
	{
		#region Startup
		public ServiceObjectModelInvokeEnhancements()
		{
		}
		#endregion

		#region Nested Types
		public class Excluded
		{
			public Excluded(){}

			/// <summary>
			/// Exact, case-sensitive match. A null array or a null name gives false.
			/// </summary>
			public static bool Find(String[] strArray, String Name)
			{
				if (strArray != null && Name != null)
				{
					foreach (String strValue in strArray)
					{
						if (strValue == Name)
						{
							return true;
						}
					}
				}
				return false;
			}			
		}
		#endregion
	}
}
