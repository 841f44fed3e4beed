using System.Collections;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Describes an outcome within an activity, including its unique name.
	/// </summary>
	/// <remarks>An <see cref="Outcome"/> is always contained within an <see cref="Activity"/>.
	/// Outcomes correspond to decisions on the activity. To draw a path between two activities,
	/// you must add at least one outcome to the source activity that can support the transition and then
	/// draw a path from the outcome to the destination activity. The path indicates that if the
	/// outcome is achieved in the source activity, then the destination activity is started.</remarks>
	/// <example>
	/// <para>
	/// If an activity includes a manual decision on some approval, you might define two outcomes (Approved and Not Approved).
	/// In the Beltatia these outcomes appear as different pins on the activity which indicate the decision options.
	/// From here you can draw one path from "Approve" to the next activity and a different path from "Not Approved" to
	/// another activity.
	/// </para>
	/// <para>
	/// You define the possible outcomes within the activity when you create the manual task. Within the activity's Done rule,
	/// you specify that once one of the outcomes has been selected, that the activity should be completed and the next path activated.
	/// Another way to use an outcome is to set one within code in an event handler, such as an <see cref="Activity.OnTimer"/>
	/// Timer event handler. Once the outcome has been specified a handler on this outcome such as <see cref="Activity.OnOutcome"/>
	/// will complete the task and activate the next path.
	/// </para>
	/// <para>
	/// By default, the path between this activity and another has the same display name as the outcome itself.
	/// </para>
	/// </example>
	public class Outcome : K2Object, ISystemNameSyncable, ISupportName, ISupportDisplayName
	{
		/// <summary>
		/// Initializes an instance of the <see cref="Outcome"/> class.
		/// </summary>
		public Outcome() { }

		/// <summary>
		/// Initializes an instance of the <see cref="Outcome"/> class using the supplied name and display name.
		/// </summary>
		/// <param name="name">The system name of the object to initialize. It is recommended that <paramref name="name"/> only
		/// contain characters which could be used as part of a valid C# identifier.</param>
		/// <param name="displayName">The display name of the outcome to initialize.</param>
		public Outcome(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName;
		}

		/// <summary>
		/// Returns the contained list of the parent if the parent is an <see cref="IOutcomeContainer"/>.
		/// </summary>
		protected override IEnumerable ContainedList => Container is IOutcomeContainer container
            ? container.Outcomes
            : null;

        /// <summary>
        /// Gets or sets a value indicating whether to automatically synchronize the <see cref="K2Object.Name"/>
        /// property of this instance when the <see cref="K2Object.DisplayName"/> is set.
        /// </summary>
        /// <remarks>
        /// When this property is set to <see langword="true"/>, the <see cref="K2Object.Name"/> property will be
        /// automatically updated whenever the <see cref="K2Object.DisplayName"/> is updated. When the same property
        /// is set to <see langword="false"/>, the opposite is true; the <see cref="K2Object.Name"/> property will only
        /// be updated explicitly. This property is used generally only for backwards compatibility to work around
        /// some of the legacy restrictions of the K2 system. It is generally expected that your code will not ever
        /// modify this property. However, even if this property is set to <see langword="false"/> it may be changed
        /// when you change the <see cref="K2Object.Name"/> property, which is how the designer works from a UI perspective.
        /// </remarks>
        public bool EnableSystemNameSync { get; set; }

        /// <summary>
        /// Gets or sets the unique system name of for this outcome within the activity.
        /// </summary>
        /// <exception cref="DuplicateNameException">
        /// Thrown when the value of the property is set to a value that already exists within the <see cref="Outcome"/>
        /// collection of the parent.
        /// </exception>
        public override string Name
		{
			get => base.Name;
            set
			{
				base.Name = value;

				// Setting a Name that differs from a non-empty DisplayName means the user chose a
				// name, so automatic sync is switched off for good.
				if (EnableSystemNameSync && !string.IsNullOrEmpty(DisplayName) && DisplayName != value)
					EnableSystemNameSync = false;
			}
		}

		/// <summary>
		/// Gets or sets the display name of the outcome within an activity.
		/// </summary>
		/// <exception cref="InvalidNameException">
		/// Thrown when the value of the property is set to a value that already exists within the <see cref="Outcome"/>
		/// collection of the parent.
		/// </exception>
		public override string DisplayName
		{
			get => base.DisplayName;
            set
			{
				// While syncing, the display name becomes the system name, so it must first pass
				// name validation or it would bypass the duplicate check.
				if (EnableSystemNameSync)
					ValidateName(value);

				base.DisplayName = value;

				// Sync the name on every change, but only when EnableSystemNameSync is set.
				if (EnableSystemNameSync)
					base.Name = value;
			}
		}
	}
}
