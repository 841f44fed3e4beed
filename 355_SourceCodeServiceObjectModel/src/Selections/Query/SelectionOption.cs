/*
 * Represents one selection condition as a sign, an operation and untyped low and high bounds. The
 * static helpers build common Include cases.
 */
using System;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[Serializable]
	public class SelectionOption
	{
		private SelectionSigns _sign;
		private SelectionOperations _operation;
		private object _lowValue;
		private object _highValue;

		public SelectionSigns Sign
		{
			get { return _sign;}
			set { _sign = value;}
		}

		public SelectionOperations Operation
		{
			get { return _operation;}
			set { _operation = value;}
		}

		public object LowValue
		{
			get { return _lowValue;}
			set { _lowValue = value;}
		}

		public object HighValue
		{
			get { return _highValue;}
			set { _highValue = value; }
		}

		/// <summary>
		/// Bool and Single build the same Include/Equal option and differ only in parameter type.
		/// The value goes to LowValue, boxed for bool, and HighValue stays null.
		/// </summary>
		public static SelectionOption Bool(bool value)
		{
			return new SelectionOption(SelectionSigns.Include, SelectionOperations.Equal, value, null);
		}

		public static SelectionOption Single(object value)
		{
			return new SelectionOption(SelectionSigns.Include, SelectionOperations.Equal, value, null);
		}

		/// <summary>
		/// Both bounds are stored as given, with no comparison and no type check, so Between(10, 5)
		/// keeps low 10 and high 5.
		/// </summary>
		public static SelectionOption Between(object low, object high)
		{
			return new SelectionOption(SelectionSigns.Include, SelectionOperations.Between, low, high);
		}

		public SelectionOption(SelectionSigns Sign, SelectionOperations Operation, object LowValue, object HighValue)
		{
			_sign = Sign;
			_operation = Operation;
			_lowValue = LowValue;
			_highValue = HighValue;
		}

		/// <summary>
		/// Leaves Sign and Operation at their enums' zero value and both bounds null.
		/// </summary>
		public SelectionOption()
		{
		}
	}
}
