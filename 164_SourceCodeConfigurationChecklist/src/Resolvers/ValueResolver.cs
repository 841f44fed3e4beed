namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for ValueResolver.
	/// </summary>
	public class ValueResolver : Resolver
	{
		#region Private Members
		/// <summary>
		/// May be null. GetValue returns it unchanged, so a null literal resolves to null, not an
		/// empty string.
		/// </summary>
		private string _value;
		#endregion

		#region Properties and Accessors
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public string Value
		{
			get{ return _value;}
			// Parse uses the setter to append characters one at a time while collecting a literal
			// run.
			set{ _value = value;}
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of ValueResolver.
		/// </summary>
		public ValueResolver(string value)
		{
			_value = value;
		}
		#endregion

		#region Exposed methods
		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns></returns>
		protected override string GetValue()
		{
			return _value;
		}
		#endregion
	}
}
