/*
 * A logical OR over two child evaluators run on the same object. A missing child is replaced by a
 * null check, so with only the left child set the result is left || obj == null. With both
 * children missing, the result is just obj == null.
 */
namespace SourceCode.Providers.ADProviders.Evaluators.OperatorEvaluators
{
	public class OREvaluator:OperatorEvaluatorBase
	{
		public OREvaluator(): this(new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator(),new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator())
		{

		}

		public OREvaluator(EvaluatorBase left, EvaluatorBase right): base(left,right)
		{
		}			
		
		public override bool Evaluate(object obj)
		{						
			if(this._left != null && this._right != null)
			{
				// The || short-circuits, so the right child runs only when the left one returns
				// false.
				return this._left.Evaluate(obj) || this._right.Evaluate(obj);
			}
			else if(this._left != null || this._right != null)
			{
				if(_left != null)
					return this._left.Evaluate(obj) || new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator().Evaluate(obj);
				else
					return new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator().Evaluate(obj) || this._right.Evaluate(obj);
			}
			else
			{				
				return new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator().Evaluate(obj) || new SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators.NullEvaluator().Evaluate(obj);
			}
		}
	}
}
