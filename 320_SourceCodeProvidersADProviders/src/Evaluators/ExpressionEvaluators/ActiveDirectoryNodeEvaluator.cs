/*
 * An evaluator that, when given a constructor array, requires it to hold exactly two elements and
 * throws otherwise. It then answers like NullEvaluator, returning true only when the evaluated
 * object is null.
 */
using System;
using SourceCode.Providers.ADProviders.Services;
namespace SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators
{
	public class ActiveDirectoryNodeEvaluator: EvaluatorBase
	{
		/// <summary>
		/// Null when the parameterless constructor is used, which skips the length check.
		/// </summary>
		protected object[] _arrObj;
		
		public ActiveDirectoryNodeEvaluator(): this((object[])null)
		{
			
		}
		
		public ActiveDirectoryNodeEvaluator(object[] arrObj)
		{
			_arrObj = arrObj;			
		}

		public override bool Evaluate(object obj)
		{						
			if(this._arrObj != null)	
			{
				if(this._arrObj.Length != 2)
				{				
					throw new InvalidOperationException("Invalid " + this.GetType().Name + " argument valid argument is object array consisting of ActiveDirectoryNode and Services.ServiceInfo.Filter");
				}
			}
			return new NullEvaluator().Evaluate(obj);
		}
	}
}
