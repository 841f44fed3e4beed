// Stand-in for SourceCode.Web.Less: the outcome of compiling a LESS sheet.
namespace SourceCode.Web.Less
{
	public sealed class LessCompileResult
	{
		internal LessCompileResult(string css, string error)
		{
			Css = css;
			Error = error;
		}

		public bool IsSuccess
		{
			get { return Error == null; }
		}

		public string Css { get; private set; }

		public string Error { get; private set; }
	}
}
