/*
 * Declares the abstract predicate contract: Evaluate takes any object and returns a bool.
 */
namespace SourceCode.Providers.ADProviders.Evaluators
{
	public abstract class EvaluatorBase
	{		
		public abstract  bool Evaluate(object obj);				
	}
}
