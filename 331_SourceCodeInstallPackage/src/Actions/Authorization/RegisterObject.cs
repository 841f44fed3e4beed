/*
 * Reads object, parent and class identifiers plus two flags from a target and passes them to the
 * base class RegisterObject method, which registers the object with authorization. ExecuteTarget
 * returns true once that call returns, so only an exception from it signals failure.
 */
using System;
using SourceCode.Install.Package.Targets;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization
{
	/// <summary>
	/// Registers objects with K2 authorization system.
	/// </summary>
	public class RegisterObject : AuthorizationBase
	{
		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
			new TargetParameter("ObjectName", true)
			{
				DesiredvalueType = DesiredValueType.String,
				Required = false,
			},
			new TargetParameter("ObjectId", true)
			{
				DesiredvalueType = DesiredValueType.Guid,
				Required = true,
			},
			new TargetParameter("ParentObjectId", true)
			{
				DesiredvalueType = DesiredValueType.Guid,
				Required = false,
			},
			new TargetParameter("ClassName", true)
			{
				DesiredvalueType = DesiredValueType.String,
				Required = true,
			},
			new TargetParameter("ClassId", true)
			{
				DesiredvalueType = DesiredValueType.Guid,
				Required = false,
			},
			new TargetParameter("Inherit", true)
			{
				Required = false,
				DefaultValue = true,
			},
			new TargetParameter("Propagate", true)
			{
				Required = false,
				DefaultValue = true,
			}
		};

		/// <summary>
		/// Executes the targets.
		/// </summary>
		/// <returns></returns>
		public override bool ExecuteTarget(Target target)
		{
			string resourceName = target.GetValue(this.TargetParameters["ObjectName"]);
			// Each Guid is read with TryParse, so an empty or malformed value becomes Guid.Empty
			// instead of throwing, even for the required ObjectId.
			Guid resourceID = Guid.TryParse(target.GetValue(this.TargetParameters["ObjectId"]), out Guid tempResourceID) ? tempResourceID : Guid.Empty;
			Guid parentResourceID = Guid.TryParse(target.GetValue(this.TargetParameters["ParentObjectId"]), out Guid tempParentResourceID) ? tempParentResourceID : Guid.Empty;
			string resourceClassName = target.GetValue(this.TargetParameters["ClassName"]);
			Guid resourceClassID = Guid.TryParse(target.GetValue(this.TargetParameters["ClassId"]), out Guid tempResourceClassID) ? tempResourceClassID : Guid.Empty;
			// Inherit and Propagate fall back to true when the text is not a boolean, so "yes"
			// gives true while "false" gives false.
			bool inherit = bool.TryParse(target.GetValue(this.TargetParameters["Inherit"]), out bool tempInherit) ? tempInherit : true;
			bool propergate = bool.TryParse(target.GetValue(this.TargetParameters["Propagate"]), out bool tempPropergate) ? tempPropergate : true;

			// The class id is passed before the class name here, which is not the order in which
			// the values are read.
			this.RegisterObject(resourceName, resourceID, parentResourceID, resourceClassID, resourceClassName, inherit, propergate);

			return true;
		}
	}
}
