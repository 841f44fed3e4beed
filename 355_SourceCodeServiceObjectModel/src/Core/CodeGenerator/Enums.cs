/*
 * Numbered kinds of code model and of method; method kinds take 1, 2 and 4.
 */
namespace SourceCode.ServiceObjectModel.Core.CodeGenerator
{
	enum eCodeModel
	{
		ServiceObjectModel = 1,
		BOR = 2,
		RFC = 3,
		QUERY = 4,
		REPORT = 5
	}

	enum eMethodType
	{
		Normal = 1,
		Begin = 2,
		End = 4
	}
}
