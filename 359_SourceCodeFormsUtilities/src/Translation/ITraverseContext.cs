using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Translation
{
	/// <summary>
	/// The context an expression walk collects into: started for an expression, stopped when it is done.
	/// </summary>
	public interface ITraverseContext
	{
		bool IsStarted { get; }

		void StartContext(Expression expression);

		void StopContext();

		void RemoveContext();
	}
}
