namespace SourceCode.Forms.Management
{
	#region Enums



	#region ViewType



	/// <summary>

	/// Specifies the type of a given view.

	/// </summary>

	public enum ViewType

	{



		/// <summary>

		/// The view displays captured content.

		/// </summary>

		Capture = 0,



		/// <summary>

		/// The view displays a list of content.

		/// </summary>

		List = 1,



		/// <summary>

		/// The view displays adhoc

		/// content.

		/// </summary>

		Content = 2,



        /// <summary>

        /// The view displays a list of captured content.

        /// </summary>

        CaptureList = 3

	}



	#endregion ViewType



	#endregion Enums



}
