/*
 * Compares workflow lines for use in hashed collections or lookups. Two lines are equal when their
 * system names match ignoring case and their from, to and own internal ids all match. Two nulls
 * count as equal.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
	public class LineComparer : EqualityComparer<Line>
	{
		public override bool Equals(Line x, Line y)
		{
			if (x == null && y == null)
			{
				return true;
			}

			if (x == null || y == null)
			{
				return false;
			}

			// A line whose systemName is null is never equal to any line, not even to itself.
			return x.systemName != null && x.systemName.Equals(y.systemName, StringComparison.OrdinalIgnoreCase) && x.fromInternalId == y.fromInternalId && x.toInternalId == y.toInternalId && x.internalId == y.internalId;
		}

		public override int GetHashCode(Line obj)
		{
			int hRes = (obj == null || obj.systemName == null) ? 0 : obj.systemName.GetHashCode();
			hRes = hRes ^ (obj.toInternalId.GetHashCode() ^ obj.fromInternalId.GetHashCode() ^ obj.internalId.GetHashCode());

			return hRes;
		}
	}
}
