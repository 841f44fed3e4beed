/*
 * Base for binary operator evaluators; it stores two operands, either of which may be null, for
 * subclasses to combine.
 */
namespace SourceCode.Providers.ADProviders.Evaluators.OperatorEvaluators
{
	public abstract class OperatorEvaluatorBase: EvaluatorBase	
	{					
		protected EvaluatorBase _left;
		protected EvaluatorBase _right;
						
		public OperatorEvaluatorBase(EvaluatorBase left, EvaluatorBase right)
		{
			_left = left;
			_right = right;
		}		
	};
}
