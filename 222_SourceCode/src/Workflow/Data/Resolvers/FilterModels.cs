/*
 * Declares ObjectType, with Definition and Instance, and the byte-backed Operation enum.
 */
using System;
using SourceCode.Workflow.Data.Resolvers;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.Data.Resolvers
{
	enum ObjectType
	{
		Definition,
		Instance
	}

	/// <summary>
	/// Numbered by declaration order from Add = 0; through Format = 29 it matches the V1 Operation
	/// enum, but 30 is Contains here and Concat there.
	/// </summary>
	public enum Operation : byte
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Integer1,
		Integer2,
		Integer4,
		Integer8,
		Single,
		Double,
		Decimal,
		String1,
		String2,
		String4,
		Placeholder,
		And,
		Or,
		Xor,
		Not,
		True,
		False,
		LessThan,
		GreaterThan,
		EqualTo,
		NotEqualTo,
		LessThanOrEqual,
		GreaterThanOrEqual,
		Negate,
		BoolFormat,
		Format,

		Contains,
		EndsWith,
		StartsWith


	}
}
