using System;

namespace SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators
{
	/// <summary>
	/// This class is used for evaluating if an object(typecast to string) is null. 
	/// </summary>
	public class NullEvaluator : EvaluatorBase
	{	 				
		/// <summary>
		/// Holds no state, so any instance behaves the same.
		/// </summary>
		public NullEvaluator(){}		
		
		/// <summary>
		/// Evaluates whether an object is null.
		/// </summary>
		/// <param name="obj">Object to evaluate</param>
		/// <returns>Returns true if the object is null, false otherwise</returns>
		public override bool Evaluate(object obj)
		{			
			return obj == null;
		}
	}
}
