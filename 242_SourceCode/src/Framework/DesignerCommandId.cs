/*
 * Wraps a CommandID so that it converts implicitly to its number and can be compared against a
 * menu group GUID alone, or against a GUID and number together.
 */
using System;
using System.ComponentModel.Design;

namespace SourceCode.Framework
{
	public sealed class DesignerCommandId : CommandID
	{
		public DesignerCommandId(Guid menuGroupId, int menuId) : base(menuGroupId, menuId)
		{
		}

		public static implicit operator int(DesignerCommandId command)
		{
			return command.ID;
		}
		
		public bool Equals(Guid menuGroupId)
		{
			if (base.Guid.Equals(menuGroupId))
			{
				return true;
			}

			return false;
		}

		public bool Equals(Guid menuGroupId, int commandId)
		{
			if (base.Guid.Equals(menuGroupId) && base.ID == commandId)
			{
				return true;
			}

			return false;
		}
	}
}
