/*
 * An evaluator that tests an object's ToString() against a regular expression. A null or empty
 * pattern creates no Regex, and Evaluate then returns true only for a null object.
 */
using System.Text.RegularExpressions;

namespace SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators
{
	public class RegExpEvaluator : EvaluatorBase
	{
		protected Regex _exp;
		
		public RegExpEvaluator(): this(string.Empty)
		{
		}
		
		public RegExpEvaluator(string pattern)
		{						
			if(pattern != string.Empty && pattern != null)
			{
				_exp = new Regex(pattern);
			}
		}		

		public override bool Evaluate(object obj)
		{
			if(_exp != null)
			{
				return _exp.IsMatch(obj.ToString());
			}
			return new NullEvaluator().Evaluate(obj);
		}
	}
}
